/*
 * Drives one lobby UI element whose public methods are wired to buttons for navigation, dialogs,
 * purchases and links. Start optionally tints the attached Image to match the music mute state.
 * When specialItemType is set, Start also subscribes to slot state changes and waits for the base
 * game to initialize before applying the state once. slotChange reads the base game's
 * DisableBitMask to set the Button's interactable flag. Every lobby return goes through
 * GotoLobbyStatic, and GotoLobbySection waits for the dialog animation and lobby population before
 * it switches the bottom tab.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;

using Random=UnityEngine.Random;

using CommonExtensions;

public class LobbySpecialItem : MonoBehaviour
{
    /// <summary>
    /// When true, trackAudioMute recolours this object's Image, so the object needs an Image
    /// component; the GetComponent result is used unchecked.
    /// </summary>
    public bool tracksAudioMute = false;
    
    /// <summary>
    /// Sent both as the last TRACKEVENT argument and to IAP.BuyProductID.
    /// </summary>
    public string productID;
    /// <summary>
    /// Only "buy_button" and "profile_button" match a case in slotChange; any other non-empty value
    /// subscribes but changes nothing.
    /// </summary>
    public string specialItemType;

    void Start()
    {
        trackAudioMute();

        // An empty type skips both the subscription and the initial state pass.
        if (specialItemType != string.Empty)
        {
            Slot.OnSlotStateChangeTo += slotChange;
            // Applies the current disable state once, so the button is correct without waiting for
            // a slot state event.
            Run.Coroutine(slotChangeCoroutine());
        }
    }

    IEnumerator slotChangeCoroutine()
    {
        GameObject go = Common.SafeFind("SlotsBaseGame");
        BaseGame game = Common.SafeComponent(
            go,
            typeof(BaseGame)) as BaseGame;

        // DisableBitMask is read only after BaseGameInitialized; the SlotState argument passed
        // next is not used by slotChange, which depends only on the mask.
        yield return new WaitUntil(() => game.BaseGameInitialized);
        slotChange(SlotState.ready);
        yield return null;
    }

    // disable buttons when they are in slots 
    void slotChange(SlotState state, bool freeSpinning = false)
    {
        GameObject go = Common.SafeFind("SlotsBaseGame");
        
        BaseGame game = Common.SafeComponent(
            go,
            typeof(BaseGame)) as BaseGame;
        
        switch (specialItemType)
        {
            case "buy_button":
                // A nonzero AND means the flag is set. For example, a mask holding both BUY_BUTTON
                // and PROFILE_BUTTON disables both kinds of item.
                if ((game.DisableBitMask & BaseGame.DISABLED_OBJECTS.BUY_BUTTON) != 0)
                {
                    disableSprite();
                }
                else
                {
                    enableSprite();
                }
                break;
            case "profile_button":
                if ((game.DisableBitMask & BaseGame.DISABLED_OBJECTS.PROFILE_BUTTON) != 0)
                {
                    disableSprite();
                }
                else
                {
                    enableSprite();
                }
                break;
        }
    }

    // disable buttons when they are in slots 
    void disableSprite()
    {
        // An object without a Button is left untouched, both here and in enableSprite.
        if (gameObject.HasButton())
        {
            gameObject.GetComponent<Button>().interactable = false;
        }
    }

    // enable sprites after going into lobby
    void enableSprite()
    {
        if (gameObject.HasButton())
        {
            gameObject.GetComponent<Button>().interactable = true;
        }
    }

    void OnDestroy()
    {
        // Start subscribes only once, so the handler stays through a disable and goes with the item.
        Slot.OnSlotStateChangeTo -= slotChange;
    }

    public void ShowInvite() 
    {
        BottomNavigator.Instance.GoToHearts();
    }

    public void CompleteProfile() 
    {
        NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO);
        BottomNavigator.Instance.GoToLobby(false);
    }

    public void AcceptTwoHourBonus() 
    {
        BottomNavigator.Instance.GoToBonus();
    }

    public void LoadProfile() 
    {
        if(ApplicationManager.Instance.User.isBasicUser())
        {
            NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_SHOW_BASIC_PROFILE);
        }
        else
        {
            NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_SHOW_FULL_PROFILE);
        }
    }

    public static void GotoLobbyStatic()
    {
        // A value of -1 returns Unity to the platform's default frame rate.
        Application.targetFrameRate = -1;

        // The room is left only when the player is outside the lobby; ShowLoader and EnterLobby
        // run in either case.
        if (ApplicationManager.Instance.CurrentRoom != Machines.Lobby)
            ApplicationManager.Instance.API.LEAVEROOM();
        SessionInitializer.Instance.ShowLoader();
        
        ApplicationManager.Instance.EnterLobby();
    }

    public void GotoLobby()
    {
        GotoLobbyStatic();
    }

    public void GotoLobby(string section)
    {
        Application.targetFrameRate = -1;

        GotoLobbyStatic();
    }

    public void GotoLobbySection(string section)
    {
        // Running on DialogManager keeps the coroutine going even if this object is disabled or
        // destroyed while it waits.
        DialogManager.Instance.StartCoroutine(_GoToLobby(section));
    }

    private IEnumerator _GoToLobby(string section)
    {
        // Waits two dialog animation lengths; for example, 0.3 s gives 0.6 s.
        yield return new WaitForSeconds(DialogManager.Instance.DialogAnimationLength*2);
        if (ApplicationManager.Instance.CurrentRoom != Machines.Lobby)
        {
            GotoLobbyStatic();
            // Coming from a room, the tab switch waits until LOBBY_POPULATED fires. If the player
            // is already in the lobby, both steps are skipped.
            yield return new SubscribeAsync(Constants.EVENT_TYPE.LOBBY_POPULATED).Fire();
        }
        
        // "hearts" and "social" both open hearts; unknown sections match no case and do nothing.
        if (section != string.Empty)
        {
            switch(section)
            {
                case "bonus":
                    BottomNavigator.Instance.GoToBonus();
                    break;
                case "hearts":
                case "social":
                    BottomNavigator.Instance.GoToHearts();
                    break;
                case "quests":
                    BottomNavigator.Instance.GoToQuests();
                    break;
            }
        }

        yield return null;
    }

    public void ShowShop()
    {
		DialogData.DIALOG dt = DialogData.DIALOG.BUY_PAGE;
		DialogData d = DialogManager.Instance.GetDialogData(dt);
		
        // The dialog opens only when its data exists and IsImplemented is true; otherwise only a
        // warning is logged. The help and settings methods below follow the same pattern.
        if (d != null && d.IsImplemented)
        {
			DialogManager.Instance.Show(DialogData.DIALOG.BUY_PAGE);
            return;
        }
        
		Logger.Warn("Invalid Dialog or dialog not implemented");
    }

    public void ToggleMute() 
    {
        AudioManager.Instance.ToggleMusic();
        trackAudioMute();
    }

    void trackAudioMute()
    {
        if (tracksAudioMute)
        {
            // Runs after ToggleMusic in ToggleMute, so the colour shows the new state.
            if (AudioManager.Instance.isMusicMuted)
            {
                gameObject.GetComponent<Image>().color = Constants.hexToColor("808080");
            }
            else
            {
                gameObject.GetComponent<Image>().color = Constants.hexToColor("FFFFFF");
            }
        }
    }
    
    public void ShowTournamentHelp() 
    {
		DialogData.DIALOG dt = DialogData.DIALOG.TOURNAMENT_HELP;
		DialogData d = DialogManager.Instance.GetDialogData(dt);
		
        if (d != null && d.IsImplemented)
        {
            DialogManager.Instance.Show(dt);
            return;
        }
        
		Logger.Warn("Invalid Dialog or dialog not implemented");
    }

    public void ShowHeartHelp() 
    {
        DialogData.DIALOG dt = DialogData.DIALOG.HEART_HELP;
        DialogData d = DialogManager.Instance.GetDialogData(dt);
    
        if (d != null && d.IsImplemented)
        {
            DialogManager.Instance.Show(dt);
            return;
        }
        
        Logger.Warn("Invalid Dialog or dialog not implemented");
    }

	public void ShowSettings()
	{
		DialogData.DIALOG dt = DialogData.DIALOG.SETTINGS;
		DialogData d = DialogManager.Instance.GetDialogData(dt);
		
		if (d != null && d.IsImplemented)
		{
			DialogManager.Instance.Show(dt);
            return;
		}
		
		Logger.Warn("Invalid Dialog or dialog not implemented");
	}
	
	/// <summary>
	/// dialogsource becomes the tracking label. The room label is "lobby" in the lobby; elsewhere
	/// it is the room's ToString.
	/// </summary>
	public void BuyProduct(string dialogsource = "buy_page_dialog")
    {		
		Logger.Log("Buying " + productID);
		string room = "";
		if (room == "")
		{
			if (ApplicationManager.Instance.CurrentRoom == Machines.Lobby)
			{
				room = "lobby";
			}
			else
			{
				room = ApplicationManager.Instance.CurrentRoom.ToString();
			}			
		}
		
        ApplicationManager.Instance.API.TRACKEVENT
		(
			"events",
			dialogsource,
			room,
			"",
			"buy_dialog", 
			"",
			"dialog_click",
			productID
		);
        // The click is tracked before the purchase request is made.
        ApplicationManager.Instance.IAP.BuyProductID(productID);
    }
	
    public void ShowNotifications()
    {
        NavigationManager.Instance.ChangeStep(NavigationManager.NAV_STEPS.STEP_SHOW_NOTIFICATIONS);
    }

	public void VisitURLNative(string URL)
	{
		// Hands the URL to the operating system, unlike VisitURLInApp, which opens it in
		// InAppBrowser.
		Application.OpenURL(URL);
	}

	public void VisitURLInApp(string url)
	{
		InAppBrowser.OpenURL(url);
	}

    
}
