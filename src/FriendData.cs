/*
 * Binds one FriendInfo to a row of UI: the name text, the profile picture, the relationship
 * buttons, the heart toggles and the accept/ignore request buttons. The SetData overloads store
 * the info; some of them also start the photo coroutine and others call UpdateUI, whose flags
 * choose which sections are rewired. The photo coroutine first checks the lobby's shared
 * FriendImageCache and otherwise shows the default avatar while it waits on ImageDownloadQueue.
 * Heart selection is not kept on the row but in the SelectedUsers list of a navigation step, which
 * every row reads and changes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using TMPro;
using Pathfinding.Serialization.JsonFx;
using System;
using CommonExtensions;

public class FriendData : MonoBehaviour
{
    public GameObject Name;
    public GameObject ProfilePic;
    /// <summary>
    /// Holds the texture from the last download whose URL still matched Info.Photo; images served
    /// from the cache do not pass through it.
    /// </summary>
    [HideInInspector] public Texture2D ProfileTexture;
    public FriendInfo Info = new FriendInfo();
    /// <summary>
    /// DefaultAvatarSize goes with the default avatar and DefaultPicSize with real photos, so the
    /// two kinds of picture can be framed differently.
    /// </summary>
    public Vector2 DefaultAvatarSize = new Vector2(200, 200);
    public Vector2 DefaultPicSize = new Vector2(250, 250);
    
    /// <summary>
    /// After UpdateUI with setFriend, at most one of these three is active; none is when
    /// Relationship is empty or the row is the current user.
    /// </summary>
    public GameObject AddFriend;
    public GameObject AlreadyFriend;
    public GameObject PendingFriend;

    /* HeartButton specific stuff */
    public Button RedHeartButton;                       //Friend selected
    public Button GrayHeartButton;                      //Friend not selected
    public Button AcceptButton;
    public Button IgnoreButton;
    public TMP_Text RequestText;
    /* HeartButton specific stuff */

    public Button[] HeartNonEssentialButtons;


    public void Start() {
    }
    
    /// <summary>
    /// StopAllCoroutines only stops coroutines started on this component, so downloads started
    /// through another MonoBehaviour keep running.
    /// </summary>
    void OnDestroy() {
        StopAllCoroutines();
    }

    void OnDisable() {
        StopAllCoroutines();
    }

    /// <summary>
    /// Download the friend's profile photo
    /// </summary>    
    public void DownloadPhoto() {
        // Cancels any earlier download on this component first, so an older request cannot finish
        // after a newer one.
        StopAllCoroutines();
        StartCoroutine(downloadPhoto());
    }

    public void DownloadPhotoWithGO(MonoBehaviour go) {
        StopAllCoroutines();
        // The coroutine belongs to go, so this component's StopAllCoroutines, including the calls
        // in OnDisable and OnDestroy, cannot cancel it.
        go.StartCoroutine(downloadPhoto());
    }

    public void SetDataWithRun(FriendInfo info, float timeout = 0, bool fade = true) {
        this.Info = info;
        SetUIData();

        // Unlike SetData, this does not stop a download already running on this component.
        Run.Coroutine(downloadPhoto(timeout, fade));
    }

    public void SetDataWithGO(MonoBehaviour go, FriendInfo info, float timeout = 0, bool fade = true) {
        this.Info = info;
        SetUIData();

        go.StartCoroutine(downloadPhoto(timeout, fade));
    }

    public void SetData(FriendInfo info, float timeout = 0) {
        this.Info = info;
        SetUIData();

        StopAllCoroutines();
        StartCoroutine(downloadPhoto(timeout));
    }

    /// <summary>
    /// This delegates with timeout 0, so the photo download starts at once, and then applies the
    /// chosen UI sections.
    /// </summary>
    public void SetData(FriendInfo friend, bool setButton=false, bool setHeart=false, List<Int64> excludeUserIds=null, bool setRequests=false) {
        SetData(info: friend, timeout: 0);

        UpdateUI(setFriend:setButton, setHeart:setHeart, excludeUserIds:excludeUserIds, setRequests:setRequests);
    }

    /// <summary>
    /// Writes into the existing Info instead of replacing it and starts no download, so a changed
    /// Photo is not shown until a download method is called.
    /// </summary>
    public void SetData(JSONNode friend, bool setButton=false, bool setHeart=false, List<Int64> excludeUserIds=null, bool setRequests=false) {
        this.Info.UserId = friend["user_id"].AsInt64;
        this.Info.DisplayName = (string)friend["display_name"];
        this.Info.Photo = (string)friend["photo"];
        this.Info.Relationship = friend["relationship"].sanitizeJSON();

        UpdateUI(setFriend:setButton, setHeart:setHeart, excludeUserIds:excludeUserIds, setRequests:setRequests);
    }

    /// <summary>
    /// Info is now the caller's object, so overwriting Relationship also changes it for the caller;
    /// no photo download is started.
    /// </summary>
    public void SetData(FriendInfo friend, string relationship=null, bool setButton=false, bool setHeart=false, List<Int64> excludeUserIds=null, bool setRequests=false) {
        this.Info = friend;
        this.Info.Relationship = relationship;

        UpdateUI(setFriend:setButton, setHeart:setHeart, excludeUserIds:excludeUserIds, setRequests:setRequests);
    }

    /// <summary>
    /// Each flag controls its own section, and a section whose flag is false leaves its widgets and
    /// listeners as they were.
    /// </summary>
    public void UpdateUI(bool setFriend=false, bool setHeart=false, List<Int64> excludeUserIds=null, bool setRequests=false) {
        SetUIData();

        if(setFriend) {
            AddFriend.SetActive(false);
            AlreadyFriend.SetActive(false);
            PendingFriend.SetActive(false);

            // "friends" shows the already-friend object and "pending_other" the pending one.
            // "pending_self" relabels the add button ACCEPT, and its click switches to
            // already-friend. Any other non-empty value labels it FRIEND, and its click switches
            // to pending.
            if(!string.IsNullOrEmpty(this.Info.Relationship)) {
                switch(this.Info.Relationship) {
                    case "friends":
                        AlreadyFriend.SetActive(true);
                        break;
                    case "pending_other":
                        PendingFriend.SetActive(true);
                        break;
                    case "pending_self":
                        AddFriend.SetActive(true);
                        Transform TextFields = AddFriend.transform.Find("Text");
                        Button AddFriendButton = AddFriend.GetComponent<Button>();
                        // Listeners are rewired only when a Text child exists; without one the
                        // button keeps whatever listeners it had.
                        if(TextFields) {
                            TextFields.GetComponent<TMP_Text>().text = "ACCEPT";
                            AddFriendButton.onClick.RemoveAllListeners();
                            // The lambda reads Info.UserId when clicked, not when added, so it
                            // uses whatever Info holds at that moment.
                            AddFriendButton.onClick.AddListener(() => {
                                Singleton<ApplicationManager>.Instance.API.ADDFRIEND(Info.UserId, Constants.SOURCE.VIEW_ALL_FRIENDS);
                                AddFriend.SetActive(false);
                                AlreadyFriend.SetActive(true);
                            });
                        }
                        break;
                    default:
                        /* User should always add */
                        /* But jump out, this is you */
                        if(Info.UserId == Singleton<ApplicationManager>.Instance.User.UserId) {
                            // This returns from UpdateUI itself, so for the current user's own row
                            // the heart and request sections are skipped even when their flags are
                            // set.
                            return;
                        }
                        AddFriend.SetActive(true);
                        TextFields = AddFriend.transform.Find("Text");
                        AddFriendButton = AddFriend.GetComponent<Button>();
                        if(TextFields) {
                            TextFields.GetComponent<TMP_Text>().text = "FRIEND";
                            AddFriendButton.onClick.RemoveAllListeners();
                            AddFriendButton.onClick.AddListener(() => {
                                Singleton<ApplicationManager>.Instance.API.ADDFRIEND(Info.UserId, Constants.SOURCE.VIEW_ALL_FRIENDS);
                                AddFriend.SetActive(false);
                                PendingFriend.SetActive(true);
                            });
                        }
                        break;
                }
            }
        }

        if(setHeart) {

            // fs.SelectedUsers is the one list shared by all rows. The gray button selects by
            // adding the id once, and the red button deselects by removing it.
            NavStepShowShowHeartFriends fs = (NavStepShowShowHeartFriends)Singleton<NavigationManager>.Instance.GetFTUEStep(NavigationManager.NAV_STEPS.STEP_SHOW_HEART_FRIENDS);
            GrayHeartButton.onClick.RemoveAllListeners();
            GrayHeartButton.onClick.AddListener(() => { 
                GrayHeartButton.gameObject.SetActive(false);
                RedHeartButton.gameObject.SetActive(true);

                //Adding to the selected users list
                if(fs != null && !fs.SelectedUsers.Contains(Info.UserId)) {
                    fs.SelectedUsers.Add(Info.UserId);
                }
            });

            RedHeartButton.onClick.RemoveAllListeners();
            RedHeartButton.onClick.AddListener(() => { 
                RedHeartButton.gameObject.SetActive(false);
                GrayHeartButton.gameObject.SetActive(true);

                //Removing from the selected users list
                if(fs != null && fs.SelectedUsers.Contains(Info.UserId)) {
                    fs.SelectedUsers.Remove(Info.UserId);
                }
            });

            // Each row is first reset to unselected gray. An excluded id then shows a red button
            // that is locked. An id already in SelectedUsers shows a red button that can be
            // clicked. For example, with excludeUserIds [5], row 5 ends with red shown,
            // interactable false and gray hidden.
            RedHeartButton.interactable = true;
            RedHeartButton.gameObject.SetActive(false);
            GrayHeartButton.gameObject.SetActive(true);

            if(excludeUserIds != null && excludeUserIds.Contains(Info.UserId)) {
                RedHeartButton.gameObject.SetActive(true);
                RedHeartButton.interactable = false;
                GrayHeartButton.gameObject.SetActive(false);
            } else if(fs.SelectedUsers.Contains(Info.UserId)) {
                RedHeartButton.gameObject.SetActive(true);
                RedHeartButton.interactable = true;
                GrayHeartButton.gameObject.SetActive(false);
            }
        }

        if(setRequests) {
            RequestText.gameObject.SetActive(false);
            AcceptButton.gameObject.SetActive(true);
            IgnoreButton.gameObject.SetActive(true);

            // The no-op value is needed because C# will not let the next lambda read
            // refreshProfile, to unsubscribe itself, while the local is still unassigned.
            EventHandler refreshProfile = (object a, EventArgs b) => {};

            // A one-shot handler: it asks for a profile refresh and then removes itself from
            // RELATIONSHIP_STATUS.
            refreshProfile = (object o, System.EventArgs i) => {
                Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.NOTIFICATIONS);
                Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.RELATIONSHIP_STATUS, refreshProfile);
            };

            AcceptButton.onClick.RemoveAllListeners();
            // The row shows ACCEPTED right away, before any response; the refresh handler is
            // subscribed after the request is sent.
            AcceptButton.onClick.AddListener(() => {
                AcceptButton.gameObject.SetActive(false);
                IgnoreButton.gameObject.SetActive(false);
                RequestText.gameObject.SetActive(true);
                RequestText.text = "ACCEPTED";
                Singleton<ApplicationManager>.Instance.API.ADDFRIEND(Info.UserId, Constants.SOURCE.NOTIFICATIONS);
                Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.RELATIONSHIP_STATUS, refreshProfile);
            });

            IgnoreButton.onClick.RemoveAllListeners();
            IgnoreButton.onClick.AddListener(() => {
                AcceptButton.gameObject.SetActive(false);
                IgnoreButton.gameObject.SetActive(false);
                RequestText.gameObject.SetActive(true);
                RequestText.text = "IGNORED";
                Singleton<ApplicationManager>.Instance.API.IGNOREFRIEND(Info.UserId, Constants.SOURCE.NOTIFICATIONS);
                Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.IGNORED_FRIEND_REQUEST, refreshProfile);
            });
        }
    }

    /// <summary>
    /// Clears the listeners first so repeated calls do not stack handlers. Excluded users get a
    /// disabled button with no listener; the others forward to HeartUIClick.
    /// </summary>
    public void UpdateHeartNonEssentialButtons(List<Int64> excludeUserIds = null) {
        for(int i = 0; i < HeartNonEssentialButtons.Length; i++) {
            Button AffectedButton = HeartNonEssentialButtons[i];
            AffectedButton.onClick.RemoveAllListeners();
            if(excludeUserIds != null && excludeUserIds.Contains(Info.UserId)) {
                AffectedButton.interactable = false;
            } else {
                AffectedButton.interactable = true;
                AffectedButton.onClick.AddListener(() => {
                    HeartUIClick();
                });
            }
        }
    }

    /// <summary>
    /// Invokes the red button when the user is already selected and the gray one otherwise, so a
    /// click here toggles just as the heart would. This relies on the listeners UpdateUI set with
    /// setHeart.
    /// </summary>
    void HeartUIClick() {
        NavStepShowShowHeartFriends fs = (NavStepShowShowHeartFriends)Singleton<NavigationManager>.Instance.GetFTUEStep(NavigationManager.NAV_STEPS.STEP_SHOW_HEART_FRIENDS);
        if(fs.SelectedUsers.Contains(Info.UserId)) {
            RedHeartButton.onClick.Invoke();
        } else {
            GrayHeartButton.onClick.Invoke();
        }
    }

    /// <summary>
    /// Pushes the id of fd, which LinkProfile always passes as this row, before ShowProfile is
    /// called.
    /// </summary>
    public void GotoProfile(FriendData fd) {
        Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Push(fd.Info.UserId);
        Singleton<NavigationManager>.Instance.ShowProfile(false, false);
    }

    /// <summary>
    /// RemoveAllListeners runs before each AddListener, so calling this again replaces the profile
    /// handler instead of adding a second one.
    /// </summary>
    public void LinkProfile() {
        Button ProfileButton = ProfilePic.GetComponent<Button>();
        if(ProfileButton) {
            ProfileButton.GetComponent<Button>().onClick.RemoveAllListeners();
            ProfileButton.onClick.AddListener(() => GotoProfile(this));
        }
        
        Transform NameParticipant = transform.Find("Name");
        if(NameParticipant) {
            ProfileButton = NameParticipant.GetComponent<Button>();
            ProfileButton.GetComponent<Button>().onClick.RemoveAllListeners();
            ProfileButton.onClick.AddListener(() => GotoProfile(this));
        }
    }

    /// <summary>
    /// If Name is unset or has no TMP_Text, the name is silently not shown.
    /// </summary>
    void SetUIData() {
        if(Name) {
            TMP_Text NameField = Name.GetComponent<TMP_Text>();
            if(NameField) {
                NameField.text = Info.DisplayName;
            }
        }
    }

    /// <summary>
    /// Changes nothing unless the default texture, ProfilePic and a RawImage are all present. It
    /// does not convert an Image the way FixRawImageLink does.
    /// </summary>
    public void SetDefaultPhoto() {
        if(Singleton<LobbyData>.Instance.DefaultAvatarTex && ProfilePic && ProfilePic.GetComponent<RawImage>()) {
            ProfilePic.GetComponent<RawImage>().texture = Singleton<LobbyData>.Instance.DefaultAvatarTex;
            ProfilePic.GetComponent<RawImage>().rectTransform.sizeDelta = DefaultAvatarSize;
        }
    }

    void FixRawImageLink(GameObject gb) {
        //Ensures the object shows its picture through a RawImage,
        //replacing an Image component if one is present
        if(gb.GetComponent<RawImage>()) return;
        // DestroyImmediate is needed because Unity allows only one Graphic per GameObject; a
        // deferred Destroy would still leave the Image in place, so AddComponent<RawImage> would
        // fail.
        if(gb.GetComponent<Image>()) DestroyImmediate(gb.GetComponent<Image>());

        //Adding the RawImage (the Image component was destroyed)
        gb.AddComponent<RawImage>();
    }

    /// <summary>
    /// Steps run in order: stop if there is no picture; show the default avatar if there is no URL;
    /// use a cached texture without fading; otherwise show the default avatar, wait an optional
    /// delay in unscaled time, then queue the download. Downloaded textures are not added to the
    /// cache here.
    /// </summary>
    IEnumerator downloadPhoto(float timeout=0, bool fade=true) {
        var cache = Singleton<ApplicationManager>.Instance.Lobby.FriendImageCache;

        if(ProfilePic == null) {
            yield break;
        }

        if(string.IsNullOrEmpty(Info.Photo)) {
            SetDefaultPhoto();                
            yield break;
        }

        if(cache.ContainsKey(Info.Photo)) {
            FixRawImageLink(ProfilePic);
            ProfilePic.GetComponent<RawImage>().texture = cache[Info.Photo];
            ProfilePic.GetComponent<RawImage>().rectTransform.sizeDelta = DefaultPicSize;
            yield break;
        }

        SetDefaultPhoto();

        if(timeout > 0) yield return new WaitForSecondsRealtime(timeout);

        var wc = Singleton<ImageDownloadQueue>.Instance.Coroutine(Info.Photo);
        yield return wc;
        // The texture is used only if the result's URL still equals Info.Photo. If the row was
        // rebound from URL A to B during the wait, the result for A is dropped without resetting
        // the picture, so B's own download owns it. The default is shown only when there is no
        // result or the current URL failed.
        if(wc.Result != null && wc.Result.URL == Info.Photo && wc.Result.IsSuccess) {
            ProfileTexture = wc.Result.CreateTextureFromReceivedData();
        } else {
            if(wc.Result == null || wc.Result.URL == Info.Photo) SetDefaultPhoto();
            yield break;
        }

        // ProfilePic is checked again because the object may have been destroyed while the
        // download was pending.
        if(ProfilePic) {
            FixRawImageLink(ProfilePic);
            RawImage img;
            img = ProfilePic.GetComponent<RawImage>();

            if(img) {
                img.texture = ProfileTexture;
                img.rectTransform.sizeDelta = DefaultPicSize;
                if(fade) {
                    // Alpha is set to 0 first, so the tween fades the photo in over 0.15 seconds
                    // instead of starting fully visible.
                    GameEffects.changeAlpha(img, 0);
                    img.DOFade(1, .15f).SetEase(Ease.InFlash).Play();
                }
            }
        }
    }   
}
