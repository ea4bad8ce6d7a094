// The settings dialog and what it opens: sound switches, legal pages, the Facebook link, report a bug, the rate-us survey.
using System;
using System.IO;
using System.Linq;
using System.Text;
using GameServerStandIn;
using UnityEngine;
using Xunit;
using static Harness;

public class SettingsTests
{
    /// <summary>
    /// Path of the dialog canvas under the persistent loader; every dialog's screen line and every
    /// Call target in these tests begins with it.
    /// </summary>
    const string Dialogs = "PersistentLoader/DialogCanvas/";

    /// <summary>Starts the program against a fresh server and waits until the lobby is up.</summary>
    internal static StandInServer StartInLobby(int minVersion = 46)
    {
        StandInServer server = Harness.StartWithServer(minVersion);
        // Lets the start run on to the lobby before the caller reads the screen or the user.
        Harness.Wait(10);
        return server;
    }

    /// <summary>What the action prints on standard output (the stand-ins of the browser and the OS print there).</summary>
    internal static string Printed(Action action)
    {
        // Kept so the console can be put back once the action has run.
        TextWriter previous = Console.Out;
        var text = new StringWriter();
        Console.SetOut(text);
        try
        {
            action();
        }
        finally
        {
            // Done in finally so that when the action throws, later output still goes to the
            // earlier writer and not to the discarded StringWriter; the exception then propagates
            // and nothing is returned.
            Console.SetOut(previous);
        }
        return text.ToString();
    }

    [Fact]
    public void SettingsSwitchesTheSoundOffAndOpensThePrivacyPageInTheBrowser()
    {
        StandInServer server = StartInLobby();
        Call("TopBar/SettingsButton", "LobbySpecialItem.ShowSettings");
        // The screen dump lists each element as "path: text"; sound starts switched on.
        Assert.Contains(Dialogs + "SETTINGS/Sound/On: Sound: ON", Commands.Screen());
        // In the lobby there is no paytable to show.
        Assert.DoesNotContain("SETTINGS/Paytable", Commands.Screen());

        // The toggle mutes sound only: music stays on, and the choice is stored as the string
        // "True" under SETTINGS_SOUND_MUTED.
        Call(Dialogs + "SETTINGS/Sound", "SettingsSlider.Toggle");

        Assert.True(Singleton<AudioManager>.Instance.isSoundMuted);
        Assert.False(Singleton<AudioManager>.Instance.isMusicMuted);
        Assert.Equal("True", PersistentDataManager.GetString(Constants.PPREF.SETTINGS_SOUND_MUTED, ""));
        Assert.Contains(Dialogs + "SETTINGS/Sound/Off: Sound: OFF", Commands.Screen());

        string printed = Printed(() => Call(Dialogs + "SETTINGS", "SettingsDialog.OpenPP"));
        Assert.Contains("InAppBrowser " + server.BaseUrl + "privacy/", printed);
    }

    [Fact]
    public void InAMachineTheSettingsPaytableButtonClosesTheSettingsAndOpensThePaytable()
    {
        StartInLobby();
        // Enters the machine through navigation and waits for it to load; a machine has its own
        // top bar with its own settings button.
        Call("LoadingCanvas/Root/Navigation", "NavigationManager.StartMachineWithNavModel", "classic01");
        Harness.Wait(10);
        Call("TopBarMachine/SettingsButton", "LobbySpecialItem.ShowSettings");
        Call(Dialogs + "SETTINGS/Paytable", "Button.Press");
        Harness.Wait(1);

        // A null lookup shows the settings dialog has closed by the time the paytable is up.
        Assert.Null(Singleton<DialogManager>.Instance.GetOpenDialog(DialogData.DIALOG.SETTINGS));
        string screen = Commands.Screen();
        Assert.Contains("Machine Canvas/Root/PayTableDialog(Clone)/Title: PAYTABLE", screen);
        Assert.Contains("PayTableDialog(Clone)/Pays_SV: Seven: 3, 4, 5 OF A KIND", screen);
    }

    [Fact]
    public void AGuestsFacebookLinkAnswersCancelledShowsTheErrorAndReloadsTheGame()
    {
        StartInLobby();
        long userId = Singleton<ApplicationManager>.Instance.User.UserId;
        Call("PersistentLoader", "DialogManager.Show", "SETTINGS");
        // A guest pressing login is first asked to fetch the profile from Facebook.
        Call(Dialogs + "SETTINGS", "SettingsDialog.login");
        Harness.Wait(1);
        Assert.Contains("complete your profile by fetching it from Facebook", Commands.Screen());

        // Accepting starts the fetch; it comes back cancelled, so the error dialog follows.
        Call(Dialogs + "YESNO", "PlainDialog.Accept");
        Harness.Wait(3);
        Assert.Contains(Dialogs + "ONE_BUTTON/Title: Error fetching information from Facebook.", Commands.Screen());

        Call(Dialogs + "ONE_BUTTON", "PlainDialog.Accept");
        // After the reload the user id is unchanged and the wallet is back at the 25000 credits a
        // fresh lobby shows.
        Harness.Wait(10);
        // The game started over from "Loading" with the stored token: the same user, a new session.
        ApplicationManager app = Singleton<ApplicationManager>.Instance;
        Assert.True(app);
        Assert.Equal(userId, app.User.UserId);
        Assert.Equal(25000, app.User.Wallet[Constants.CURRENCY.CREDITS]);
        Assert.DoesNotContain("Facebook", Commands.Screen());
    }

    [Fact]
    public void ReportABugSendsTheDescriptionAndUploadsTheScreenshotAndTheLog()
    {
        StandInServer server = StartInLobby();
        Call("PersistentLoader", "DialogManager.Show", "SETTINGS");
        Call(Dialogs + "SETTINGS", "SettingsDialog.OpenRAB");
        // Execute returns an empty string when the typed command succeeds; the text after the
        // field path is typed into it.
        Assert.Equal("", Commands.Execute("type " + Dialogs + "REPORT_A_BUG/DescriptionInputField Reels stop late"));
        Call(Dialogs + "REPORT_A_BUG", "ReportABugDialog.Accept");
        Harness.Wait(3);

        // The report is the newest mobile log; UploadPaths maps each attached file name to its key
        // in the server's uploads.
        MobileLog log = server.State.MobileLogs.Last();
        Assert.Equal("Reels stop late", (string)log.Summary["description"]);
        Assert.Equal("report_a_bug", (string)log.Summary["source"]);
        byte[] photo = server.State.Uploads[log.UploadPaths["photo.png"]];
        // The first four bytes are compared with the PNG file signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, photo.Take(4).ToArray());
        string uploadedLog = Encoding.ASCII.GetString(server.State.Uploads[log.UploadPaths["log.txt"]]);
        Assert.Contains("DialogManager: showing REPORT_A_BUG", uploadedLog);
        Assert.Contains("Bug Report Submitted!", Commands.Screen());
        // No screenshot file is left behind in the persistent data folder once the upload is done.
        Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "*_Screenshot_*"));
    }

    [Fact]
    public void ABugReportWithNoDescriptionSaysItCameFromSettings()
    {
        StandInServer server = StartInLobby();
        // Opened directly, with nothing typed, so the description falls back to a fixed text.
        Call("PersistentLoader", "DialogManager.Show", "REPORT_A_BUG");
        Call(Dialogs + "REPORT_A_BUG", "ReportABugDialog.Accept");
        Harness.Wait(3);

        Assert.Equal("report a bug from settings", (string)server.State.MobileLogs.Last().Summary["description"]);
    }

    [Fact]
    public void RateUsHappyOpensTheStorePageAndUnhappySendsTheFeedback()
    {
        StandInServer server = StartInLobby();
        Call("PersistentLoader", "DialogManager.Show", "SETTINGS");
        Call(Dialogs + "SETTINGS", "SettingsDialog.OpenRateUs");
        Assert.Contains(Dialogs + "SURVEY_INTRO/Name: Hi !", Commands.Screen());

        // The wait runs inside Printed because the store page opens on a later frame.
        string printed = Printed(() =>
        {
            Call(Dialogs + "SURVEY_INTRO", "SurveyIntro.SurveyHappy");
            Harness.Wait(2);
        });
        Assert.Contains("OpenURL " + server.BaseUrl + "market/", printed);
        Assert.Equal("happy", (string)server.State.MobileLogs.Last().Summary["survey_type"]);
        Assert.Equal("True", PersistentDataManager.GetString(Constants.PPREF.SURVEY_SEEN, ""));

        // The intro is reopened directly to take the unhappy branch.
        Call("PersistentLoader", "DialogManager.Show", "SURVEY_INTRO");
        Call(Dialogs + "SURVEY_INTRO", "SurveyIntro.SurveyUnhappy");
        // Only the third reason toggle is checked; the summary below reports it as option1
        // together with its label text.
        Call(Dialogs + "SURVEY_UNHAPPY/Reason3", "Toggle.OnPointerClick", "pointer");
        Assert.Equal("", Commands.Execute("type " + Dialogs + "SURVEY_UNHAPPY/Message Too few wins"));
        Call(Dialogs + "SURVEY_UNHAPPY", "SurveyUnhappy.Accept");
        Harness.Wait(2);

        var summary = server.State.MobileLogs.Last().Summary;
        Assert.Equal("unhappy", (string)summary["survey_type"]);
        Assert.Equal("Too few wins", (string)summary["message"]);
        Assert.Equal("Machines load slowly", (string)summary["option1"]);
        Assert.Contains("Thanks! Your feedback is important to us!", Commands.Screen());
    }
}
