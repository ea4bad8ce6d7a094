/*
 * Shows the ticket reward of a completed quest and routes the player onward. Accept plays a tween
 * before running the accept callback; Close runs the reject callback. LetsPlay queues the
 * daily-quest task dialog and, when either ticket balance is near the cap, a warning dialog.
 * PlayCandyMachine opens the lobby's quests section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using CommonExtensions;

public class QuestCompleteDialog : GenericDialog
{

	private Action<string> onAccept;
	private Action onReject;
	public TMP_Text CandyReceivedText;
	public TweenAnimation tweenAnimation;

	public override void Close() 
	{
		if (onReject != null) onReject();
		Singleton<DialogManager>.Instance.CloseDialog(this);
	}

	public override void Accept() 
	{
		StartCoroutine(_accept());
	}

	private IEnumerator _accept()
	{
		// The accept callback waits until the tween at index 1 has finished, and gets an empty
		// string.
		yield return tweenAnimation.PlayTweenAtIdxCoroutine(1);
		if (onAccept != null) 
			onAccept(string.Empty); 
	}

	public override void UpdateDialog(Dictionary<string, object> data) 
	{
		// "count" must be a boxed long; the label uses "ticket" only for exactly 1.
		var ticket = (long) data["count"];
		CandyReceivedText.text = "You've received " + ticket + (ticket == 1 ? " ticket" : " tickets");
	}

	public override void UpdateDialog(Dictionary<string, object> data, Action<string> onAccept, Action onReject)
	{
		this.onAccept = onAccept;
		this.onReject = onReject;
		UpdateDialog(data);
	}

	public void LetsPlay()
	{
		Close();
		try{
            // First throws when no daily-quest layout exists; the outer catch then logs a warning
            // and nothing is queued.
            var dailyQuest = Singleton<ApplicationManager>.Instance.User.Quests.Layouts.First(i => i.Value.Type ==  QuestLayout.LAYOUT_TYPE.DAILY_QUEST);
            
            var data = new Dictionary<string, object>();
			data["quest_layout"] = dailyQuest.Value;
			Singleton<DialogManager>.Instance.Enqueue(DialogData.DIALOG.QUEST_TASK, data);

			if (!dailyQuest.Value.IsSeen())
				Singleton<ApplicationManager>.Instance.API.SETQUESTFEATURESEEN(dailyQuest.Value.Key);

			int maxCollected = 50;
			bool showMaxWarning = false;
			var ticketTypes = new Constants.CURRENCY[] {Constants.CURRENCY.QUEST_TICKET_01, Constants.CURRENCY.QUEST_TICKET_02};
			foreach(var ticketType in ticketTypes)
			{
				try{
					// The warning threshold is 50 - 10 = 40, so a balance of 41 in either ticket
					// type triggers it; a currency the wallet lacks is skipped by the inner catch.
					if (Singleton<ApplicationManager>.Instance.User.Wallet[ticketType] > maxCollected - 10) // within 10 of the max so show warning
					{
						showMaxWarning = true;
						break;
					}
				}catch (Exception) {}
			}

			if (showMaxWarning)
			{
				Logger.Warn("Showing max warning for tickets");
				Singleton<DialogManager>.Instance.Enqueue(DialogData.DIALOG.QUEST_TOO_MANY_TICKETS);
			}
		}catch (Exception) { Logger.Warn("No Daily Quest Found, exception");}
	}

    public void PlayCandyMachine()
    {
		this.Get<LobbySpecialItem>().GotoLobbySection("quests");
		Close();
	}
}
