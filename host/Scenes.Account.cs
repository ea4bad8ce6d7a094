// The account and first-time tutorial parts of the scenes: what the navigation steps' prefabs hold that their code
// finds (input fields, texts, the "Outline" mask) and the lobby's tutorial overlays, in their plainest form. The
// labels stand in for the prefabs' static art. Buttons call NavigationManager.DoMainAction/DoSecondaryAction/DoTertiaryAction.
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Step = NavigationManager.NAV_STEPS;

public static partial class Scenes
{
    /// <summary>"Loading": the account and tutorial steps under LoadingCanvas/Root/Navigation.</summary>
    static void AccountSteps(GameObject nav)
    {
        // Each step is found as the direct child of nav named exactly like its NAV_STEPS value. A
        // missing child makes Find return null and the .gameObject access then throws, so the
        // scene must already hold every step listed here.
        GameObject s = AccountStep(nav, Step.STEP_START);
        AccountInput(s, "NavStepStartData", "NameInputField");
        TextLabel(s, "Title", "Welcome! What's your name?");
        TextLabel(s, "BeenHereBefore", "Been here before?");

        s = AccountStep(nav, Step.STEP_START_AGE_GATE);
        AccountInput(s, "NavStepStartAgeGateData", "NameInputField");
        TextLabel(s, "Title", "Welcome! What's your name?");
        TextLabel(s, "BeenHereBefore", "Been here before?");
        // Explanation, RetryMessage and LockedOut are objects held by the data component's fields,
        // not children found by path, so each label goes onto whatever object its field points at.
        TextLabel(AccountField(s, "NavStepStartAgeGateData", "Explanation"), "Text", "Enter your name and your year of birth.");
        // The retry and locked-out messages start hidden, leaving only the explanation visible.
        // SetActive acts on the field's object, since TextLabel hands back the object it was
        // given.
        TextLabel(AccountField(s, "NavStepStartAgeGateData", "RetryMessage"), "Text", "You must be 18 or older to play.").SetActive(false);
        TextLabel(AccountField(s, "NavStepStartAgeGateData", "LockedOut"), "Text", "Sorry, you can't play.").SetActive(false);

        s = AccountStep(nav, Step.STEP_EMAIL_SEARCH);
        // AccountText returns the TMP_Text itself, so the prompt is written straight into it
        // instead of into a label child.
        AccountText(s, "NavStepEmailSearchData", "SpeechText").text = "Enter the e-mail of your account.";
        AccountInput(s, "NavStepEmailSearchData", "NameInputField");
        TextLabel(AccountField(s, "NavStepEmailSearchData", "MakeNewAccount"), "Text", "Make a new account");

        s = AccountStep(nav, Step.STEP_EMAIL_VERIFY);
        AccountText(s, "NavStepEmailVerifyData", "LeftPinText");
        AccountInput(s, "NavStepEmailVerifyData", "RightPinInputField");
        // EmailText is created under the object the inner call returns. The next statement finds
        // both SpeechText and EmailText directly under s, so the inner call gives s back rather
        // than its new SpeechText child.
        TextLabel(TextLabel(s, "SpeechText", "Enter the code we sent to your e-mail."), "EmailText", "");
        // The data component's SpeechText field is overwritten by reflection with an array holding
        // both label objects, replacing whatever that field held before.
        AccountSet(s, "NavStepEmailVerifyData", "SpeechText", new[] { s.transform.Find("SpeechText").gameObject, s.transform.Find("EmailText").gameObject });
        AccountText(s, "NavStepEmailVerifyData", "NameText");
        AccountText(s, "NavStepEmailVerifyData", "LevelText");
        AccountField(s, "NavStepEmailVerifyData", "ProfilePicImage").AddComponent<RawImage>();

        s = AccountStep(nav, Step.STEP_EMAIL_REENTER);
        TextLabel(AccountField(s, "NavStepEmailReenterData", "WaitStage"), "Text", "Please wait...");
        // VerifyStage is kept in a local because the verify-stage fields are moved under it below,
        // and it is then hidden.
        GameObject verify = AccountField(s, "NavStepEmailReenterData", "VerifyStage");
        AccountText(s, "NavStepEmailReenterData", "SpeechText").text = "Enter your e-mail twice.";
        AccountInput(s, "NavStepEmailReenterData", "NameInputField");
        AccountInput(s, "NavStepEmailReenterData", "VerifyInputField");
        // Reparenting with worldPositionStays false keeps each object's local position, rotation
        // and scale. The objects are still reached through the data component's fields afterwards,
        // so moving them does not break later lookups.
        foreach (string f in new[] { "SpeechText", "NameInputField", "VerifyInputField", "EnableButton", "DisabledButton" })
        {
            AccountField(s, "NavStepEmailReenterData", f).transform.SetParent(verify.transform, false);
        }
        // Hiding VerifyStage also hides the five objects moved under it, so the step starts on the
        // WaitStage message.
        verify.SetActive(false);

        s = AccountStep(nav, Step.STEP_PLEASE_WAIT);
        AccountText(s, "NavStepPleaseWaitData", "SpeechText").text = "Please wait...";

        s = AccountStep(nav, Step.STEP_ACCT_CREATE_CHOICE);
        TextLabel(s, "Facebook", "Connect with Facebook");
        TextLabel(s, "FullInfo", "Create an account");
        TextLabel(s, "Skip", "Skip");

        s = AccountStep(nav, Step.STEP_ACCT_CREATE_FULL_INFO);
        // Editable fields get input components and display fields get texts. DefaultHeader appears
        // in the text loop and again below; the second call reuses the TMP_Text the first one
        // added.
        foreach (string f in new[] { "FirstNameInputField", "LastNameInputField", "DescriptionInputField", "EmailField" })
        {
            AccountInput(s, "NavStepEditFullProfileData", f);
        }
        foreach (string f in new[] { "NameText", "GenderField", "BirthdayField", "BirthyearField", "CountryField", "DefaultHeader" })
        {
            AccountText(s, "NavStepEditFullProfileData", f);
        }
        AccountText(s, "NavStepEditFullProfileData", "DefaultHeader").text = "Create your account";
        AccountField(s, "NavStepEditFullProfileData", "ProfilePic").AddComponent<RawImage>();

        s = AccountStep(nav, Step.STEP_FTUE_LOBBY_EXPLAIN);
        AccountText(s, "NavStepGenericData", "MessageText");
        TextLabel(AccountField(s, "NavStepGenericData", "DefaultLayoutRoot"), "Text", "Welcome to the lobby!");
        TextLabel(AccountField(s, "NavStepGenericData", "AlternateLayoutRoot"), "Text", "Collect free coins in the Bonus tab.");
        TextLabel(AccountField(s, "NavStepGenericData", "AlternateLayoutRoot2"), "Text", "Tap the game to play!");
        // Here the Outline gets both an Image and a Button, so it can be pressed; the comp step's
        // Outline below is only an Image.
        Make(s, "Outline", typeof(Image), typeof(Button));

        s = AccountStep(nav, Step.STEP_FTUE_COLLECT_COMP);
        Make(s, "Outline", typeof(Image));
        TextLabel(s, "Text", "Collect your comp!");

        // Both steps share one layout and differ only in the data class name. The landscape
        // message's text is disabled, so only the portrait message shows.
        foreach (Step step in new[] { Step.STEP_FTUE_LEVEL_UP, Step.STEP_FTUE_DAILY_COMP })
        {
            s = AccountStep(nav, step);
            string data = step == Step.STEP_FTUE_LEVEL_UP ? "NavStepFTUELevelUpData" : "NavStepFTUEDailyCompData";
            AccountField(s, data, "PortraitMessage").AddComponent<TextMeshProUGUI>();
            AccountField(s, data, "LandscapeMessage").AddComponent<TextMeshProUGUI>().enabled = false;
        }

        TextLabel(AccountStep(nav, Step.STEP_FTUE_EXPANDING_REELS), "Text", "Watch the reels expand!");
        s = AccountStep(nav, Step.STEP_FTUE_SAVE_ACCOUNT);
        TextLabel(s, "Text", "Save your progress with an account!");
        TextLabel(s, "Create", "Create account");
        TextLabel(s, "NoThanks", "No thanks");
    }

    /// <summary>
    /// "Lobby": the bottom navigator's tutorial overlays (the explanation, and the outlines over a game and a bonus). The
    /// bonus outline is on the two-hour gift, the comp package whose collect leads to the save-account upsell.
    /// </summary>
    static void AccountLobbyParts(BottomNavigator navigator, LobbyCreator lobby)
    {
        // The index is the hourly comp's position among its siblings, read at the moment this
        // runs, so the bonus lobby must already be built. If those children are reordered later,
        // the index points at a different item.
        navigator.FTUEBonusChildIndex = lobby.BonusScrollRect.GetComponent<BonusLobby>().BonusHourlyComp.transform.GetSiblingIndex();
        navigator.FTUEExplain.AddComponent<Canvas>();
        TextLabel(navigator.FTUEExplain, "Text", "Let me show you around!");
        foreach (GameObject overlay in new[] { navigator.FTUEExplainGame, navigator.FTUEExplainBonus })
        {
            // Each overlay gets a SoftMaskScript Outline and a Bubble whose text depends on the
            // overlay: the game overlay says to play, the bonus overlay says to collect.
            Make(overlay, "Outline", typeof(SoftMaskScript));
            TextLabel(Make(overlay, "Bubble"), "Text", overlay == navigator.FTUEExplainGame ? "Tap here to play!" : "Tap here to collect!");
            overlay.SetActive(false);
        }
        // The explanation root starts hidden, like both overlays inside the loop.
        navigator.FTUEExplain.SetActive(false);
    }

    static GameObject AccountStep(GameObject nav, Step step)
    {
        return nav.transform.Find(step.ToString()).gameObject;
    }

    static FieldInfo AccountDataField(GameObject step, string component, string field)
    {
        // The type is looked up by its assembly-qualified name in the Game assembly; an unknown
        // name yields null and GetField then throws. Public and non-public instance fields
        // declared on that type are found, whereas Member in the social part finds public fields
        // only.
        return Type.GetType(component + ", Game").GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
    }

    static void AccountSet(GameObject step, string component, string field, object value)
    {
        // The target is the step's component of that same type, so step must carry one.
        AccountDataField(step, component, field).SetValue(step.GetComponent(Type.GetType(component + ", Game")), value);
    }

    /// <summary>The object a data component's field holds (a placeholder the engine stand-in made, or the component's object).</summary>
    static GameObject AccountField(GameObject step, string component, string field)
    {
        object value = AccountDataField(step, component, field).GetValue(step.GetComponent(Type.GetType(component + ", Game")));
        // A field typed as a component yields that component's GameObject. A GameObject field is
        // returned as it is, and a null field gives null.
        return value is Component c ? c.gameObject : (GameObject)value;
    }

    /// <summary>Makes the field's object an input field that shows its text.</summary>
    static TMP_InputField AccountInput(GameObject step, string component, string field)
    {
        GameObject go = AccountField(step, component, field);
        TMP_InputField input = go.GetComponent<TMP_InputField>() ?? go.AddComponent<TMP_InputField>();
        // The display text component is given the input's current text, so whatever the field
        // already holds is visible.
        input.textComponent.text = input.text;
        return input;
    }

    /// <summary>Makes the field's object a text.</summary>
    static TMP_Text AccountText(GameObject step, string component, string field)
    {
        GameObject go = AccountField(step, component, field);
        // Any existing TMP_Text is reused, so calling this twice for one field returns the same
        // component; otherwise a UI TextMeshProUGUI is added.
        return go.GetComponent<TMP_Text>() ?? go.AddComponent<TextMeshProUGUI>();
    }
}
