/*
 * Updating and accepting do nothing; closing only asks DialogManager to dismiss this dialog.
 */
using System.Collections.Generic;

public class RecommendedFriendsDialog : GenericDialog
{
	public override void UpdateDialog(Dictionary<string, object> data) {}
	public override void Accept() {}

	public override void Close() 
	{
		Singleton<DialogManager>.Instance.CloseDialog(this);	
	}
}
