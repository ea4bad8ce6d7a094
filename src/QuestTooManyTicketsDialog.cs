/*
 * Accept sends the player to the lobby's quests section and then closes; Close only dismisses the
 * dialog.
 */
using UnityEngine;
using CommonExtensions;

public class QuestTooManyTicketsDialog : GenericDialog
{
	public override void Accept ()
	{
		this.Get<LobbySpecialItem>().GotoLobbySection("quests");
		Close();
	}

	public override void Close ()
	{
		Singleton<DialogManager>.Instance.CloseDialog(this);
	}
}
