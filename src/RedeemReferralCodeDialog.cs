/*
 * Applies a referral code when the dialog closes. If the attached ReferralCode holds a used code,
 * a coroutine on DialogManager applies it and shows a one-button confirmation, and then this
 * dialog is closed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RedeemReferralCodeDialog : GenericDialog
{
	public override void UpdateDialog(Dictionary<string, string> data = null)
	{
		
	}

	public override void Accept()
	{ }

	public override void Close()
	{
		ReferralCode rfc = this.GetComponent<ReferralCode>();
		if (rfc != null && !string.IsNullOrEmpty(rfc.ReferralCodeUsed))
		{
			Singleton<DialogManager>.Instance.StartCoroutine(_apply(rfc));
		}
		Singleton<DialogManager>.Instance.CloseDialog(this);
	}
	
	IEnumerator _apply(ReferralCode ob)
	{
		ob.Apply();
		Dictionary<string, string> data = new Dictionary<string, string>();
		data["title"] = "Referral Code applied! Check notifications for more details.";
		Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, data, null, null);
		yield return null;
	}
}
