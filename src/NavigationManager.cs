/*
 * Drives a step-based navigation overlay. Start fills a map from each NAV_STEPS value to a NavStep
 * handler. ChangeStep and Show set CurrentStep, hide every step GameObject, run that handler's
 * Setup, then activate the matching GameObject from NavStepGameObjects. UI actions go through
 * DoMainAction and its siblings to whichever handler is current. beginMigrate sends a migration
 * request, then chains event-queue callbacks (session init, profile read, upload URL, field
 * update) that end in a profile push and an optional photo upload. The remaining coroutines hide
 * the overlay, download a lobby item's images and game, and remove loaders once the next scene
 * loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NavigationManager : Singleton<NavigationManager>
{
  /// <summary>
  /// Used only by name: Show(Dictionary) looks for a key equal to HIDE_DEFAULT_BG.ToString(), that
  /// is "HIDE_DEFAULT_BG", and never reads the value stored under it.
  /// </summary>
  public enum NAV_OPTIONS { HIDE_DEFAULT_BG = 0 };

  /// <summary>
  /// State shared across steps and read here: MigrationPending and FBFirstName feed doRestInit, and
  /// ViewProfileUserIdStack is the profile history that ShowProfile peeks or pops and
  /// TransitionToLobby clears.
  /// </summary>
  public NavUserData UserData = new NavUserData();
  public GameObject DefaultBG;
  /// <summary>
  /// Sized by STEP_INVALID (25), one slot per real step, but entries are matched by their Step
  /// field, not their index. HideAllSteps dereferences every element's GO, so no element may be
  /// null.
  /// </summary>
  public NavStepGameObject[] NavStepGameObjects = new NavStepGameObject[(int)NAV_STEPS.STEP_INVALID];

  /// <summary>
  /// Selects the handler for Show and the Do*Action methods; the C# default is STEP_START (0)
  /// unless SetAgeGateDefaultStep or ChangeStep sets another value.
  /// </summary>
  public NAV_STEPS CurrentStep;
  public bool IsNavVisible;

  /// <summary>
  /// Filled only in Start and emptied in OnDisable and OnDestroy; while empty, Show logs and
  /// returns, and indexer lookups throw KeyNotFoundException.
  /// </summary>
  private Dictionary<NAV_STEPS, NavStep> NavStepMap = new Dictionary<NAV_STEPS, NavStep>();

  /// <summary>
  /// STEP_INVALID also serves as the step count that sizes NavStepGameObjects, so new steps belong
  /// before it.
  /// </summary>
  public enum NAV_STEPS
  {
    STEP_START = 0,
    STEP_EMAIL_SEARCH = 1,
    STEP_EMAIL_VERIFY = 2,
    STEP_FINAL = 3,
    STEP_PLEASE_WAIT = 4,
    STEP_SHOW_BASIC_PROFILE = 5,
    STEP_SHOW_FULL_PROFILE = 6,
    STEP_EDIT_FULL_PROFILE = 7,
    STEP_SHOW_ALL_FRIENDS = 8,
    STEP_SHOW_FRIEND_PROFILE = 9,
    STEP_SHOW_HEART_FRIENDS = 10,
    STEP_SHOW_FRIEND_REQUESTS = 11,
    STEP_SHOW_NOTIFICATIONS = 12,
    STEP_FTUE_EXPANDING_REELS = 13,
    STEP_FTUE_LEVEL_UP = 14,
    STEP_FTUE_DAILY_COMP = 15,
    STEP_FTUE_COLLECT_COMP = 16,
    STEP_FTUE_SAVE_ACCOUNT = 17,
    STEP_FTUE_INVITE_FRIENDS = 18,
    STEP_ACCT_CREATE_FULL_INFO = 19,
    STEP_FTUE_BONUS_LOBBY = 20,
    STEP_START_AGE_GATE = 21,
    STEP_ACCT_CREATE_CHOICE = 22,
    STEP_FTUE_LOBBY_EXPLAIN = 23,
    STEP_EMAIL_REENTER = 24,
    STEP_INVALID = 25}
;

  
  /// <summary>
  /// Only a present (non-null) "age_gate" client var changes anything; otherwise CurrentStep keeps
  /// its value. It must run before the first Show for the age gate to be the first screen.
  /// </summary>
  public void SetAgeGateDefaultStep()
  {
    if (Constants.ClientVars["age_gate"] != null)
    {
      Logger.Warn("AGE GATE ENABLED");
      CurrentStep = NAV_STEPS.STEP_START_AGE_GATE;
    }
  }
  
  public void Start()
  {
    // All 25 real steps get a handler and STEP_INVALID gets none, so Show rejects STEP_INVALID at
    // its ContainsKey check. Dictionary.Add throws on a duplicate key, so each step may be added
    // only once.
    NavStepMap.Add(NAV_STEPS.STEP_START, new NavStepStart());
    NavStepMap.Add(NAV_STEPS.STEP_START_AGE_GATE, new NavStepStartAgeGate());
    NavStepMap.Add(NAV_STEPS.STEP_EMAIL_SEARCH, new NavStepEmailSearch());
    NavStepMap.Add(NAV_STEPS.STEP_EMAIL_VERIFY, new NavStepEmailVerify());
    NavStepMap.Add(NAV_STEPS.STEP_FINAL, new NavStepFinal());
    NavStepMap.Add(NAV_STEPS.STEP_PLEASE_WAIT, new NavStepPleaseWait());
    NavStepMap.Add(NAV_STEPS.STEP_ACCT_CREATE_CHOICE, new NavStepAcctCreateChoice());
    NavStepMap.Add(NAV_STEPS.STEP_SHOW_FULL_PROFILE, new NavStepShowFullProfile());
    NavStepMap.Add(NAV_STEPS.STEP_SHOW_BASIC_PROFILE, new NavStepShowBasicProfile());
    NavStepMap.Add(NAV_STEPS.STEP_EDIT_FULL_PROFILE, new NavStepEditFullProfile());
    NavStepMap.Add(NAV_STEPS.STEP_SHOW_ALL_FRIENDS, new NavStepShowAllFriends());
    NavStepMap.Add(NAV_STEPS.STEP_SHOW_FRIEND_PROFILE, new NavStepShowFriendProfile());
    NavStepMap.Add(NAV_STEPS.STEP_SHOW_HEART_FRIENDS, new NavStepShowShowHeartFriends());
    NavStepMap.Add(NAV_STEPS.STEP_SHOW_FRIEND_REQUESTS, new NavStepShowFriendRequests());
    NavStepMap.Add(NAV_STEPS.STEP_SHOW_NOTIFICATIONS, new NavStepShowNotifications());

    NavStepMap.Add(NAV_STEPS.STEP_FTUE_EXPANDING_REELS, new NavStepFTUEExpandingReels());
    NavStepMap.Add(NAV_STEPS.STEP_FTUE_DAILY_COMP, new NavStepFTUEDailyComp());
    NavStepMap.Add(NAV_STEPS.STEP_FTUE_COLLECT_COMP, new NavStepFTUECollectComp());
    NavStepMap.Add(NAV_STEPS.STEP_FTUE_BONUS_LOBBY, new NavStepFTUEBonusLobby());
    NavStepMap.Add(NAV_STEPS.STEP_FTUE_LEVEL_UP, new NavStepFTUELevelUp());
    NavStepMap.Add(NAV_STEPS.STEP_FTUE_SAVE_ACCOUNT, new NavStepFTUESaveAccount());
    NavStepMap.Add(NAV_STEPS.STEP_FTUE_INVITE_FRIENDS, new NavStepFTUEInviteFriends());

    NavStepMap.Add(NAV_STEPS.STEP_ACCT_CREATE_FULL_INFO, new NavStepAcctCreateFullInfo());
    NavStepMap.Add(NAV_STEPS.STEP_FTUE_LOBBY_EXPLAIN, new NavStepFTUEExplainLobby());
    NavStepMap.Add(NAV_STEPS.STEP_EMAIL_REENTER, new NavStepEmailReenter());
    // Hiding at startup leaves the background and every step object inactive until ChangeStep or
    // Show runs.
    Hide();
  }

  /// <summary>
  /// Linear scan returning the first entry whose Step matches, or null when none does. Show checks
  /// for null, while GetCurrentStepGameObject dereferences the result directly.
  /// </summary>
  public NavStepGameObject GetNavigationGameObject(NAV_STEPS step)
  {
    foreach (var s in NavStepGameObjects)
    {
      if (s.Step == step)
      {
        return s;
      }
    }
		
    return null;
  }

  /// <summary>
  /// Plain indexer: throws KeyNotFoundException for STEP_INVALID or after the map has been cleared.
  /// </summary>
  public NavStep GetFTUEStep(NAV_STEPS step)
  {
    return NavStepMap[step];
  }

  /// <summary>
  /// Stopping coroutines here also ends any download chain started by StartMachine or
  /// StartGamePlayFTUE on this component.
  /// </summary>
  private void OnDestroy()
  {
    NavStepMap.Clear();
    base.OnDestroy();
    StopAllCoroutines();
  }

  /// <summary>
  /// With the map emptied, Show becomes a logged no-op and the action methods throw until handlers
  /// are registered again.
  /// </summary>
  private void OnDisable()
  {
    NavStepMap.Clear();
    StopAllCoroutines();
  }

  /// <summary>
  /// Show() always turns the background on; use the overload below to pass options and data to the
  /// step.
  /// </summary>
  public void ChangeStep(NAV_STEPS step)
  {
    CurrentStep = step;
    Show();
  }
  
  /// <summary>
  /// Goes through Show(Dictionary), which, unlike Show(), leaves IsNavVisible unchanged.
  /// </summary>
  public void ChangeStep(NAV_STEPS step, Dictionary<string, string> d) 
  {
    CurrentStep = step;
    Show(d);
  }

  /// <summary>
  /// Cleanup is not called on the current handler here; only TransitionToLobby does that before
  /// hiding.
  /// </summary>
  public void Hide()
  {
    DefaultBG.SetActive(false);
    HideAllSteps();
    IsNavVisible = false;
  }

  public void Show()
  {
    // Unregistered steps, including STEP_INVALID, log a warning and leave the screen as it was,
    // with nothing hidden or shown.
    if (!NavStepMap.ContainsKey(CurrentStep))
    {
      Logger.Warn(CurrentStep+" not added to step map, not showing");
      return;
    }

    DefaultBG.SetActive(true);
    // Everything is hidden first so that only the current step's object is active afterward.
    HideAllSteps();

    // Setup runs before the step GameObject is activated, so the handler fills in content while
    // the object is still inactive.
    if (CurrentStep != NAV_STEPS.STEP_INVALID)
    {
      NavStepMap[CurrentStep].Setup();
    }

    // A step that is in the map but has no NavStepGameObjects entry still runs Setup, yet only the
    // background shows.
    if (GetNavigationGameObject(CurrentStep) != null)
    {
      GetNavigationGameObject(CurrentStep).GO.SetActive(true);
    }

    IsNavVisible = true;
  }

  /// <summary>
  /// A call with no arguments binds to Show() above, so this overload runs only when a dictionary,
  /// or an explicit null, is passed. Example: {"HIDE_DEFAULT_BG": ""} hides the background; null or
  /// a dictionary without that key shows it.
  /// </summary>
  public void Show(Dictionary<string, string> navData = null)
  {
    if (!NavStepMap.ContainsKey(CurrentStep))
    {
      Logger.Warn(CurrentStep+" not added to step map, not showing");
      return;
    }

    if (navData != null)
    {
      if (navData.ContainsKey(NAV_OPTIONS.HIDE_DEFAULT_BG.ToString()))
      {
        DefaultBG.SetActive(false);
      }
      else
      {
        DefaultBG.SetActive(true);
      }
    }
    else
    {
      DefaultBG.SetActive(true);
    }

    HideAllSteps();

    if (CurrentStep != NAV_STEPS.STEP_INVALID)
    {
      // The same dictionary goes to Setup, so step keys such as "user_id" and "skip_self" from
      // ShowProfile travel with the background option.
      NavStepMap[CurrentStep].Setup(navData);
    }

    if (GetNavigationGameObject(CurrentStep) != null)
    {
      GetNavigationGameObject(CurrentStep).GO.SetActive(true);
    }
  }

  /// <summary>
  /// Throws NullReferenceException if any element or its GO is null.
  /// </summary>
  private void HideAllSteps()
  {
    foreach (var s in NavStepGameObjects)
    {
      s.GO.SetActive(false);
    }
  }

  /// <summary>
  /// Throws if the current step has no entry in NavStepGameObjects.
  /// </summary>
  public GameObject GetCurrentStepGameObject()
  {
    return GetNavigationGameObject(CurrentStep).GO;
  }


  public void DoMainAction()
  {
    // Each action is forwarded to the handler that CurrentStep names; the lookup throws if that
    // step is not in the map.
    NavStep n = NavStepMap[CurrentStep];
    Logger.Info("Invoking NavMan Main Action for "+n.STEP_ID);
    n.MainAction();
  }
  
  public void DoMainAction(string data) 
  {
    NavStep n = NavStepMap[CurrentStep];
    Logger.Info("Invoking NavMan Main Action for "+n.STEP_ID);
    n.MainAction(data);
  }

  public void DoSecondaryAction()
  {
    NavStep n = NavStepMap[CurrentStep];
    Logger.Info("Invoking NavMan Secondary Action for " + n.STEP_ID);
    n.SecondaryAction();
  }

  public void DoTertiaryAction()
  {
    NavStep n = NavStepMap[CurrentStep];
    Logger.Info("Invoking NavMan Tertiary Action for " + n.STEP_ID);
    n.TertiaryAction();
  }

  public void TransitionToLobby()
  {
    // Cleanup runs on the current handler, and clearing the profile history makes the next
    // ShowProfile start from the player's own profile.
    NavStep n = NavStepMap[CurrentStep];
    n.Cleanup();
    Logger.Info("Cleaning up " + n.STEP_ID);
    Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Clear();
    Hide();
  }

  public void TransitionToGame()
  {
    // Unlike TransitionToLobby, this skips Cleanup and keeps the profile history.
    Hide();
  }

  /// <summary>
  /// Coroutine, so it must be started with StartCoroutine. Outside the lobby no request is sent:
  /// the game is reloaded and the coroutine ends.
  /// </summary>
  public IEnumerator beginMigrate(string fullToken)
  {
    if (Singleton<ApplicationManager>.Instance.CurrentRoom != Machines.Lobby)
    {
      Dictionary<string, string> data = new Dictionary<string, string>();
      data["source"] = "migrate_from_non_lobby";;
      data["s_d_stack_trace"] = Logger.GenerateDiagonosticsStacktrace();
      data["build"] = Constants.RELEASE_VERSION.ToString();
      Logger.ReloadGame("migrate_from_non_lobby");
      yield break;
    }
    
    // MIGRATE_PATH is a format string: {0} receives the current user token and {1} the full token.
    string url = String.Format(
      Constants.MIGRATE_PATH,
      Singleton<ApplicationManager>.Instance.User.Token,
      fullToken);
    Logger.Info("Running Migration");
    // Yielding the request returned by Send suspends the coroutine until BestHTTP finishes it.
    var request = new HTTPRequest(new Uri(url)).Send();
    yield return request;
          
    // A null Response or a non-200 status leaves all state unchanged; non-200 also logs the status
    // and body.
    if (request.Response != null)
    {
      if (request.Response.StatusCode == 200)
      {
        //Save out the full token
        PersistentDataManager.SetString(Constants.PPREF.FULL_TOKEN, fullToken);
        // The full token is persisted only after a 200, and before the session restarts below.
        PersistentDataManager.Save();

        //Resetting adcolony data
        Singleton<AdColonyConfig>.Instance.Configured = false;

        // Resets the FTUE flags so re-init sets them again; _startDownload() waits on
        // ftueImageDownloaded becoming true.
        Singleton<LobbyCreator>.Instance.ftueMachineFound = false;
        Singleton<LobbyCreator>.Instance.ftueImageDownloaded = false;
        Singleton<ApplicationManager>.Instance.ConnManComponent.StartInitSequence();
        // sessionInit removes this subscription itself, so it handles one SESSION_INITIALIZED per
        // migration.
        Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SESSION_INITIALIZED, sessionInit);
      }
      else
      {
        Logger.Warn("Status Code: " + request.Response.StatusCode);
        Logger.Warn(request.Response.DataAsText);
      }
    }

    yield return null;
  }

  /// <summary>
  /// Both branches request the profile. With a picture change pending, UpdateProfile uses the
  /// server's reply to decide whether to upload; otherwise doRestInit runs immediately with no
  /// photo data.
  /// </summary>
  private void sessionInit(object sender, EventArgs i)
  {
    Logger.Info("Transitioning back to game");
    Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(
      Constants.EVENT_TYPE.SESSION_INITIALIZED, sessionInit
    );

    // STEP_FINAL is shown before the profile calls below have completed.
    ChangeStep(NAV_STEPS.STEP_FINAL);


    if (Singleton<ApplicationManager>.Instance.User.PicUpdatedByFB ||
        Singleton<ApplicationManager>.Instance.User.PicUpdatedLocally
    )
    {
      Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.INIT_SESSION);
      Singleton<ApplicationManager>.Instance.EvtQueue
        .SubscribeAndForget(Constants.EVENT_TYPE.USER_PROFILE, UpdateProfile);
    }
    else
    {
      Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.INIT_SESSION);
      doRestInit();
    }
  }

  /// <summary>
  /// Callback for READ response thats going to reconcile race conditions
  /// before updating the profile
  /// </summary>
  /// <param name="o"></param>
  /// <param name="ea"></param>
  private void UpdateProfile(object o, EventArgs ea)
  {
    // A non-empty data["user_profile"]["photo"] means the server already has a photo, so nothing
    // is uploaded and doRestInit runs with no URL or key.
    if (!String.IsNullOrEmpty(((EventQueueArgs)ea).Item.data["user_profile"]["photo"].sanitizeJSON()))
    {
      Logger.Warn("User has image already, not updating");
      doRestInit();
      return;
    }

    Logger.Warn("User has no image set, uploading");
    // The reply carries "url" and "photo_key", which are logged and passed to doRestInit so that
    // the photo is uploaded after the field update.
    Singleton<ApplicationManager>.Instance.API.GETPROFILEPHOTOURL("jpg");
    Singleton<ApplicationManager>.Instance.EvtQueue.SubscribeAndForget(
      Constants.EVENT_TYPE.USER_PROFILE_PHOTO_UPLOAD_URL,
      (s, o1) =>
      {
        var d = ((EventQueueArgs) o1).Item.data;
        JSONNode url = d["url"];
        JSONNode imageKey = d["photo_key"];

        Logger.Warn("FBPicUpdate UploadURL: " + (string)url);
        Logger.Warn("FBPicUpdate Photo Key: " + (string)imageKey);

        doRestInit((string) url, (string) imageKey);
      }
    );
  }

  /// <summary>
  /// Section of code making the last series of REST calls to make sure
  /// that the data from FB is properly loaded into the backend after the migration
  /// </summary>
  /// <param name="uploadURL"></param>
  /// <param name="imageKey"></param>
  private void doRestInit(string uploadURL = "", string imageKey = "")
  {
    // Only full users get a profile push; other users go straight to the subscription below.
    if (Singleton<ApplicationManager>.Instance.User.isFullUser())
    {
      Dictionary<string, string> fields = new Dictionary<string, string>();
      // First-name precedence: during a pending migration the stored FB first name wins, then
      // FirstName; otherwise FirstName alone. Example: FBFirstName "" and FirstName "X" sends
      // first_name "X"; if both are empty, no first_name key is sent.
      if (Singleton<NavigationManager>.Instance.UserData.MigrationPending)
      {
        if (!String.IsNullOrEmpty(Singleton<NavigationManager>.Instance.UserData.FBFirstName))
        {
          fields["first_name"] =
            Singleton<NavigationManager>.Instance.UserData.FBFirstName;
        }
        else if (!String.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FirstName))
        {
          fields["first_name"] = Singleton<ApplicationManager>.Instance.User.FirstName;
        }
      }
      else
      {
        if (!String.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.FirstName))
        {
          fields["first_name"] = Singleton<ApplicationManager>.Instance.User.FirstName;
        }
      }
      //If migration pending, just use the first name we stored from FB

      if (!String.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.LastName))
      {
        // Each field is added only when non-empty, so empty values are left out of the request
        // rather than sent as blank strings.
        fields["last_name"] = Singleton<ApplicationManager>.Instance.User.LastName;
      }

      if (!String.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.Gender))
      {
        fields["gender"] = Singleton<ApplicationManager>.Instance.User.Gender;
      }
      
      if (!String.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.CountryCode))
      {
        fields["country"] = Singleton<ApplicationManager>.Instance.User.CountryCode;
      }

      if (!String.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.Birthday))
      {
        fields["birth_day"] = Singleton<ApplicationManager>.Instance.User.Birthday;
      }

      if (!String.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.BirthMonth))
      {
        fields["birth_month"] = Singleton<ApplicationManager>.Instance.User.BirthMonth;
      }

      if (!String.IsNullOrEmpty(Singleton<ApplicationManager>.Instance.User.BirthYear))
      {
        fields["birth_year"] = Singleton<ApplicationManager>.Instance.User.BirthYear;
      }

      if (!String.IsNullOrEmpty(imageKey))
      {
        // image_uploaded is set only on the path that went through UpdateProfile's upload-URL
        // reply.
        fields["image_uploaded"] = imageKey;
      }
    
      // Sends only the collected keys; a full user with every field empty sends an empty
      // dictionary.
      Singleton<ApplicationManager>.Instance.API.SETUSERPROFILE(fields);
    }

    //Subscribe to either finish transition or upload the FB pic before that
    Singleton<ApplicationManager>.Instance.EvtQueue.SubscribeAndForget(
      Constants.EVENT_TYPE.USER_PROFILE_FIELD_UPDATE,
      (o, i) =>
      {
        //User has a FB Photo
        if (!String.IsNullOrEmpty(uploadURL) && !String.IsNullOrEmpty(imageKey))
        {
          // Uploads only when both URL and key arrived. In that case the profile refresh happens
          // in UploadFBPic's success callback instead of here.
          UploadFBPic(uploadURL);
        }
        else
        {
          // Without photo data, the profile is refreshed right away with source SET_PROFILE.
          Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.SET_PROFILE);
        }
      }
    );
  }

  private void UploadFBPic(string URL)
  {
    Logger.Warn("Upload FB Pic after migration");
    // PUT to the upload URL. On success the profile is refreshed with source SET_PROFILE; on
    // failure the status and body are logged and no refresh follows.
    HTTPRequest r = new HTTPRequest(new System.Uri(URL), HTTPMethods.Put, (req, resp) =>
    {
      if (resp.IsSuccess)
      {
        Logger.Warn("Succesfully uploaded");
        Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.SET_PROFILE);
      }
      else
      {
        Logger.Warn("Failed Uploading");
        Logger.Warn(resp.StatusCode.ToString());
        Logger.Warn(resp.DataAsText);
      }
    });
    
    // An FB-set picture takes precedence over a local one. The flag used is cleared even when
    // ProfilePic is null and RawData stays unset.
    if (Singleton<ApplicationManager>.Instance.User.PicUpdatedByFB)
    {
      if (Singleton<ApplicationManager>.Instance.User.ProfilePic != null)
      {
        r.RawData = Singleton<ApplicationManager>.Instance.User.ProfilePic.EncodeToJPG();
      }
      
      Singleton<ApplicationManager>.Instance.User.PicUpdatedByFB = false;
    }
    else if (Singleton<ApplicationManager>.Instance.User.PicUpdatedLocally)
    {
      if (Singleton<ApplicationManager>.Instance.User.ProfilePic != null)
      {
        r.RawData = Singleton<ApplicationManager>.Instance.User.ProfilePic.EncodeToJPG();
      }
      
      Singleton<ApplicationManager>.Instance.User.PicUpdatedLocally = false;
    }

    // Sent only after RawData is set; the callback above runs when BestHTTP completes the request.
    r.Send();
  }

  /// <summary>
  /// Moves through the profile history. An empty stack shows the player's own full profile. dontPop
  /// peeks and leaves the id for the next call; otherwise the id is popped. Example: top id 42, not
  /// the player's, skipSelf false gives STEP_SHOW_FRIEND_PROFILE with user_id "42" and skip_self
  /// "False".
  /// </summary>
  public void ShowProfile(bool dontPop = false, bool skipSelf = false)
  {
    if (Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Count == 0)
    {
      Logger.Info("Empty stack, show self profile");
      Singleton<NavigationManager>.Instance.ChangeStep(
        NavigationManager.NAV_STEPS.STEP_SHOW_FULL_PROFILE);
      return;
    }

    long uid = -1;
    if (dontPop)
    {
      uid = Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Peek();
    }
    else
    {
      uid = Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Pop();
    }

    // An id equal to the player's own UserId opens the own full-profile step instead of the friend
    // view.
    if (uid == Singleton<ApplicationManager>.Instance.User.UserId)
    {
      Logger.Info("Transitioning to self profile");
      Singleton<NavigationManager>.Instance.ChangeStep(
        NavigationManager.NAV_STEPS.STEP_SHOW_FULL_PROFILE);
      return;
    }

    Dictionary<string, string> data = new Dictionary<string, string>();
    data["user_id"] = uid.ToString();
    data["skip_self"] = skipSelf.ToString();
    Singleton<NavigationManager>.Instance.ChangeStep(
      NavigationManager.NAV_STEPS.STEP_SHOW_FRIEND_PROFILE, data);
  }

  public void StartGamePlayFTUE()
  {
    Hide();
    Singleton<SessionInitializer>.Instance.Loader.SetActive(true);
    StartCoroutine(_startDownload());
  }

  private IEnumerator _startDownload()
  {
    // Polls every frame until LobbyCreator reports the FTUE image downloaded. beginMigrate resets
    // this flag, so after a migration the wait lasts until it is set again.
    yield return new WaitUntil(()=>
    {
      return Singleton<LobbyCreator>.Instance.ftueImageDownloaded;
    });

    LobbyItem lbItem = Singleton<ApplicationManager>.Instance.User.FTUEUserData.FTUELobbyItem;

    // Unity's bool conversion of a Component is false for a null or destroyed object.
    if (lbItem)
    {
      StartCoroutine(lbItem.Model.downloadImages(
        (done, cached) =>
        {
          Singleton<SessionInitializer>.Instance.ShowDownloader();
          // The texture goes to the first RawImage among the item's children, whereas the
          // custom-model path uses a RawImage on the item itself.
          lbItem.GetComponentInChildren<RawImage>().texture = lbItem.Model.Texture;
          lbItem.downloadGame(() =>
          {
            lbItem.DownloadOrPlay();
            // The delegate is declared, then reassigned, so that the lambda can refer to itself
            // and unsubscribe on the first sceneLoaded; the loader cleanup therefore runs only
            // once.
            UnityAction<Scene, LoadSceneMode> loadSceneDelegate = (s, m) => { };
            loadSceneDelegate = (s, m) =>
            {
              SceneManager.sceneLoaded -= loadSceneDelegate;
              Singleton<SessionInitializer>.Instance.HideDownloader();
              Singleton<SessionInitializer>.Instance.Loader.SetActive(false);
            };
            SceneManager.sceneLoaded += loadSceneDelegate;
          }, false);
        },
        machine: lbItem.Model.Machine
      ));
    }
    else
    {
      Logger.Warn("Countdown lobby item not found");
    }

    yield return null;
  }

  public void StartMachine(Machine m)
  {
    Hide();
    // Uses the item that LobbyCreator already holds for the machine, looked up by
    // _startDownload(Machine).
    StartCoroutine(_startDownload(m));
  }

  public void StartMachineFromAnotherMachine(Machine m, bool waitForDialogClose = true)
  {
    StartCoroutine(_startMachineFromAnotherMachine(m, waitForDialogClose));
  }

  /// <summary>
  /// DisableHideLoader stays true for the whole switch. The optional wait is twice the dialog
  /// animation length. The LOBBY_POPULATED wait puts the lobby back before the machine starts, and
  /// the ROOM_CHANGED wait delays re-enabling and hiding the loader until the room has switched.
  /// </summary>
  private IEnumerator _startMachineFromAnotherMachine(Machine m, bool waitForDialogClose = true)
  {
    Singleton<ApplicationManager>.Instance.Globals.DisableHideLoader = true;
    if (waitForDialogClose)
    {
      yield return new WaitForSeconds(Singleton<DialogManager>.Instance.DialogAnimationLength * 2);  
    }
    Singleton<SessionInitializer>.Instance.ShowLoader();
    LobbySpecialItem.GotoLobbyStatic();
    yield return new SubscribeAsync(Constants.EVENT_TYPE.LOBBY_POPULATED).Fire(false);
    StartMachineWithNavModel(m);
    yield return new SubscribeAsync(Constants.EVENT_TYPE.ROOM_CHANGED).Fire(false);
    Singleton<ApplicationManager>.Instance.Globals.DisableHideLoader = false;
    StartCoroutine(Singleton<SessionInitializer>.Instance.HideLoader());
  }

  /// <summary>
  /// Uses the LobbyItem on this same GameObject as a hidden carrier: its RawImage and the component
  /// are disabled, and its Model comes from LobbyData for the machine. This GameObject must have
  /// both LobbyItem and RawImage, or these lines throw.
  /// </summary>
  public void StartMachineWithNavModel(Machine m)
  {
    LobbyItem item = gameObject.GetComponent<LobbyItem>();
    gameObject.gameObject.GetComponent<RawImage>().enabled = false;
    item.enabled = false;
    item.Model = Singleton<LobbyData>.Instance.GetLobbyItem(m, LobbyLayoutItem.ITEM_TYPE.MACHINE_ITEM);
        
    if (item.Model != null)
    {
      // Chained assignment sets m on both the model and the item before Init and MachineInit run.
      item.Machine = item.Model.Machine = m;
      item.Init();
      item.MachineInit();
      Singleton<NavigationManager>.Instance.StartMachineWithCustomModel(m, item);
    }
    else
    {
      Logger.Warn("No lobby item found for machine "+m);
    }
  }

  public void StartMachineWithCustomModel(Machine m, LobbyItem model)
  {
    Hide();
    StartCoroutine(_startDownloadWithCustomModel(m, model));
  }

  /// <summary>
  /// Same flow as _startDownload(Machine) but with a caller-supplied item; the RawImage is read
  /// from the item itself, so it must exist there.
  /// </summary>
  private IEnumerator _startDownloadWithCustomModel(Machine machine, LobbyItem lbItem)
  {
    Singleton<SessionInitializer>.Instance.ShowLoader();

    StartCoroutine(lbItem.Model.downloadImages(
      (done, cached) =>
      {
        Singleton<SessionInitializer>.Instance.ShowDownloader();
        lbItem.GetComponent<RawImage>().texture = lbItem.Model.Texture;
        lbItem.downloadGame(() =>
        {
          lbItem.DownloadOrPlay();
               UnityAction<Scene, LoadSceneMode> loadSceneDelegate = (s, m) => { };
              loadSceneDelegate = (s, m) =>
              {
                SceneManager.sceneLoaded -= loadSceneDelegate;
                Singleton<SessionInitializer>.Instance.HideDownloader();
                // AboutToDownloadAndPlay is cleared and the loader hidden only once the game scene
                // has loaded.
                Singleton<ApplicationManager>.Instance.Globals.AboutToDownloadAndPlay = false;
                StartCoroutine(Singleton<SessionInitializer>.Instance.HideLoader());
                };

              SceneManager.sceneLoaded += loadSceneDelegate;
        }, true);
      },
      machine
    ));
    // Ends right after starting the inner coroutine and does not wait for the download.
    yield return null;
  }

  private IEnumerator _startDownload(Machine machine)
  {
    // Takes the item from LobbyCreator, unlike StartMachineWithNavModel, which builds one from
    // LobbyData.
    LobbyItem lbItem = Singleton<LobbyCreator>.Instance.GetLobbyItem(machine);
    Singleton<SessionInitializer>.Instance.ShowLoader();

    // A missing item or model only logs a warning and starts no download.
    if (lbItem && lbItem.Model != null)
    {
      StartCoroutine(lbItem.Model.downloadImages(
        (done, cached) =>
        {
          Singleton<SessionInitializer>.Instance.ShowDownloader();
          lbItem.downloadGame(() =>
          {
            lbItem.DownloadOrPlay();

            UnityAction<Scene, LoadSceneMode> loadSceneDelegate = (s, m) => { };
            loadSceneDelegate = (s, m) =>
            {
              SceneManager.sceneLoaded -= loadSceneDelegate;
              Singleton<SessionInitializer>.Instance.HideDownloader();
              Singleton<ApplicationManager>.Instance.Globals.AboutToDownloadAndPlay = false;
              StartCoroutine(Singleton<SessionInitializer>.Instance.HideLoader());
            };

            SceneManager.sceneLoaded += loadSceneDelegate;
          }, true);
        },
        machine: machine
      ));
    }
    else
    {
      Logger.Warn(machine.Name + " lobby item not found");
    }

    yield return null;
  }
}
