using System;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Step = NavigationManager.NAV_STEPS;

/// <summary>Account steps (name entry, age gate, account recovery and creation, Facebook) and the first-time tutorial's lobby steps.</summary>
public class AccountTests
{
    /// <summary>
    /// Path of the navigation panel in the scene; Type and Press reach every step's fields and the
    /// NavigationManager's actions through it.
    /// </summary>
    const string Nav = "LoadingCanvas/Root/Navigation";

    /// <summary>
    /// Both are read from the singletons on each access rather than cached, so after a restart they
    /// follow whatever instance the singleton then holds.
    /// </summary>
    static NavigationManager NavMan => Singleton<NavigationManager>.Instance;
    static UserData User => Singleton<ApplicationManager>.Instance.User;

    /// <summary>Starts the server's stand-in with the given client_vars and tutorial start step, then the program; runs to the session.</summary>
    static void StartWith(string clientVars = "{}", string tutorial = null)
    {
        Harness.Server?.Stop();
        Harness.Server = new StandInServer(0, 1, 46) { ClientVars = clientVars, Tutorial = tutorial };
        Harness.Server.Start();
        Harness.Start(Harness.Server.BaseUrl + "1/3/appConfig.json");
        Harness.Wait(10);
    }

    static void Type(string field, string text)
    {
        // An empty result is what each helper expects from a call that went through, so a wrong
        // path or method fails the test at this step rather than at a later assertion.
        Assert.Equal("", Commands.Execute("call " + Nav + "/" + field + " TMP_InputField.set_text " + text));
    }

    static void Press(string action, float wait = 3)
    {
        Assert.Equal("", Commands.Execute("call " + Nav + " NavigationManager." + action));
        // The wait, three seconds by default, gives the step change or server round trip time to
        // finish before the caller checks state.
        Harness.Wait(wait);
    }

    static void Dialog(string dialog, string call)
    {
        // Dialogs live under the persistent loader's dialog canvas, not under the navigation
        // panel, so they need their own path.
        Assert.Equal("", Commands.Execute("call PersistentLoader/DialogCanvas/" + dialog + " PlainDialog." + call));
    }

    /// <summary>
    /// Empty when no full-account token has been saved, which the tests treat as the player still
    /// being a guest.
    /// </summary>
    static string FullToken => PersistentDataManager.GetString(Constants.PPREF.FULL_TOKEN, "");

    [Fact]
    public void ANewGuestIsAskedTheirNameAndIsNotAskedAgain()
    {
        StartWith();
        Assert.Equal(Step.STEP_START, NavMan.CurrentStep);
        Assert.Contains("STEP_START/Title: Welcome! What's your name?", Commands.Screen());

        Type("STEP_START/NameInputField", "Alice");
        Press("DoMainAction");
        // Submitting only a name closes the navigation; the restart then checks that the name was
        // kept and that the name step is not shown again.
        Assert.False(NavMan.IsNavVisible);

        Harness.Restart(Harness.Server.BaseUrl + "1/3/appConfig.json");
        Harness.Wait(10);
        Assert.Equal("Alice", User.FirstName);
        Assert.False(NavMan.IsNavVisible);
    }

    [Fact]
    public void AReturningPlayerGetsTheirAccountBackWithTheAccessCode()
    {
        StartWith();
        // On the start step the tertiary action opens the account search by email.
        Press("DoTertiaryAction");
        Type("STEP_EMAIL_SEARCH/NameInputField", "robin@example.com");
        Press("DoMainAction");
        Assert.Equal(Step.STEP_EMAIL_VERIFY, NavMan.CurrentStep);
        // Only the prefix of the left pin text is checked, not the rest of the line.
        Assert.Contains("STEP_EMAIL_VERIFY/LeftPinText: RB-", Commands.Screen());
        Assert.Contains("STEP_EMAIL_VERIFY/NameText: Robin Hale", Commands.Screen());

        Type("STEP_EMAIL_VERIFY/RightPinInputField", "4821");
        Press("DoMainAction", 10);
        // With the expected code the token is stored, the player becomes a full user and the final
        // step shows the recovered account's email and level.
        Assert.NotEqual("", FullToken);
        Assert.True(User.isFullUser());
        Assert.Equal(Step.STEP_FINAL, NavMan.CurrentStep);
        string screen = Commands.Screen();
        Assert.Contains("STEP_FINAL/Email: robin@example.com", screen);
        Assert.Contains("STEP_FINAL/LevelText: 7", screen);
    }

    [Fact]
    public void TheAccountSearchTellsAnUnknownAndAMalformedEmail()
    {
        StartWith();
        Press("DoTertiaryAction");
        Type("STEP_EMAIL_SEARCH/NameInputField", "nobody@example.com");
        Press("DoMainAction");
        // An unknown and a malformed address both keep the search step but show different
        // messages, and neither stores a token.
        Assert.Equal(Step.STEP_EMAIL_SEARCH, NavMan.CurrentStep);
        Assert.Contains("STEP_EMAIL_SEARCH/SpeechText: Oops\n We didnt find an account with that email.", Commands.Screen());

        Type("STEP_EMAIL_SEARCH/NameInputField", "robin.example.com");
        Press("DoMainAction");
        Assert.Equal(Step.STEP_EMAIL_SEARCH, NavMan.CurrentStep);
        Assert.Contains("STEP_EMAIL_SEARCH/SpeechText: Try Again! \nInvalid Email", Commands.Screen());
        Assert.Equal("", FullToken);
    }

    [Fact]
    public void AWrongAccessCodeIsRefusedAndNoTokenIsStored()
    {
        StartWith();
        Press("DoTertiaryAction");
        Type("STEP_EMAIL_SEARCH/NameInputField", "robin@example.com");
        Press("DoMainAction");
        Type("STEP_EMAIL_VERIFY/RightPinInputField", "1111");
        Press("DoMainAction", 10);

        // A refused code keeps the verify step and leaves the player a basic user with no token.
        Assert.Equal(Step.STEP_EMAIL_VERIFY, NavMan.CurrentStep);
        Assert.Contains("STEP_EMAIL_VERIFY/SpeechText: Invalid Code! \nPlease verify code sent to your email!", Commands.Screen());
        Assert.Equal("", FullToken);
        Assert.True(User.isBasicUser());
    }

    [Fact]
    public void TheAgeGateLocksOutAtTheSecondUnderAgeYear()
    {
        // The age gate is turned on through client_vars, so the first step is the age-gated start
        // instead of the plain one.
        StartWith("{\"age_gate\":true}");
        Assert.Equal(Step.STEP_START_AGE_GATE, NavMan.CurrentStep);
        Type("STEP_START_AGE_GATE/NameInputField", "Alice");
        Action<int> pickYear = year =>
        {
            Press("DoSecondaryAction", 1);
            Dialog("DROPDOWN", "Select " + year);
            Dialog("DROPDOWN", "Accept");
            Harness.Wait(1);
        };
        Func<string, bool> shown = part => Commands.Find(Nav + "/STEP_START_AGE_GATE/" + part) != null;
        // With the current year Y, year18 is Y - 18, which the test expects to count as old
        // enough; year18 + 1 is Y - 17 and counts as under age.
        int year18 = DateTime.Today.Year - 18;

        pickYear(year18);
        Assert.True(shown("EnableButton"));
        pickYear(year18 + 1);
        // The first under-age pick shows the retry message and the disabled button; picking an
        // adult year again brings back the enabled button without a lockout.
        Assert.True(shown("RetryMessage"));
        Assert.False(shown("EnableButton"));
        Assert.True(shown("DisabledButton"));
        pickYear(year18);
        Assert.True(shown("EnableButton"));
        Assert.False(shown("LockedOut"));

        // The second under-age pick locks out, after which even an adult year shows neither the
        // enabled nor the disabled button.
        pickYear(year18 + 1);
        Assert.True(shown("LockedOut"));
        pickYear(year18);
        Assert.False(shown("EnableButton"));
        Assert.False(shown("DisabledButton"));
    }

    [Fact]
    public void AGuestCreatesAnAccountWithNameAndEmailAndKeepsIt()
    {
        // Starting the tutorial at step_0 makes the account-creation choice appear after the name
        // is submitted.
        StartWith(tutorial: "step_0");
        Type("STEP_START/NameInputField", "Alice");
        Press("DoMainAction");
        Assert.Equal(Step.STEP_ACCT_CREATE_CHOICE, NavMan.CurrentStep);
        Press("DoSecondaryAction");
        Assert.Equal(Step.STEP_ACCT_CREATE_FULL_INFO, NavMan.CurrentStep);
        Type("STEP_ACCT_CREATE_FULL_INFO/EmailField", "alice@example.com");
        Press("DoMainAction");
        Assert.Equal(Step.STEP_EMAIL_REENTER, NavMan.CurrentStep);
        Type("STEP_EMAIL_REENTER/VerifyStage/NameInputField", "alice@example.com");
        Type("STEP_EMAIL_REENTER/VerifyStage/VerifyInputField", "alice@example.com");
        // Only a short wait is needed before the yes/no dialog appears; the longer wait after
        // accepting covers the account creation.
        Press("DoMainAction", 1);
        Dialog("YESNO", "Accept");
        Harness.Wait(10);

        Assert.Equal(Step.STEP_FINAL, NavMan.CurrentStep);
        Assert.Contains("STEP_FINAL/Email: alice@example.com", Commands.Screen());
        Assert.NotEqual("", FullToken);

        // After a restart the player is still a full user with the same first name, so the account
        // outlived the session.
        Harness.Restart(Harness.Server.BaseUrl + "1/3/appConfig.json");
        Harness.Wait(10);
        Assert.True(User.isFullUser());
        Assert.Equal("Alice", User.FirstName);
    }

    [Fact]
    public void FacebookConnectIsCancelledAndTheGuestIsBackAtTheStart()
    {
        StartWith(tutorial: "step_0");
        Type("STEP_START/NameInputField", "Alice");
        Press("DoMainAction");
        // The second main action, on the creation-choice step, tries the social connect, which the
        // test expects to fail with a dialog.
        Press("DoMainAction");
        Assert.Contains("ONE_BUTTON/Title: Failed to fetch data from Facebook!", Commands.Screen());

        Dialog("ONE_BUTTON", "Accept");
        Harness.Wait(1);
        Assert.Equal(Step.STEP_START, NavMan.CurrentStep);
        Assert.True(User.isBasicUser());
        // The name is still there, so submit is offered.
        Assert.NotNull(Commands.Find(Nav + "/STEP_START/EnableButton"));
    }

    [Fact]
    public void TheEmailCheckShownAgainWithMatchingEntriesOffersConfirm()
    {
        StartWith(tutorial: "step_0");
        Type("STEP_START/NameInputField", "Alice");
        Press("DoMainAction");
        Press("DoSecondaryAction");
        // An address with no domain still passes the re-entry step because both entries match; it
        // is only reported invalid after confirming, back on the full-info step.
        Type("STEP_ACCT_CREATE_FULL_INFO/EmailField", "alice");
        Press("DoMainAction");
        Type("STEP_EMAIL_REENTER/VerifyStage/NameInputField", "alice");
        Type("STEP_EMAIL_REENTER/VerifyStage/VerifyInputField", "alice");
        Press("DoMainAction", 1);
        Dialog("YESNO", "Accept");
        Harness.Wait(5);
        Assert.Contains("STEP_ACCT_CREATE_FULL_INFO/DefaultHeader: invalid_email", Commands.Screen());

        // Submitted again, the check still holds the two matching entries and offers its confirm button.
        Press("DoMainAction");
        Assert.Equal(Step.STEP_EMAIL_REENTER, NavMan.CurrentStep);
        Assert.NotNull(Commands.Find(Nav + "/STEP_EMAIL_REENTER/VerifyStage/EnableButton"));
    }

    [Fact]
    public void TheTutorialStartsWithTheLobbyExplanation()
    {
        StartWith(tutorial: "step_0");
        Type("STEP_START/NameInputField", "Alice");
        Press("DoMainAction");
        // The tertiary action on the creation-choice step skips account creation and enters the
        // tutorial's lobby explanation.
        Press("DoTertiaryAction");
        Assert.Equal(Step.STEP_FTUE_LOBBY_EXPLAIN, NavMan.CurrentStep);
        Assert.Contains("STEP_FTUE_LOBBY_EXPLAIN/DefaultLayoutRoot/Text: Welcome to the lobby!", Commands.Screen());
        Assert.Contains("Main Canvas/BottomNav/FTUEExplain/Text", Commands.Screen());

        // Going on switches the explanation from its default layout to the alternate one, and the
        // default text is no longer on screen.
        Press("DoMainAction");
        string screen = Commands.Screen();
        Assert.Contains("STEP_FTUE_LOBBY_EXPLAIN/AlternateLayoutRoot/Text", screen);
        Assert.DoesNotContain("STEP_FTUE_LOBBY_EXPLAIN/DefaultLayoutRoot/Text", screen);
    }

    [Fact]
    public void TheTutorialGuidesANewGuestFromTheLobbyThroughItsMachineAndTheCompToTheUpsell()
    {
        StartWith(tutorial: "step_0");
        Type("STEP_START/NameInputField", "Alice");
        Press("DoMainAction");
        Press("DoTertiaryAction");
        Press("DoMainAction", 1);
        Press("DoMainAction");
        Assert.Contains("Main Canvas/BottomNav/FTUEExplainGame/Bubble/Text: Tap here to play!", Commands.Screen());
        // The tile's DownloadOrPlay is called twice, two seconds apart; the test expects the
        // machine's room to be open eight seconds after the second call.
        const string Tile = "LobbyScroll/Viewport/Content/GameRow(Clone)/Parent/Games/Viewport/Content/MachineItem_countdown01 LobbyItem.DownloadOrPlay";
        Assert.Equal("", Commands.Execute("call " + Tile));
        Harness.Wait(2);
        Assert.Equal("", Commands.Execute("call " + Tile));
        Harness.Wait(8);
        Assert.Equal("countdown01", Singleton<ApplicationManager>.Instance.CurrentRoom.Name);
        BaseGame game = GameObject.Find("SlotsBaseGame").GetComponent<BaseGame>();
        Assert.Contains("SpinButton/SubText: Auto spin is not available here", Commands.Screen());
        Action<float> spin = wait =>
        {
            Assert.Equal("", Commands.Execute("call SpinButton SpinButton.SpinClick"));
            Harness.Wait(wait);
        };

        // The first spin brings the expanding-reels intro, whose 3 s countdown holds its outcome (the next step is
        // machine_timeout); the next spin lands at once.
        spin(2);
        Assert.Contains("STEP_FTUE_EXPANDING_REELS/Text: Watch the reels expand!", Commands.Screen());
        Harness.Wait(2);
        // Two seconds after the intro appears the reels are still spinning, which shows that the
        // intro's countdown holds the outcome.
        Assert.Equal(SlotState.spinning, game.state);
        Harness.Wait(6);
        spin(4);
        Assert.NotEqual(SlotState.spinning, game.state);
        // The way out of the machine stays masked while the tutorial plays.
        Assert.False(GameObject.Find("BackButton").GetComponent<Button>().interactable);
        Harness.Wait(6);

        // The third spin levels up: once the level-up popup is collected and the spin is over, the tutorial explains it.
        spin(6);
        // The third spin is expected to raise the player to level 2, and the popup's three collect
        // buttons are pressed in order before the explanation shows.
        Assert.Equal(2, User.CurrentXPLevel.Level);
        foreach (string collect in new[] { "CollectCoin", "CollectBet", "CollectGame" })
        {
            Assert.Equal("", Commands.Execute("call LevelUpDisplay LevelUpDisplay4." + collect));
            Harness.Wait(2);
        }
        Harness.Wait(2);
        Assert.Contains("STEP_FTUE_LEVEL_UP/PortraitMessage: Great job Alice! You unlocked a higher bet level!", Commands.Screen());
        Press("DoMainAction", 2);

        // The last spin offers the comp package, collected in the Bonus tab: the two-hour gift through its wheel.
        spin(10);
        Assert.Contains("STEP_FTUE_DAILY_COMP/PortraitMessage: Alice, I have a special Comp Package for you!", Commands.Screen());
        Press("DoMainAction", 8);
        Assert.Equal(Step.STEP_FTUE_COLLECT_COMP, NavMan.CurrentStep);
        Assert.Contains("Main Canvas/BottomNav/FTUEExplainBonus/Bubble/Text: Tap here to collect!", Commands.Screen());
        // The bonus bubble's soft mask is checked to outline the hourly comp item, the one the
        // player is told to tap.
        Assert.Equal("BonusHourlyComp", GameObject.Find("FTUEExplainBonus/Outline").GetComponent<UnityEngine.UI.Extensions.SoftMaskScript>().MaskArea.name);
        long credits = User.Wallet[Constants.CURRENCY.CREDITS];
        Assert.Equal("", Commands.Execute("call BonusScroll BonusLobby.OpenHourlyComp"));
        Harness.Wait(3);
        Assert.Equal("", Commands.Execute("call TwoHourMultiplierMiniGame(Clone) DailyCompDisplay.ShowRewards"));
        Harness.Wait(10);
        Assert.Contains("TwoHourMultiplierMiniGame(Clone)/WheelMultiplierAmount: 4X", Commands.Screen());
        // The wheel showed 4X, so the credits are expected to rise by 4 * 2500 = 10000 over the
        // balance read before the comp opened.
        Assert.Equal(credits + 4 * 2500, User.Wallet[Constants.CURRENCY.CREDITS]);
        Assert.Equal("", Commands.Execute("call TwoHourMultiplierMiniGame(Clone) DailyCompDisplay.Disable"));
        Harness.Wait(3);

        // Closing the comp display leads to the save-account upsell, and its main action opens
        // account creation and ends the tutorial.
        Assert.Equal(Step.STEP_FTUE_SAVE_ACCOUNT, NavMan.CurrentStep);
        Press("DoMainAction");
        Assert.Equal(Step.STEP_ACCT_CREATE_FULL_INFO, NavMan.CurrentStep);
        Assert.False(User.IsFTUEAvailable);
        // No recorded request is expected to match spin, so none of the tutorial's spins reached
        // the server as a spin request.
        Assert.DoesNotContain("spin", Harness.Requests());
    }

    [Fact]
    public void TheSaveAccountUpsellEndsTheTutorialAndOpensAccountCreation()
    {
        // Starting at step_12 puts the save-account upsell right after the lobby entry, with none
        // of the earlier tutorial steps.
        StartWith(tutorial: "step_12");
        Type("STEP_START/NameInputField", "Alice");
        Press("DoMainAction");
        Press("DoTertiaryAction");
        Assert.Equal(Step.STEP_FTUE_SAVE_ACCOUNT, NavMan.CurrentStep);

        Press("DoMainAction");
        Assert.Equal(Step.STEP_ACCT_CREATE_FULL_INFO, NavMan.CurrentStep);
        // Account creation opens with the navigation visible while the tutorial is already marked
        // unavailable, and a restart does not bring the tutorial back.
        Assert.True(NavMan.IsNavVisible);
        Assert.False(User.IsFTUEAvailable);

        Harness.Restart(Harness.Server.BaseUrl + "1/3/appConfig.json");
        Harness.Wait(10);
        Assert.False(User.IsFTUEAvailable);
    }
}
