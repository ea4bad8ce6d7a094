/*
 * Checks that DialogManager.Show with the YESNO type renders the given title and both buttons once
 * a frame has run. It also checks that closing the dialog through its PlainDialog runs only the
 * reject callback and leaves no open YESNO dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DialogTests
{
    [Fact]
    public void AYesNoDialogShowsItsTextsAndItsButtonsCallBack()
    {
        Harness.Start(Harness.NoServer);
        string accepted = null;
        bool rejected = false;
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.YESNO,
            new Dictionary<string, string> { { "title", "Leave the machine?" } }, s => accepted = "yes", () => rejected = true);
        EngineLoop.Step();

        string screen = Commands.Screen();
        Assert.Contains("DialogCanvas/YESNO/Title: Leave the machine?", screen);
        Assert.Contains("YES", screen);
        Assert.Contains("NO", screen);

        // Close is invoked rather than Accept, so the accept callback, which would set the string,
        // must stay unset.
        Assert.Equal("", Commands.Execute("call PersistentLoader/DialogCanvas/YESNO PlainDialog.Close"));
        Assert.True(rejected);
        Assert.Null(accepted);
        Assert.Null(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.YESNO));
    }
}
