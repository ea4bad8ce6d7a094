/*
 * Runs a sliding quest notification bar. Outside the lobby it shows overall and per-task progress
 * for the first DAILY_QUEST layout in the user's quest data. OnEnable subscribes to the event
 * queue only when such a layout exists and FTUE is not available. Progress, task-complete and
 * quest-complete events start coroutines that yield on a SPIN_ENDED subscription before they touch
 * the UI, which FillQuest and UpdateProgressBar write into the NotificationPrefab on
 * NotificationGO. ExpiryRun and the delayed Runs in AfterRuns are shared state that OnDisable
 * aborts, along with the subscriptions.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;
using Coroutine = System.Collections.IEnumerator;
using EventType = Constants.EVENT_TYPE;
using EventHandler = System.EventHandler;
using DG.Tweening;
using CommonExtensions;

public class NotificationBar : MonoBehaviour 
{
	public GameObject NotificationGO;
	/// <summary>
	/// Anchored X positions that the bar tweens to when it is hidden and when it is shown.
	/// </summary>
	public float NotifBarHideX = 300;
	public float NotifBarShowX = 720;

	private Tweener NotifTweener;
	/// <summary>
	/// Starts true; _ShowQuestComplete waits for it to become false, and _ShowTaskCompleteDoiker
	/// skips its bubbles while it is true.
	/// </summary>
	private bool isHidden = true;

	/// <summary>
	/// Delayed Runs started by RoomLoaded, FillQuest and UpdateProgressBar, kept so that OnDisable
	/// can abort the ones not yet done.
	/// </summary>
	private List<Run> AfterRuns = new List<Run>();

	/// <summary>
	/// The current expiry-check Run, reassigned whenever a daily quest is picked and aborted when
	/// the quest completes, expires or is missing.
	/// </summary>
	private Run ExpiryRun;

	/// <summary>
	/// Slides the bar to NotifBarHideX over 0.5s with an InBack ease; if NotificationGO is missing
	/// or lacks a RectTransform, nothing moves and isHidden is left unchanged.
	/// </summary>
	private void HideBar()
	{
		if (NotificationGO != null && NotificationGO.Has<RectTransform>())
		{
			NotificationGO.GetComponent<RectTransform>().DOAnchorPosX(NotifBarHideX, 0.5f).SetEase(Ease.InBack);
			isHidden = true;
		}
	}

	private void ShowBar()
	{
		// While the user's IsFTUEAvailable is true the bar is never slid in.
		if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
		{
			return;
		}
		if (NotificationGO != null && NotificationGO.Has<RectTransform>())
		{
			NotificationGO.GetComponent<RectTransform>().DOAnchorPosX(NotifBarShowX, 0.5f).SetEase(Ease.OutBack);
			isHidden = false;
		}
	}

	private void Start()
	{
		HideBar();
	}

	private void OnDisable()
	{
		// Unity's bool conversion is false for a null or destroyed instance, so unsubscribing is
		// skipped in that case.
		if (Singleton<ApplicationManager>.Instance)
		{
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(EventType.QUEST_TASK_PROGRESS, QuestTaskProgress);
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(EventType.ASSET_BUNDLE_LOADED, RoomLoaded);
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(EventType.ROOM_CHANGED, RoomChanged);
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(EventType.QUEST_TASK_COMPLETE, QuestTaskComplete);
			Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(EventType.QUEST_COMPLETE, QuestComplete);
		}
		if (ExpiryRun != null)
		{
			ExpiryRun.Abort();
		}

		// Pending Runs are aborted so their callbacks don't fire after disable; the list is then
		// emptied.
		foreach(var run in AfterRuns)
		{
			if (run != null && !run.isDone)
			{
				run.Abort();
			}
		}
		AfterRuns.Clear();
	}

	private void OnEnable()
	{
		if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
		{
			return;
		}
		if (Singleton<ApplicationManager>.Instance.User.Quests.Layouts.Count <= 0)
		{
			return;
		}

		// First throws when no layout is DAILY_QUEST, and the catch returns before any Subscribe
		// call, so events are only received when a daily quest exists at enable time.
		try
		{
			Singleton<ApplicationManager>.Instance.User.Quests.Layouts.First(i => i.Value.Type == QuestLayout.LAYOUT_TYPE.DAILY_QUEST);
		}
		catch (Exception)
		{
			return;
		}

		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(EventType.ASSET_BUNDLE_LOADED, RoomLoaded);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(EventType.ROOM_CHANGED, RoomChanged);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(EventType.QUEST_TASK_PROGRESS, QuestTaskProgress);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(EventType.QUEST_TASK_COMPLETE, QuestTaskComplete);
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(EventType.QUEST_COMPLETE, QuestComplete);
	}

	private void RoomLoaded(object sender, System.EventArgs ea)
	{
		// The bar appears only in a room other than Lobby or Invalid, with FTUE unavailable and at
		// least one layout; every other branch hides it.
		if (Singleton<ApplicationManager>.Instance.CurrentRoom != Machines.Lobby && Singleton<ApplicationManager>.Instance.CurrentRoom != Machines.Invalid)
		{
			if (!Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
			{
				if (Singleton<ApplicationManager>.Instance.User.Quests.Layouts.Count > 0)
				{
					ShowBar();
					try
					{
						var kvp = Singleton<ApplicationManager>.Instance.User.Quests.Layouts.First(i => i.Value.Type == QuestLayout.LAYOUT_TYPE.DAILY_QUEST);

						// Filling first with reset zeroes every bar; the refill 0.5s later uses
						// real values, so the fills animate up from empty.
						FillQuest(kvp.Value, string.Empty, true);
						AfterRuns.Add(Run.After(0.5f, () =>
						{
							FillQuest(kvp.Value, string.Empty, false);
						}));
						ExpiryRun = Run.Every(2f, 0, () =>
						{
							StartCoroutine(_CheckForExpiry(kvp.Value.Key));
						});
					}
					catch (Exception e)
					{
						Logger.Warn("No Daily Quest Found, exception");
						HideBar();
						if (ExpiryRun != null)
						{
							ExpiryRun.Abort();
						}
					}
				}
				else
				{
					HideBar();
				}
			}
			else
			{
				HideBar();
			}
		}
		else
		{
			HideBar();
		}
	}

	/// <summary>
	/// Stops the check once the key is gone from Layouts. When EndDate is at or before
	/// Constants.GetWhiskyTime(), it drops the quest locally, requests quest features, and yields
	/// on QUEST_UPDATE. It then moves the bar to the next DAILY_QUEST layout with a new expiry
	/// check, or hides the bar if there is none.
	/// </summary>
	private Coroutine _CheckForExpiry(string questKey)
	{
		if (!Singleton<ApplicationManager>.Instance.User.Quests.Layouts.ContainsKey(questKey))
		{
			if (ExpiryRun != null)
			{
				ExpiryRun.Abort();
			}
			yield break;
		}

		var layout = Singleton<ApplicationManager>.Instance.User.Quests.Layouts[questKey];
		if (layout.EndDate <= Constants.GetWhiskyTime())
		{
			Logger.Warn("Quest has expired: " + questKey);
			if (ExpiryRun != null)
			{
				ExpiryRun.Abort();
			}
			HideBar();
			Singleton<ApplicationManager>.Instance.User.Quests.Layouts.Remove(questKey);
			Singleton<ApplicationManager>.Instance.API.GETQUESTFEATURES();
			var questUpdate = new SubscribeAsync(EventType.QUEST_UPDATE);
			yield return questUpdate.Fire();
			try
			{
				var kvp = Singleton<ApplicationManager>.Instance.User.Quests.Layouts.First(i => i.Value.Type == QuestLayout.LAYOUT_TYPE.DAILY_QUEST);

				FillQuest(kvp.Value, string.Empty, false);
				ShowBar();
				ExpiryRun = Run.Every(2f, 0, () =>
				{
					StartCoroutine(_CheckForExpiry(kvp.Value.Key));
				});
			}
			catch (Exception e)
			{
				Logger.Warn("No Daily Quest Found, exception: " + e);
				HideBar();
				if (ExpiryRun != null)
				{
					ExpiryRun.Abort();
				}
			}
		}

	}

	private void RoomChanged(object sender, System.EventArgs ea)
	{
		// Only entering the lobby hides the bar; sliding it back in is left to RoomLoaded.
		var args = (RoomChangedEvent)((EventQueueArgs)ea).Item;
		if (args.Room == Machines.Lobby)
		{
			HideBar();
		}
	}

	private void QuestTaskProgress(object sender, System.EventArgs ea)
	{
		var args = (QuestTaskProgressEvent)((EventQueueArgs)ea).Item;
		if (Singleton<ApplicationManager>.Instance.User.Quests.Layouts.ContainsKey(args.QuestKey))
		{
			Logger.Info("Quest Progress received for quest: " + args.QuestKey);
			StartCoroutine(_ShowNotification(Singleton<ApplicationManager>.Instance.User.Quests.Layouts[args.QuestKey], args.TaskKey));
		}
		else
		{
			Logger.Warn("no quest found with key " + args.QuestKey);
		}
	}

	private void QuestComplete(object sender, System.EventArgs ea)
	{
		var args = (QuestCompleteEvent)((EventQueueArgs)ea).Item;
		if (Singleton<ApplicationManager>.Instance.User.Quests.Layouts.ContainsKey(args.QuestKey))
		{
			Logger.Info("Quest Complete received for quest: " + args.QuestKey);
			// The expiry check stops here because _ShowQuestComplete replaces the quest and starts
			// a new check.
			if (ExpiryRun != null)
			{
				ExpiryRun.Abort();
			}
			StartCoroutine(_ShowQuestComplete(args.QuestKey));
		}
		else
		{
			Logger.Warn("no quest found with key " + args.QuestKey);
		}
	}

	/// <summary>
	/// Accepts the quest reward and yields on QUEST_GRANT_REWARDS, then reads the granted rewards
	/// from that subscription's RawEventData. After SPIN_ENDED it shows the completion dialog,
	/// refreshes the quest list, and moves on to the next daily quest.
	/// </summary>
	private Coroutine _ShowQuestComplete(string QuestKey)
	{
		Singleton<ApplicationManager>.Instance.API.ACCEPTQUESTFEATUREREWARD(QuestKey);
		var grantReward = new SubscribeAsync(EventType.QUEST_GRANT_REWARDS);
		yield return grantReward.Fire();
		var args = (QuestGrantRewardsEvent)((EventQueueArgs)grantReward.RawEventData).Item;

		var wall = new SubscribeAsync(EventType.SPIN_ENDED);
		yield return wall.Fire();

		// Suspends while isHidden is true; if the bar is never shown again, this coroutine never
		// resumes.
		yield return new WaitUntil(() => !isHidden);

		HideBar();
		if (!Singleton<ApplicationManager>.Instance.User.Quests.Layouts.ContainsKey(QuestKey))
		{
			yield break;
		}

		var layout = Singleton<ApplicationManager>.Instance.User.Quests.Layouts[QuestKey];
		FillQuest(layout, string.Empty, false);
		var data = new Dictionary<string, object>();
		// The ticket count passed to the dialog is 0 when the rewards have no QUEST_TICKET_01
		// entry.
		data["count"] = args.CurrencyRewards.GetValueOrDefault(Constants.CURRENCY.QUEST_TICKET_01, 0);
		// Both dialog callbacks slide the bar back in.
		Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.QUEST_COMPLETE, data, (s) =>
		{
			ShowBar();

		}, () =>
		{
			ShowBar();
		});
		
		Singleton<ApplicationManager>.Instance.User.Quests.Layouts.Remove(args.QuestKey);
		Singleton<ApplicationManager>.Instance.API.GETQUESTFEATURES();
		var questUpdate = new SubscribeAsync(EventType.QUEST_UPDATE);
		yield return questUpdate.Fire();
		try
		{
			// After the refresh, picks the next DAILY_QUEST layout and restarts the expiry check
			// on its key; if there is none, the catch hides the bar.
			var kvp = Singleton<ApplicationManager>.Instance.User.Quests.Layouts.First(i => i.Value.Type == QuestLayout.LAYOUT_TYPE.DAILY_QUEST);

			FillQuest(kvp.Value, string.Empty, false);
			if (ExpiryRun != null)
			{
				ExpiryRun.Abort();
			}
			ExpiryRun = Run.Every(2f, 0, () =>
			{
				StartCoroutine(_CheckForExpiry(kvp.Value.Key));
			});
		}
		catch (Exception e)
		{
			Logger.Warn("No Daily Quest found, hiding bar");
			HideBar();
			if (ExpiryRun != null)
			{
				ExpiryRun.Abort();
			}
		}
	}

	private void QuestTaskComplete(object sender, System.EventArgs ea)
	{
		var args = (QuestTaskCompleteEvent)((EventQueueArgs)ea).Item;
		if (Singleton<ApplicationManager>.Instance.User.Quests.Layouts.ContainsKey(args.QuestKey))
		{
			Logger.Info("Quest Task Complete QuestKey: " + args.QuestKey + " TaskKey: " + args.TaskKey);
			// Collects the indices of tasks whose Key equals TaskKey, in Tasks order, which is the
			// same order FillQuest uses for slots; tasks A, B, C with key B give positions [1].
			int count = 0;
			var layout = Singleton<ApplicationManager>.Instance.User.Quests.Layouts[args.QuestKey];
			List<int> positions = new List<int>();
			foreach(var task in layout.Tasks)
			{
				if(task.Key == args.TaskKey)
				{
					positions.Add(count);
				}
				count++;
			}
			StartCoroutine(_ShowTaskCompleteDoiker(positions, args.QuestKey, args.TaskKey));
		}
	}

	/// <summary>
	/// After SPIN_ENDED it completes NotifTweener if set. It then refills from the layout currently
	/// stored under the key, so the fills and the task particle use the newest data.
	/// </summary>
	private Coroutine _ShowNotification(QuestLayout layout, string taskKey)
	{
		var wall = new SubscribeAsync(EventType.SPIN_ENDED);
		yield return wall.Fire();
		
		if (NotifTweener != null)
		{
			NotifTweener.Complete(true);
		}

		if (Singleton<ApplicationManager>.Instance.User.Quests.Layouts.ContainsKey(layout.Key))
		{
			var freshLayout = Singleton<ApplicationManager>.Instance.User.Quests.Layouts[layout.Key];
			FillQuest(freshLayout, taskKey , false);
		}
		yield return null;
	}

	/// <summary>
	/// Runs after SPIN_ENDED, and only while the bar is shown. It refreshes the quest with taskKey
	/// highlighted and slides out one TaskCompleteBubble per position.
	/// </summary>
	private Coroutine _ShowTaskCompleteDoiker(List<int> positions, string questKey, string taskKey)
	{
		var wall = new SubscribeAsync(EventType.SPIN_ENDED);
		yield return wall.Fire();
		if (isHidden)
		{
			yield break;
		}

		NotificationPrefab notifRef = NotificationGO.Get<NotificationPrefab>();
		float delay = 0;

		if (!Singleton<ApplicationManager>.Instance.User.Quests.Layouts.ContainsKey(questKey))
		{
			yield break;
		}
		FillQuest(Singleton<ApplicationManager>.Instance.User.Quests.Layouts[questKey], taskKey);

		foreach (var position in positions)
		{
			// Each bubble is rotated 90° about Z and parented as first sibling, so later siblings
			// draw over it. It starts at TaskCompleteHideX and the row's NotifTaskY, slides out
			// over 1s, and slides back 1s later; it is destroyed 2s after the slide-out ends.
			GameObject go = GameObject.Instantiate(notifRef.TaskCompleteBubble, Vector3.zero, Quaternion.Euler(0,0,90));
			go.transform.SetParent(NotificationGO.transform);
			go.transform.SetAsFirstSibling();
			go.transform.localScale = Vector3.one;
			go.Get<RectTransform>().anchoredPosition = new Vector2 (notifRef.TaskCompleteHideX, notifRef.NotifTaskY[position]);
			go.Get<RectTransform>().DOAnchorPosX(notifRef.TaskCompleteShowX, 1).SetDelay(delay).SetEase(Ease.OutBack).OnComplete(() => {
				go.Get<RectTransform>().DOAnchorPosX(notifRef.TaskCompleteHideX, 1).SetDelay(1).SetEase(Ease.InBack);
				Destroy(go, 2f);
			});
			// Staggers the bubbles 0.35s apart: positions [0, 2] start at 0s and 0.35s.
			delay += 0.35f;
		}
		yield return null;
	}

	/// <summary>
	/// Sets the overall bar and one slot per quest task, then rebinds the quest button to this
	/// layout. With reset, every bar is zeroed instantly and nothing is highlighted.
	/// </summary>
	private void FillQuest(QuestLayout freshLayout, string taskKey, bool reset = false)
	{
		var notifRef = NotificationGO.Get<NotificationPrefab>();
		var idx = 0;

		if (reset)
		{
			UpdateProgressBar(0f);
		}
		else
		{
			UpdateProgressBar(freshLayout.OverallProgress);
		}

		// The overall progress above used the layout as passed in; the task rows use the copy
		// currently stored under its key, which must be present.
		freshLayout = Singleton<ApplicationManager>.Instance.User.Quests.Layouts[freshLayout.Key];
		// Hides every slot, then enables one per task in order, so slot idx always matches task
		// idx.
		notifRef.Tasks.ToList().ForEach(t => t.TaskIcon.transform.parent.gameObject.SetActive(false));
		foreach (QuestTask task in freshLayout.Tasks)
		{
			var tn = notifRef.Tasks[idx];
			tn.TaskIcon.transform.parent.gameObject.SetActive(true);
			var taskPs = notifRef.NotifTaskParticleEffect[idx];
			// The icon is the first Icons entry whose Type equals the task's type.
			tn.TaskIcon.sprite = notifRef.Icons.First(item => item.Type == task.Type).TaskSprite;
			if (reset)
			{
				tn.TaskProgressBar.fillAmount = 0f;
			}
			else
			{
				// Tweens to Progress/Required, for example 3 of 10 gives 0.3 over 0.5s; the task
				// matching taskKey also shows its particle for 1s.
				tn.TaskProgressBar.DOFillAmount(task.Progress / (float)task.Required, 0.5f);
				if (task.Key == taskKey)
				{
					taskPs.gameObject.SetActive(true);
					AfterRuns.Add(Run.After(1f, () => {
						if (taskPs)
						{
							taskPs.gameObject.SetActive(false);
						}
					}));
				}
			}
			idx++;
		}

		var data = new Dictionary<string, object>();
		data["quest_layout"] = freshLayout;

		// Clearing the listeners before adding leaves exactly one handler, bound to this layout.
		notifRef.ShowQuestButton.onClick.RemoveAllListeners();
		notifRef.ShowQuestButton.onClick.AddListener(() =>
		{
			Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.QUEST_TASK, data);
			// SETQUESTFEATURESEEN is sent only while the layout reports it as not seen.
			if (!freshLayout.IsSeen())
			{
				Singleton<ApplicationManager>.Instance.API.SETQUESTFEATURESEEN(freshLayout.Key);
			}
		});
	}

	/// <summary>
	/// The height the overall bar was last set to, in OverallProgressStart..OverallProgressEnd
	/// units; it drops back to the start when the value is near zero.
	/// </summary>
	float lastvalue = 0;

	/// <summary>
	/// Maps value linearly onto a height: value 1 gives OverallProgressEnd, and with the defaults
	/// 80 and 530, 0.5 gives 0.5*450+80 = 305. Values under 0.1 hide the bar instead.
	/// </summary>
	private void UpdateProgressBar(float value)
	{
		var notifRef = NotificationGO.Get<NotificationPrefab>();
		var start = notifRef.OverallProgressStart;
		var end = notifRef.OverallProgressEnd;

		if (value < 0.1f)
		{
			notifRef.OverallProgressBar.gameObject.SetActive(false);
			lastvalue = start;
			return;
		}

		var progress = ((value * 100) * (end - start) / 100) + start;

		notifRef.OverallProgressBar.gameObject.SetActive(true);
		var component = notifRef.OverallProgressBar.GetComponent<RectTransform>();
		// Snaps the bar to the last height and completes any running tween, whose target was that
		// same height, so each new tween starts from a known size.
		component.sizeDelta = new Vector2(component.sizeDelta.x, lastvalue);
		component.DOComplete(true);
		component.DOSizeDelta(new Vector2(component.sizeDelta.x, progress), 0.75f);
		// The overall particle plays for 1s only when the height actually changes.
		if (lastvalue != progress)
		{
			notifRef.OverallProgressParticleEffect.gameObject.SetActive(true);
			AfterRuns.Add(Run.After(1f, () =>
			{
				if (notifRef.OverallProgressParticleEffect)
				{
					notifRef.OverallProgressParticleEffect.gameObject.SetActive(false);
				}
			}));
		}
		lastvalue = progress;
	}
}
