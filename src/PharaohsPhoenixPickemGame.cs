/*
 * Pickem variant that shows its panel with an optional main1 text when laid out, and hides itself
 * after passing a picked bonus to SlotWins.
 */
using System.Collections.Generic;
using UnityEngine;
using CommonExtensions;
using DG.Tweening;
using TMPro;

public class PharaohsPhoenixPickemGame : PickemGame {

	#region constants
	#endregion

	#region private variables
	#endregion

	#region public variables
	#endregion

	#region protected variables
	#endregion

	#region public functions

	/// <summary>
	/// Hiding happens only when bg has a SlotWins component; otherwise only a log line is written.
	/// </summary>
	public void OnPickBonus(int bonus)
	{
		SlotWins slotWins = bg.GetComponent<SlotWins> ();
		if (slotWins != null) {
			slotWins.popupPickemClosed (bonus);
			((PharaohsPhoenixPickemGame)bg.pickemGame).gameObject.SetActive (false);
			((PharaohsPhoenixPickemGame)bg.pickemGame).pickemPanel.SetActive (false);
		} else {
			Debug.Log (" PharaohsPhoenixPickemGame OnPickBonus slotWins was null!");
		}
	}

	/// <summary>
	/// Works on bg.pickemGame cast to this type, not on this instance; always returns true, and a
	/// missing or empty "main1" leaves the text unchanged.
	/// </summary>
	public override bool layoutPickemGame(BaseGame bg, Dictionary<string, string> data)
	{
		bool retVal = true;

		var _game = (PharaohsPhoenixPickemGame) bg.pickemGame;

		string main1 = (data!=null && data.ContainsKey ("main1"))?data ["main1"]:"";
		if (main1 != "" && _game.gameTmptMain1) {
			_game.gameTmptMain1.text = main1;
		}

		_game.gameObject.SetActive(true);
		_game.pickemPanel.SetActive (true);

		// return true just to say it is o.k. to continue
		return retVal;
	}
	#endregion
}
