/*
 * Wraps the Facebook Unity SDK: it initializes the SDK on Start, runs read or publish logins, and
 * turns each login result into a boolean status, events on the application event queue, and
 * optional success or fail callbacks. After a successful login it starts two coroutines that fetch
 * the profile picture and the profile fields, write them onto ApplicationManager's User, and each
 * enqueue their own event. A self-removing SESSION_INITIALIZED handler sends the current access
 * token to the app's API once the SDK is initialized and logged in and the user is a full user.
 * Login status is published through INotifyPropertyChanged so bound listeners see each change.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System;

using UnityEngine;
using Facebook.Unity;
using Pathfinding.Serialization.JsonFx;

public class FacebookManager : Singleton<FacebookManager>, INotifyPropertyChanged
{
    /// <summary>
    /// Holds a FacebookLoginCheckStatus value as an int; -1 is what it holds before any login
    /// result sets it.
    /// </summary>
    private int _facebookLoginStatus = -1;
    /// <summary>
    /// Invoked from AuthCallback after a successful login has set FacebookLoginStatus to true.
    /// </summary>
    public Action onLoginSuccess;
    public Action onLoginFail;

    #region INotifyPropertyChanged Declaration
    [HideInInspector]
    public event PropertyChangedEventHandler PropertyChanged;
    [HideInInspector]
    public bool FacebookLoginStatus
    {
        // Reads true only when the stored value equals Logged_In; any other stored value,
        // including the initial one, reads as false unless it happens to equal Logged_In.
        get { return _facebookLoginStatus == (int)FacebookLoginCheckStatus.Logged_In ? true : false; }
        // Raises PropertyChanged on every assignment, even when the value does not change.
        set { _facebookLoginStatus = value ? (int)FacebookLoginCheckStatus.Logged_In : (int)FacebookLoginCheckStatus.Logged_out; OnPropertyChanged("FacebookLoginStatus"); }
    }
    protected void OnPropertyChanged(string name)
    {
        // Copies the event to a local so a subscriber removed between the null check and the call
        // cannot cause a null invocation.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(name));
        }
    }
    #endregion

    private void Start()
    {
        if (!FB.IsInitialized)
        {
            // OnHideUnity is registered here, so the SDK can pause and resume the game through
            // Time.timeScale.
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            FB.ActivateApp();
        }

        // The variable is assigned before the real handler so that handler can capture _delegate
        // and unsubscribe itself.
        EventHandler _delegate = delegate (object o, EventArgs ea) { };
        _delegate = delegate (object o, EventArgs i)
        {
            // It unsubscribes only when all three checks pass; otherwise it stays subscribed and
            // tries again on the next SESSION_INITIALIZED event.
            if (FB.IsInitialized && FB.IsLoggedIn && ApplicationManager.Instance.User.isFullUser())
            {
                ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.SESSION_INITIALIZED, _delegate);
                AccessToken token = AccessToken.CurrentAccessToken;
                Logger.Info("Sync FB Token init_session");
                ApplicationManager.Instance.API.FACEBOOKCONNECTION(token.TokenString);
            }
            else
            {
                Logger.Info("Sync FB Failed init_session, Init:" + FB.IsInitialized + " Loggedin:" + FB.IsLoggedIn + " FullUser:" + ApplicationManager.Instance.User.isFullUser());
            }
        };
        ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.SESSION_INITIALIZED, _delegate);
    }

    private void InitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
            Logger.Info("Facebook SDK Initialized");
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    public void Logout()
    {
        FB.LogOut();
    }

    public void Login()
    {
        // WEB mode is set only for the login flow; AuthCallback switches it back to DEFAULT
        // whatever the outcome.
        FB.Mobile.ShareDialogMode = Facebook.Unity.ShareDialogMode.WEB;
        // Any existing session is logged out before the new permission request.
        FB.LogOut();
        //Login permissions
        FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends", "user_birthday", "user_location" }, AuthCallback);
        Logger.Info("Trying to login via FB");
    }
    /// <summary>
    /// Adds publish permissions
    /// </summary>
    public void PublishLogin()
    {
        FB.Mobile.ShareDialogMode = Facebook.Unity.ShareDialogMode.WEB;
        FB.LogOut();
        //Login permissions
        FB.LogInWithPublishPermissions(new List<string>() { "publish_actions" }, AuthCallback);
        Logger.Info("Trying to publishlogin via FB");
    }

    /// <summary>
    /// Branches are checked in order: null result, error text, cancelled, non-empty raw result
    /// (success), else empty response. Every failure branch sets the status to false, enqueues
    /// FACEBOOK_FLOW_CANCELLED_OR_ERROR and calls onLoginFail.
    /// </summary>
    private void AuthCallback(ILoginResult result)
    {
        FB.Mobile.ShareDialogMode = Facebook.Unity.ShareDialogMode.DEFAULT;
        if (result == null)
        {
            Logger.Warn("FB AuthCallback failed");
            FacebookLoginStatus = false;

            ApplicationManager.Instance.EvtQueue.Enqueue(new Event(this, Constants.EVENT_TYPE.FACEBOOK_FLOW_CANCELLED_OR_ERROR));
            if (onLoginFail != null)
                onLoginFail();

            return;
        }
        Logger.Info("AuthCallback received");
        if (!string.IsNullOrEmpty(result.Error))
        {
            Logger.Warn("FBAuthError: " + result.Error);

            // The server report carries the source tag, the SDK error text and the Graph API
            // version in use.
            var parameters = new Dictionary<string, string>();
            parameters["source"] = "FBAuth";
            parameters["error"] = result.Error;
            parameters["api_version"] = FB.GraphApiVersion;
            ApplicationManager.Instance.API.LOGTOSERVER(parameters);


            ApplicationManager.Instance.EvtQueue.Enqueue(new Event(this, Constants.EVENT_TYPE.FACEBOOK_FLOW_CANCELLED_OR_ERROR));
            FacebookLoginStatus = false;
            if (onLoginFail != null)
                onLoginFail();
        }
        else if (result.Cancelled)
        {
            Logger.Warn("FBAuthCancelled: " + result.RawResult);
            ApplicationManager.Instance.EvtQueue.Enqueue(new Event(this, Constants.EVENT_TYPE.FACEBOOK_FLOW_CANCELLED_OR_ERROR));
            FacebookLoginStatus = false;
            if (onLoginFail != null)
                onLoginFail();
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            //Success Login
            Logger.Info("FBAuth: Success");

            AccessToken newToken = AccessToken.CurrentAccessToken;
            // The token is sent to the app's API only for full users.
            if (ApplicationManager.Instance.User.isFullUser())
            {
                Logger.Info("Sync FB Token settings_connect");
                ApplicationManager.Instance.API.FACEBOOKCONNECTION(newToken.TokenString);
            }

            // Both coroutines run up to their first yield here, but their results arrive later
            // through FACEBOOK_PHOTO_RECEIVED and FACEBOOK_INFO_RECEIVED, after onLoginSuccess has
            // already run.
            StartCoroutine(downloadPhoto());
            StartCoroutine(getProfileDetails());
            FacebookLoginStatus = true;
            if (onLoginSuccess != null)
                onLoginSuccess();
        }
        else
        {
            Logger.Warn("FBAuth: Empty Response");
            FacebookLoginStatus = false;

            ApplicationManager.Instance.EvtQueue.Enqueue(new Event(this, Constants.EVENT_TYPE.FACEBOOK_FLOW_CANCELLED_OR_ERROR));
            if (onLoginFail != null)
                onLoginFail();
        }
    }
    void OnDisable()
    {
        // A pending downloadPhoto is abandoned here, so its photo event is never enqueued.
        StopAllCoroutines();
    }

    void OnDestroy()
    {
        base.OnDestroy();
        StopAllCoroutines();
    }

    /// <summary>
    /// The coroutine only issues the Graph request and yields one frame; the User is updated inside
    /// the callback whenever the response arrives.
    /// </summary>
    public IEnumerator getProfileDetails()
    {
        Logger.Info("Getting Profile Details from FB");
        // The nested location field returns a location object that itself holds a location object
        // with country_code, which is unpacked further down.
        string query = "/me?fields=first_name,last_name,email,birthday,gender,location.fields(location.fields(country_code))";
        FB.API(query, HttpMethod.GET, delegate (IGraphResult result)
        {
            if (string.IsNullOrEmpty(result.Error))
            {
                Logger.Warn("Facebook Raw Values: " + JsonWriter.Serialize(result.ResultDictionary));
                // Absent keys default to an empty string, so the User fields are set to empty
                // rather than left unchanged.
                var FirstName = result.ResultDictionary.ContainsKey("first_name") ? result.ResultDictionary["first_name"] : string.Empty;
                var LastName = result.ResultDictionary.ContainsKey("last_name") ? result.ResultDictionary["last_name"] : string.Empty;
                var Email = result.ResultDictionary.ContainsKey("email") ? result.ResultDictionary["email"] : string.Empty;
                var Birthday = result.ResultDictionary.ContainsKey("birthday") ? result.ResultDictionary["birthday"] : string.Empty;
                var Location = result.ResultDictionary.ContainsKey("location") ? (IDictionary<string, object>)result.ResultDictionary["location"] : null;

                ApplicationManager.Instance.User.Email = (string)Email;

                ApplicationManager.Instance.User.FirstName = (string)FirstName;
                // FBFirstName is copied only while a migration is pending.
                if (NavigationManager.Instance.UserData.MigrationPending)
                {
                    NavigationManager.Instance.UserData.FBFirstName = (string)FirstName;
                }

                ApplicationManager.Instance.User.LastName = (string)LastName;
                bool locationFound = false;
                if (Location != null && Location.ContainsKey("location"))
                {
                    var newLocation = (IDictionary<string, object>)Location["location"];
                    if (newLocation != null && newLocation.ContainsKey("country_code"))
                    {
                        ApplicationManager.Instance.User.CountryCode = (string)newLocation["country_code"];
                        locationFound = true;
                    }
                }
                // CountryCode is cleared when none was found, so a value from an earlier login
                // does not persist.
                if (!locationFound)
                {
                    ApplicationManager.Instance.User.CountryCode = string.Empty;
                }

                //Set gender
                var Gender = result.ResultDictionary.ContainsKey("gender") ? result.ResultDictionary["gender"].ToString().ToLower() : "decline";
                // A missing gender is stored as "decline"; present values are lowercased.
                ApplicationManager.Instance.User.Gender = Gender;


                //Set birthday
                string day = "0";
                string month = "0";
                string year = "0";
                string[] bdays = Birthday.ToString().Split('/');
                // The birthday is split on '/'. For example, "03/15/1990" gives month 03, day 15,
                // year 1990; "03/15" gives month and day with year left "0"; four or more parts
                // hit the default and keep all three at "0".
                switch (bdays.Length)
                {
                    case 3:
                        month = bdays[0];
                        day = bdays[1];
                        year = bdays[2];
                        break;
                    case 2:
                        month = bdays[0];
                        day = bdays[1];
                        break;
                    case 1:
					        // A single part is taken as the year; a missing birthday is an empty
					        // string, which splits into one empty part, so the year becomes empty.
					        year = bdays[0];
                        break;
                    default:
                        Logger.Warn("Unable to parse birthday: " + Birthday);
                        break;

                }

                // Any part not filled from the split keeps its "0" placeholder.
                ApplicationManager.Instance.User.Birthday = day;
                ApplicationManager.Instance.User.BirthMonth = month;
                ApplicationManager.Instance.User.BirthYear = year;

                Logger.Info(string.Format("Setting first name and last name to {0}:{1}", ApplicationManager.Instance.User.FirstName, ApplicationManager.Instance.User.LastName));
                Logger.Info(string.Format("EMail: {0} Birthday {1}/{2}/{3}", Email, month, day, year));
                Logger.Info(string.Format("Gender: {0}", Gender));
                Logger.Info(string.Format("Location: " + ApplicationManager.Instance.User.CountryCode));

                // FACEBOOK_INFO_RECEIVED is enqueued only on success; a failed fetch only logs and
                // raises no event.
                Event e = new Event(this, Constants.EVENT_TYPE.FACEBOOK_INFO_RECEIVED);
                ApplicationManager.Instance.EvtQueue.Enqueue(e);

            }
            else
            {
                Logger.Warn("Profile fetch from FB failed");
                Logger.Warn(result.Error);
            }
        }
        );
        yield return null;
    }

    public IEnumerator downloadPhoto()
    {
        Logger.Info("Getting Profile Picture from FB");
        // The URL uses the current token's user id and appends the token as a query parameter.
        string URL = "https://graph.facebook.com/" + AccessToken.CurrentAccessToken.UserId + "/picture";

        URL += "?access_token=" + AccessToken.CurrentAccessToken.TokenString + "&type=square&height=1000&width=1000";
        // Only the part before ?access_token= is logged, so the token string is kept out of the
        // log.
        Logger.Info("Downloading pic from " + URL.Substring(0, URL.IndexOf("?access_token=")));

        WaitForCallback<ImageDownloadQueue.Result> wc = Singleton<ImageDownloadQueue>.Instance.Coroutine(URL);
        yield return wc;

        // When the download yields no result, ProfilePic keeps its previous value, yet
        // PicUpdatedByFB is still set and the photo event is still enqueued.
        if (wc.Result != null)
        {
            ApplicationManager.Instance.User.ProfilePic = wc.Result.CreateTextureFromReceivedData();
        }

        ApplicationManager.Instance.User.PicUpdatedByFB = true;

        Event e = new Event(this, Constants.EVENT_TYPE.FACEBOOK_PHOTO_RECEIVED);
        ApplicationManager.Instance.EvtQueue.Enqueue(e);
    }

    private void OnHideUnity(bool isGameShown)
    {
        // Sets Time.timeScale to 0 while the SDK hides the game and back to 1 when it is shown
        // again.
        if (!isGameShown)
        {
            // pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // start the game back up - we're getting focus again
            Time.timeScale = 1;
        }
    }
}
