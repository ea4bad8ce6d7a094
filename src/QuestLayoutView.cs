using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// One quest card: either a help button, or an active or coming-soon quest with a countdown that
/// refreshes every second.
/// </summary>
public class QuestLayoutView : MonoBehaviour
{
	public GameObject ActiveSection;
	public GameObject ComingSoonSection;
	public TMP_Text ActiveTitle;
	public TMP_Text ComingSoonTitle;
	public Button Button;
	public Image Progress;
	/// <summary>
	/// The bar width runs from MinProgressValue at 0 to MaxProgressValue at full progress.
	/// </summary>
	public int MinProgressValue = 100;
	public int MaxProgressValue = 940;
	public TMP_Text ActiveTimer;
	public TMP_Text ComingSoonTimer;
	public TMP_Text Reward;

	public QuestLayout Layout;

	Run TimerRun;
	float lastvalue;

	public void SetActiveTimer()
	{
		if (Layout == null) return;
		
		// Check if local layout exists still exists in user (activated or changed).
		// if not stop timers
		if (!ApplicationManager.Instance.User.Quests.Layouts.ContainsKey(Layout.Key)) {
			// The layout was removed from the user's quests; the timer leaves the card unchanged.
			return;
		}

		// Update layout with any changes
		Layout = ApplicationManager.Instance.User.Quests.Layouts[Layout.Key];


        // To turn the timer into "EXPIRED" when it goes to 0:00:00 or it's below 0:00:00, we need to use "Layout.EndDate" and "Constants.GetWhiskyTime()" comparison.
        if (Layout.EndDate > Constants.GetWhiskyTime()) {
            var diff = Layout.EndDate - Constants.GetWhiskyTime();

            // clamp to 0 if negative (or near 0), but leave the "EXPIRED" message
            // somewhat flickers otherwise
            var hours = (diff.Hours > 0) ? diff.Hours : 0;
            // Pads to two digits, e.g. 1h 5m 9s shows as 01:05:09. Days are not shown, so 26 hours
            // reads 02:00:00.
            var hourString = hours.ToString().PadLeft(2, '0');

            var minutes = (diff.Minutes > 0) ? diff.Minutes : 0;
            var minuteString = minutes.ToString().PadLeft(2, '0');

            var seconds = (diff.Seconds > 0) ? diff.Seconds : 0;
            var secondsString = seconds.ToString().PadLeft(2, '0');

            ActiveTimer.text = string.Format("{0}:{1}:{2}", hourString, minuteString, secondsString);
            // Two hours or less left switches the timer to the close-to-finish material.
            if (diff.TotalHours <= 2) 
            {
                ActiveTimer.fontMaterial = GetComponentInParent<QuestLobby>().TimerCloseToFinishMaterial;
            } 
            else 
            {
                ActiveTimer.fontMaterial = GetComponentInParent<QuestLobby>().TimerMaterial;
            }
        } else {
			ActiveTimer.text = "EXPIRED";
			ActiveTimer.fontMaterial = GetComponentInParent<QuestLobby>().TimerFinishedMaterial;

			// At this point the quest is expired, it can no longer be started.
			QuestLobby lobby = GetComponentInParent<QuestLobby>();
			if (lobby != null) {
				// Only update the quest if the quests progress was not completed (Otherwise we would be force-expiring it
				// whenever the client thinks it's ended while waiting for the RNG server to trigger the complete call.
				if (!Layout.IsComplete()) {
					if (TimerRun != null) {
						TimerRun.Abort();
					}
					
					// Asks the lobby to clear and refetch all quests; the timer is stopped first
					// so this does not repeat every second.
					lobby.UpdateLayout();
				}
			}
		}
	}

	public void SetComingSoonTimer()
	{
		if (Layout == null) return;
		
		// Check if local layout exists still exists in user (activated or changed).
		// if not stop timers
		if (!ApplicationManager.Instance.User.Quests.Layouts.ContainsKey(Layout.Key)) {
			return;
		}

		// Update layout with any changes
		Layout = ApplicationManager.Instance.User.Quests.Layouts[Layout.Key];

		var diff = Layout.StartDate - Constants.GetWhiskyTime();

		// clamp to 0 if negative
		var days = (diff.Days > 0) ? diff.Days : 0;
		var dayString = days.ToString().PadLeft(2, '0');

		var hours = (diff.Hours > 0) ? diff.Hours : 0;
		var hourString = hours.ToString().PadLeft(2, '0');

		var minutes = (diff.Minutes > 0) ? diff.Minutes : 0;
		var minuteString = minutes.ToString().PadLeft(2, '0');

        ComingSoonTimer.text = string.Format("STARTING IN {0}d:{1}h:{2}m", dayString, hourString, minuteString);
        
	}

	void OnDisable()
	{
		if (TimerRun != null) {
			TimerRun.Abort();
		}
	}

	void OnDestroy()
	{
		if (TimerRun != null) {
			TimerRun.Abort();
		}
	}

	void OnEnable()
	{
		if (Layout != null) {
			UpdateLayout(Layout);
		}
	}
	
	
	public void UpdateLayout(QuestLayout l)
	{
		// The switch reads the new layout, and so does every later timer tick.
		Layout = l;
		switch (l.Type) {
			case QuestLayout.LAYOUT_TYPE.BUTTON_ONLY: {
				Button.onClick.RemoveAllListeners();
				Button.onClick.AddListener(() => {
					DialogManager.Instance.Show(DialogData.DIALOG.QUESTS_HELP);
				});
			} break;
			// Only a daily quest's layout carries dates, tasks and rewards (QuestLayout), so it is
			// shown as an active quest.
			case QuestLayout.LAYOUT_TYPE.DAILY_QUEST:
			case QuestLayout.LAYOUT_TYPE.ACTIVE_QUEST:
			case QuestLayout.LAYOUT_TYPE.ACTIVE_QUEST_WITH_JACKPOT: {
				
				if (ActiveSection && ComingSoonSection) {
					ActiveSection.SetActive(false);
					ComingSoonSection.SetActive(false);

					// Any earlier timer is stopped before a new one starts, so a card never runs
					// two.
					if (TimerRun != null) {
						TimerRun.Abort();
					}

					// A start date in the past shows the active section; otherwise the coming-soon
					// section.
					if (Layout.StartDate <= Constants.GetWhiskyTime()) {
						SetActiveTimer();
						ActiveTitle.text = Layout.Title;

						long rewardAmount = 0;
						// A missing QUEST_TICKET_01 reward shows as X0.
						var reward = Layout.Rewards.Find(r => r.Currency == global::Constants.CURRENCY.QUEST_TICKET_01);
						if (reward != null){
							rewardAmount = reward.Amount;
						}
						Reward.text = string.Format("X{0}", rewardAmount);
						ActiveSection.SetActive(true);

						TimerRun = Run.Every(1f,1f, () => {
							SetActiveTimer();
						});

                        UpdateProgressBar(Layout.OverallProgress);
	
					}
					else {
						SetComingSoonTimer();

						ComingSoonSection.SetActive(true);
						TimerRun = Run.Every(1f,1f, () => {
							SetComingSoonTimer();
						});
					}
				}

				Button.onClick.RemoveAllListeners();
				Dictionary<string,object> data = new Dictionary<string,object>();
				// The dialog data is built once, so a click opens the layout as it was when this
				// ran.
				data["quest_layout"] = Layout;

				Button.onClick.AddListener(() => {
					DialogManager.Instance.Show(DialogData.DIALOG.QUEST_TASK, data);
					if (!Layout.IsSeen()) {
						ApplicationManager.Instance.API.SETQUESTFEATURESEEN(Layout.Key);
					}
				});
			} break;
		}
	}

    void UpdateProgressBar(float value)
    {
        // Progress below 0.1 hides the bar and resets the tween start to the minimum width.
        if (value < 0.1f)
		{
            Progress.gameObject.SetActive(false);
            lastvalue= MinProgressValue;
            return;
        }

        // Equals value*(Max-Min)+Min; with 100 and 940, 0.5 gives 0.5*840+100 = 520.
        float n = (float)((value) * 100 * (MaxProgressValue - MinProgressValue)/100 + MinProgressValue);
        Progress.gameObject.SetActive(true);

        RectTransform rt = Progress.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(lastvalue, rt.sizeDelta.y);
        // Finishes any running tween first so the new one starts from lastvalue.
        rt.DOComplete (true);
        rt.DOSizeDelta (new Vector2 (n, rt.sizeDelta.y), 0.75f, true);
        lastvalue = n;
    }

}
