/*
 * Shows one quest layout. UpdateDialog builds a row for each task from the prefab that matches its
 * type, fills in the row's description, progress and play or hearts button, then either starts a
 * repeating countdown or, when the layout is complete, shows the Collect button. Accept runs a
 * coroutine on DialogManager that closes the dialog, asks the server to grant the reward, waits
 * for the grant event and shows the completion dialog. TimerRun and ImageDownloadCoroutine are the
 * running work this dialog owns; Close, OnDestroy, Accept and OpenMachine stop them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonExtensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class QuestTasksDialog : GenericDialog
{
	public ScrollRect QuestsScrollView;
	public QuestPrefab[] QuestPrefabs;
	public Image QuestProgressBar;
	public TMPro.TMP_Text CountdownTimer;
	public Material CountdownTextMaterial;
	public Material CountdownAlmostOverMaterial;
	public TMPro.TMP_Text Title;
	public Button Collect;
	public TMPro.TMP_Text Reward;
	private Run TimerRun;
	/// <summary>
	/// MinProgressValue and MaxProgressValue are the bar's sizeDelta widths for zero and for full
	/// overall progress.
	/// </summary>
	public int MinProgressValue = 100;
	public int MaxProgressValue = 940;
	private QuestLayout Layout;
	/// <summary>
	/// Holds only the most recently started poster download, because each task row with a poster
	/// replaces it.
	/// </summary>
	private Coroutine ImageDownloadCoroutine;
	
	public void OnDestroy()
	{
		if (TimerRun != null)
			TimerRun.Abort();
		if (ImageDownloadCoroutine != null)
			Singleton<DialogManager>.Instance.StopCoroutine(ImageDownloadCoroutine);
	}

	public override void Close()
	{
		if (TimerRun != null)
			TimerRun.Abort();
		Singleton<DialogManager>.Instance.CloseDialog(this);
		if (ImageDownloadCoroutine != null)
			Singleton<DialogManager>.Instance.StopCoroutine(ImageDownloadCoroutine);
	}

	public override void Accept()
	{
		// Without a layout from UpdateDialog there is no quest key to claim.
		if (Layout == null)
			return;

		// The coroutine is hosted on DialogManager rather than on this dialog because _Accept
		// closes the dialog first, and a coroutine on a closed dialog's object could stop.
		Singleton<DialogManager>.Instance.StartCoroutine(_Accept());
		if (ImageDownloadCoroutine != null)
			Singleton<DialogManager>.Instance.StopCoroutine(ImageDownloadCoroutine);
	}

	IEnumerator _Accept()
	{
		Close();
		Singleton<ApplicationManager>.Instance.API.ACCEPTQUESTFEATUREREWARD(Layout.Key);
		// Subscribes to the grant-rewards event and waits for it, so the reward data below comes
		// from the server's reply to the claim.
		var r = new SubscribeAsync(Constants.EVENT_TYPE.QUEST_GRANT_REWARDS);
		yield return r.Fire(false);

		// The event item carries the granted currencies; a grant with no quest tickets shows a
		// count of 0.
		var e = (QuestGrantRewardsEvent)((EventQueueArgs)r.RawEventData).Item;
		var d = new Dictionary<string, object>()
		{
			{ "count", e.CurrencyRewards.GetValueOrDefault(Constants.CURRENCY.QUEST_TICKET_01, 0L) }
		};

		Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.QUEST_COMPLETE, d, delegate (string s) { }, delegate { });
		// Drops the claimed layout locally, then requests the quest features again so the list is
		// refreshed.
		Singleton<ApplicationManager>.Instance.User.Quests.Layouts.Remove(e.QuestKey);
		Singleton<ApplicationManager>.Instance.API.GETQUESTFEATURES();
		yield return null;
	}

	public override void UpdateDialog(Dictionary<string, object> data )
	{
		var layout = (QuestLayout)data["quest_layout"];
		this.Layout = layout;
		this.Title.text = layout.Title;
		this.lastvalue = MinProgressValue;

		// Clears rows left by any earlier UpdateDialog so tasks are not shown twice.
		this.QuestsScrollView.content.DestroyAllChildrenImmediately();

		// count grows only for rows that FillQuestData filled, so it matches the loop position
		// while every row fills; the divider is then hidden on the last row.
		var count = 0;

		foreach (var quest in layout.Tasks)
		{
			try
			{
				// First throws when no prefab matches the task type; the catch logs the type and
				// skips that task.
				var item = this.QuestPrefabs.First(i => i.Quest == quest.Type);
				var GO = UnityEngine.Object.Instantiate(item.Prefab, Vector3.zero, Quaternion.identity);
				GO.transform.SetParent(this.QuestsScrollView.content);
				GO.transform.localScale = Vector3.one;
				if (count == layout.Tasks.Count - 1)
				{
					if (GO.Has<QuestItemView>())
					{
						GO.GetComponent<QuestItemView>().Divider.gameObject.SetActive(false);
					}
				}
				else
				{
					if (GO.Has<QuestItemView>())
					{
						GO.GetComponent<QuestItemView>().Divider.gameObject.SetActive(true);
					}
				}
				if (this.FillQuestData(item, GO, quest))
				{
					count++;
				}
			}
			catch (Exception e)
			{
				Logger.Warn("QuestPrefab error for type " + quest.Type);
				Logger.Warn(e.ToString());
			}
		}

		if (layout.IsComplete())
		{
			CountdownTimer.transform.parent.gameObject.SetActive(false);
			Collect.gameObject.SetActive(true);
		}
		else
		{
			CountdownTimer.transform.parent.gameObject.SetActive(true);
			Collect.gameObject.SetActive(false);
			// TimerRun is kept so that Close, OnDestroy and the expiry branch of SetActiveTimer
			// can abort the repeating update.
			TimerRun = Run.Every(0, 1, delegate ()
			{
				SetActiveTimer(layout);
			});
		}
		UpdateProgressBar(layout.OverallProgress);

		long totalQuestTickets = 0;
		// Only the quest-ticket reward is shown: a reward of 5 tickets reads "X5", and a layout
		// with none reads "X0".
		QuestReward reward = Layout.Rewards.Find(r => r.Currency == Constants.CURRENCY.QUEST_TICKET_01);
		if (reward != null)
			totalQuestTickets = reward.Amount;
		Reward.text = String.Format("X{0}", totalQuestTickets);
	}

	public void SetActiveTimer(QuestLayout Layout)
	{
		if (Layout.EndDate > Constants.GetWhiskyTime())
		{
			// Example: 1 h 30 m left gives "01:30:00", and because that is 2 hours or less the
			// text uses the almost-over material.
			TimeSpan remaining = Layout.EndDate - Constants.GetWhiskyTime();
			// All the hours left are shown, so 1 day 3 h reads as "27:..".
			var hours = ((int)remaining.TotalHours).ToString().PadLeft(2, '0');
			var minutes = (remaining.Minutes > 0 ? remaining.Minutes : 0).ToString().PadLeft(2, '0');
			var seconds = (remaining.Seconds > 0 ? remaining.Seconds : 0).ToString().PadLeft(2, '0');

			CountdownTimer.text = String.Format("{0}:{1}:{2}", hours, minutes, seconds);
			if (remaining.TotalHours <= 2)
			{
				CountdownTimer.fontMaterial = CountdownAlmostOverMaterial;
			}
			else
			{
				CountdownTimer.fontMaterial = CountdownTextMaterial;
			}
		}
		else
		{
			// Once the time has run out the timer aborts itself, so the text stays on EXPIRED.
			CountdownTimer.text = "EXPIRED";
			CountdownTimer.material = CountdownTextMaterial;
			if (TimerRun != null)
				TimerRun.Abort();
		}
	}
	
	/// <summary>
	/// Fills one row and returns true. It returns false, leaving the row as instantiated, when the
	/// task is null or the object has no QuestItemView.
	/// </summary>
	bool FillQuestData(QuestPrefab qp, GameObject go, QuestTask qd)
	{
		if (qd != null && go.Has<QuestItemView>())
		{
			QuestItemView qid = go.Get<QuestItemView>();
			
			// A MinWager of -1 means there is no minimum bet, so the plain description is shown
			// and the min-bet texts are hidden.
			if (qd.MinWager == -1)
			{
				qid.Description.text = qd.Description;
				qid.Description.gameObject.SetActive(true);
				if (qid.DescriptionForMinWager)
				{
					qid.DescriptionForMinWager.gameObject.SetActive(false);
				}
				if (qid.AmountForMinWager)
				{
					qid.AmountForMinWager.gameObject.SetActive(false);
				}
			}
			else
			{
				qid.Description.gameObject.SetActive(false);
				if (qid.DescriptionForMinWager)
				{
					qid.DescriptionForMinWager.gameObject.SetActive(true);
					qid.DescriptionForMinWager.text = qd.Description;
				}
				if (qid.AmountForMinWager)
				{
					qid.AmountForMinWager.gameObject.SetActive(true);
					qid.AmountForMinWager.text = string.Format("Min Bet: {0}", Localization.GetFormattedNumber(qd.MinWager));
				}
			}

			if (qd.Progress < qd.Required)
			{
				// Tasks needing ten or more steps show a percentage, so 37 of 50 reads "74%".
				// Smaller tasks show a count such as "3 / 5". Both animate the radial from empty
				// to the done fraction over one second.
				if (qd.Required >= 10)
				{
					qid.Progress.text = String.Format("{0}%", Math.Round((double)qd.Progress / qd.Required * 100));
					float percentDone = (float)qd.Progress / qd.Required;
					qid.ProgressRadial.fillAmount = 0;
					qid.ProgressRadial.DOFillAmount(percentDone, 1);
				}
				else
				{
					qid.ProgressRadial.fillAmount = 0;
					float percentDone = (float)qd.Progress / qd.Required;
					qid.Progress.text = String.Format("{0} / {1}", qd.Progress, qd.Required);
					qid.ProgressRadial.DOFillAmount(percentDone, 1);
				}
			}
			else
			{
				// A finished task hides all of its progress display and shows the complete mark.
				qid.Progress.transform.parent.gameObject.SetActive(false);
				qid.Progress.gameObject.SetActive(false);
				qid.ProgressRadial.gameObject.SetActive(false);
				qid.TaskComplete.gameObject.SetActive(true);
			}

			if (qd.Machine == Machines.Invalid)
			{
				if (qid.PlayButton)
				{
					qid.PlayButton.gameObject.SetActive(false);
				}

				var questType = qp.Quest;
				// Gift-earning tasks have no machine but still get a button, which opens the
				// hearts section of the lobby.
				if ((questType == QuestTask.TASK_TYPE.QT_EARN_USER_GIFTS_GIFT_SENDING_ENABLED || questType == QuestTask.TASK_TYPE.QT_EARN_USER_GIFTS_ON_FACEBOOK_LOG_IN || questType == QuestTask.TASK_TYPE.QT_EARN_USER_GIFTS_IN_MACHINE) && qid.PlayButton)
				{
					qid.PlayButton.gameObject.SetActive(true);
					qid.PlayButton.onClick.RemoveAllListeners();
					qid.PlayButton.onClick.AddListener(() => OpenHearts());
				}
			}
			else
			{
				MachineData machineData = Singleton<LobbyData>.Instance.GetMachineData(qd.Machine);

				if (qid.PlayButton)
				{
					// Play is offered only for an unlocked machine that is not the room already
					// open.
					if (machineData.isUnlocked() && Singleton<ApplicationManager>.Instance.CurrentRoom.Name != qd.Machine.Name)
					{
						qid.PlayButton.gameObject.SetActive(true);
						// Clearing the listeners first leaves exactly one click handler on the
						// button.
						qid.PlayButton.onClick.RemoveAllListeners();
						qid.PlayButton.onClick.AddListener(() =>
						{
							OpenMachine(qd);
						});
					}
					else
					{
						qid.PlayButton.gameObject.SetActive(false);
					}
				}

				//quest machine change so we need a new poster
				if (qid.IconPoster)
				{
					qid.Icon.gameObject.SetActive(false);
					if (qid.Loader)
					{
						qid.Loader.gameObject.SetActive(true);
					}
					LobbyLayoutItem litem = Singleton<LobbyData>.Instance.GetLobbyItem(qd.Machine, LobbyLayoutItem.ITEM_TYPE.MACHINE_ITEM);
					if(litem != null)
					{
						// When the download finishes, the callback replaces the loader with the
						// downloaded poster.
						this.ImageDownloadCoroutine = Singleton<DialogManager>.Instance.StartCoroutine(litem.downloadImages((done, cached) =>
						{
							if (qid.Loader)
							{
								qid.Loader.gameObject.SetActive(false);
							}
							qid.IconPoster.gameObject.SetActive(true);
							qid.IconPoster.texture = litem.GetTexture();
							qid.IconPoster.Get<RectTransform>().localScale = Vector3.one;
						}, qd.Machine));
					}
				}
				else
				{
					qid.Icon.gameObject.SetActive(true);
				}
			}
			return true;
		}
		return false;
	}

	public void OpenMachine(QuestTask machineqd)
	{
		if (this.ImageDownloadCoroutine != null)
		{
			Singleton<DialogManager>.Instance.StopCoroutine(this.ImageDownloadCoroutine);
		}
		Close();
		// Starting from the lobby and starting from another machine use different
		// NavigationManager entry points.
		if (Singleton<ApplicationManager>.Instance.CurrentRoom == Machines.Lobby)
		{
			Singleton<NavigationManager>.Instance.StartMachineWithNavModel(machineqd.Machine);
		}
		else
		{
			Singleton<NavigationManager>.Instance.StartMachineFromAnotherMachine(machineqd.Machine, true);
		}
	}

	float lastvalue;
	void UpdateProgressBar(float value)
	{
		// Overall progress below 0.1 hides the bar and resets the start width, so the next shown
		// value grows from the minimum.
		if (value < 0.1f)
		{
			this.QuestProgressBar.gameObject.SetActive(false);
			this.lastvalue = MinProgressValue;
			return;
		}

		// This works out to value × (Max − Min) + Min; with 100 and 940, a value of 0.5 gives 520.
		float val = (value * 100) * (MaxProgressValue - MinProgressValue) / 100 + MinProgressValue;

		this.QuestProgressBar.gameObject.SetActive(true);
		RectTransform rect = this.QuestProgressBar.GetComponent<RectTransform>();

		// Snaps to the previous width and finishes any running tween, then animates to the new
		// width over 0.75 seconds.
		rect.sizeDelta = new Vector2(this.lastvalue, rect.sizeDelta.y);
		rect.DOComplete(true);
		rect.DOSizeDelta(new Vector2(val, rect.sizeDelta.y), 0.75f, true);
		this.lastvalue = val;
	}

	public void OpenAD()
	{
		Close();
	}

	public void OpenHelp()
	{
		Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.QUESTS_HELP, null, null, null);
	}

	public void OpenHearts()
	{
		this.Get<LobbySpecialItem>().GotoLobbySection("hearts");
		this.Close();
	}
}


/// <summary>
/// Inspector pairing of a task type with the row prefab built for it; UpdateDialog uses the first
/// match.
/// </summary>
[Serializable]
public class QuestPrefab
{
	public GameObject Prefab;
	public QuestTask.TASK_TYPE Quest;
}
