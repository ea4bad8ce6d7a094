// The social parts of the scenes: the profile, friends and notification steps of the navigation canvas, the
// friend-bar and notification prefabs, the social tab's community panel, and the dialogs whose prefabs hold more
// than their components (referral code, profile preview, complete profile), in their plainest form.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using DeadMosquito.AndroidGoodies;

public static partial class Scenes
{
    /// <summary>Loading scene: the social steps' data components get what their prefab would hold (after the generic build).</summary>
    static void SocialNavSteps(GameObject nav)
    {
        // The prefab factories are registered before any step swaps a placeholder for a prefab,
        // since each swap loads its prefab by path through Resources.Load.
        RegisterSocialPrefabs();
        BasicProfileStep(StepData(nav, NavigationManager.NAV_STEPS.STEP_SHOW_BASIC_PROFILE, "NavStepShowBasicProfileData"));
        FullProfileStep(StepData(nav, NavigationManager.NAV_STEPS.STEP_SHOW_FULL_PROFILE, "NavStepShowFullProfileData"));
        FriendProfileStep(StepData(nav, NavigationManager.NAV_STEPS.STEP_SHOW_FRIEND_PROFILE, "NavStepShowFriendProfileData"));
        EditProfileStep(StepData(nav, NavigationManager.NAV_STEPS.STEP_EDIT_FULL_PROFILE, "NavStepEditFullProfileData"));
        FriendListStep(StepData(nav, NavigationManager.NAV_STEPS.STEP_SHOW_ALL_FRIENDS, "NavStepShowAllFriendsData"));
        // Friend requests use the same data class as the friends list but sit on their own step
        // object, so each step's component is built for only its half.
        FriendRequestsStep(StepData(nav, NavigationManager.NAV_STEPS.STEP_SHOW_FRIEND_REQUESTS, "NavStepShowAllFriendsData"));
        // NotificationsStep reads its prefab and container fields directly, so it takes the typed
        // component instead of going through reflection.
        NotificationsStep((NavStepShowNotificationsData)StepData(nav, NavigationManager.NAV_STEPS.STEP_SHOW_NOTIFICATIONS, "NavStepShowNotificationsData"));
        // The gallery object is made on nav's grandparent, two levels above the steps.
        Make(nav.transform.parent.parent.gameObject, "Gallery", typeof(DeviceGallery));
        PictureViewer(nav.transform.parent.gameObject);
    }

    /// <summary>The full-screen profile picture viewer: the picture zooms with its frame (its grandparent) in the fading root.</summary>
    static void PictureViewer(GameObject root)
    {
        var viewer = Make(root, "ProfilePictureViewer").AddComponent<ProfilePictureViewer>();
        viewer.ViewerRoot.AddComponent<CanvasGroup>();
        // ViewerRoot and EditorRoot both go under the viewer's Parent. The outline, frame and name
        // are then nested under ViewerRoot, so a CanvasGroup alpha on ViewerRoot applies to the
        // picture and the name together.
        Under(viewer.Parent, viewer.ViewerRoot.transform, viewer.EditorRoot.transform);
        Under(viewer.ViewerRoot, viewer.Outline.transform);
        Add<Button>(viewer.Outline);
        Under(Make(viewer.Outline, "Frame"), viewer.ProfilePicture.transform);
        Add<RawImage>(viewer.ProfilePicture);
        Under(viewer.ViewerRoot, viewer.Name.transform);
        Label(viewer.Name);
    }

    /// <summary>Lobby scene: the social tab's community panel, and the profile and notifications buttons.</summary>
    static void SocialLobby(GameObject creator)
    {
        RegisterSocialPrefabs();
        var social = creator.GetComponent<SocialLayoutCreator>();
        var lobby = creator.GetComponent<LobbyCreator>();
        // The creator's placeholder community object is destroyed and replaced by the registered
        // Community prefab.
        social.CommunityPrefab = Prefab(social.CommunityPrefab, "host/Community");
        // When the lobby has no social scroll rect, SocialLayoutCreator keeps the ScrollRect it
        // already had.
        if (lobby.SocialScrollRect != null)
        {
            social.ScrollRect = lobby.SocialScrollRect;
        }
        // The profile and notifications buttons are made under the creator's parent, beside the
        // creator rather than inside it.
        GameObject buttons = Make(creator.transform.parent.gameObject, "SocialButtons");
        Make(buttons, "Profile", typeof(Button), typeof(LobbySpecialItem));
        Make(buttons, "Notifications", typeof(Button), typeof(LobbySpecialItem));
    }

    /// <summary>A step's data component (most of these classes are internal to the game's assembly, so by name).</summary>
    static Component StepData(GameObject nav, NavigationManager.NAV_STEPS step, string dataClass)
    {
        // Data classes are found by name in the Game assembly, and the step by its enum name; a
        // missing class or step makes the lookup fail.
        return nav.transform.Find(step.ToString()).GetComponent(Type.GetType(dataClass + ", Game"));
    }

    /// <summary>A data component's GameObject field.</summary>
    static GameObject F(Component ds, string field)
    {
        // The field's value is cast to GameObject, so a field holding a component such as a Button
        // cannot be read this way and throws an invalid-cast exception.
        return (GameObject)Member(ds, field).GetValue(ds);
    }

    static void Set(Component ds, string field, object value)
    {
        Member(ds, field).SetValue(ds, value);
    }

    static System.Reflection.FieldInfo Member(Component ds, string field)
    {
        // Only public instance fields are found, including inherited public ones. For any other
        // name the result is null, and GetValue or SetValue then throws.
        return ds.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
    }

    /// <summary>The registered prefab at path, in place of a data component's blank placeholder.</summary>
    static void SetPrefab(Component ds, string field, string path)
    {
        // The placeholder is read before Prefab destroys it, and the field then holds the prefab
        // asset in its place.
        Set(ds, field, Prefab(F(ds, field), path));
    }

    static T Add<T>(GameObject go) where T : Component
    {
        // An existing component is reused, so building the same object twice adds no duplicates,
        // as when FriendProfileStep runs FullProfileStep.
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>A button with a text child "Text".</summary>
    static Button LabelledButton(GameObject go, string text)
    {
        Button b = Add<Button>(go);
        Label(Make(go, "Text"), text);
        return b;
    }

    /// <summary>The registered prefab at path, in place of a field's blank placeholder (which is dropped).</summary>
    static GameObject Prefab(GameObject placeholder, string path)
    {
        // The placeholder is destroyed at once rather than at frame end, so callers must store the
        // returned prefab in the field that pointed at it.
        Drop(placeholder);
        return Resources.Load<GameObject>(path);
    }

    static void Drop(GameObject placeholder)
    {
        // Fields with no placeholder are allowed; only existing objects are destroyed.
        if (placeholder != null)
        {
            UnityEngine.Object.DestroyImmediate(placeholder);
        }
    }

    #region Navigation steps

    static void BasicProfileStep(Component ds)
    {
        Label(F(ds, "NameField"));
        Label(F(ds, "JoinedInField"));
        Label(F(ds, "CoinRewardField"));
        // CompleteProfile is a new child of the step object, not one of the data component's
        // fields.
        Label(Make(ds.gameObject, "CompleteProfile"), "COMPLETE YOUR PROFILE TO EARN");
    }

    static void FullProfileStep(Component ds)
    {
        Label(F(ds, "NameField"));
        Label(F(ds, "JoinedInField"));
        Add<ScrollRect>(F(ds, "ScrollRect"));
        Add<RawImage>(F(ds, "ProfilePic"));
        Add<Button>(F(ds, "ProfilePic"));
        Label(F(ds, "Loader"), "Loading...");
        // What the loader covers until the profile arrives.
        GameObject info = F(ds, "Info");
        // Each profile field gets a label and is moved under Info, along with the friends
        // container and the friends link, so these parts move together whenever Info is
        // reparented.
        foreach (string field in new[] { "DescriptionField", "GenderField", "BirthdayField", "CountryField" })
        {
            Label(F(ds, field));
            Under(info, F(ds, field).transform);
        }
        Under(info, F(ds, "FriendsContainer").transform);
        Add<VerticalLayoutGroup>(F(ds, "FriendsContainer"));
        GameObject link = F(ds, "FriendDetailLink");
        LabelledButton(link, "VIEW ALL FRIENDS");
        Add<Button>(Make(link, "Image"));
        Under(info, link.transform);
        // Each friend shown on the profile is built from the shared FriendBar prefab.
        SetPrefab(ds, "FriendPrefab", "host/FriendBar");
    }

    static void FriendProfileStep(Component ds)
    {
        // The full-profile build runs first, so Info already holds the profile fields when it is
        // moved under AboutMeObject at the end.
        FullProfileStep(ds);
        // Friend profiles use LoadingObject as their loader, so the full profile's Loader is
        // hidden here.
        F(ds, "Loader").SetActive(false);
        Label(F(ds, "LoadingObject"), "Loading...");
        LabelledButton(F(ds, "AddFriend"), "FRIEND");
        LabelledButton(F(ds, "AlreadyFriend"), "FRIENDS");
        Label(Make(F(ds, "PendingFriend"), "Text"), "PENDING");
        // SendHeartButton holds a Button, not a GameObject, so it is read through Member directly
        // instead of F.
        GameObject heart = ((Button)Member(ds, "SendHeartButton").GetValue(ds)).gameObject;
        Label(Make(heart, "Text"), "SEND HEART");
        // The relationship buttons and the heart button all go under ProfileObject.
        foreach (GameObject part in new[] { F(ds, "AddFriend"), F(ds, "AlreadyFriend"), F(ds, "PendingFriend"), heart })
        {
            Under(F(ds, "ProfileObject"), part.transform);
        }
        Under(F(ds, "AboutMeObject"), F(ds, "Info").transform);
    }

    static void EditProfileStep(Component ds)
    {
        Label(F(ds, "NameText"), "EDIT PROFILE");
        foreach (string input in new[] { "FirstNameInputField", "LastNameInputField", "DescriptionInputField" })
        {
            // Each input's textComponent is pointed at a new Text label child, so the input's text
            // renders there.
            Add<TMP_InputField>(F(ds, input)).textComponent = Label(Make(F(ds, input), "Text"));
        }
        foreach (string field in new[] { "GenderField", "BirthdayField", "BirthyearField", "CountryField", "EmailField" })
        {
            Label(F(ds, field));
        }
        Label(Make(F(ds, "DefaultHeader"), "Name"), "EDIT PROFILE");
        // DefaultHeader and SavingHeader each get a Name label child; only the text differs.
        Label(Make(F(ds, "SavingHeader"), "Name"), "Saving...");
        Add<RawImage>(F(ds, "ProfilePic"));
        Add<Button>(F(ds, "ProfilePic"));
    }

    /// <summary>NavStepShowAllFriendsData serves both the friend requests (bar, loading, holder) and the friends list (its ScrollView).</summary>
    static void FriendRequestsStep(Component ds)
    {
        // This step's friend bars and loading marker come from the shared prefabs, and their rows
        // stack in FriendContentHolder.
        SetPrefab(ds, "FriendBarPrefab", "host/FriendBar");
        SetPrefab(ds, "LoadingPrefab", "host/Loading");
        Add<VerticalLayoutGroup>(F(ds, "FriendContentHolder"));
        // The scroll view belongs to the friends-list half of this data class, so it is hidden on
        // the requests step.
        F(ds, "ScrollView").SetActive(false);
    }

    static void FriendListStep(Component ds)
    {
        GameObject view = F(ds, "ScrollView");
        // The list scrolls vertically only. Viewport and Content are made and wired before
        // FriendListSRIA is added to the same object.
        var scroll = Add<ScrollRect>(view);
        scroll.horizontal = false;
        scroll.viewport = Make(view, "Viewport").GetComponent<RectTransform>();
        // The viewport gets a fixed size of 1080 by 1600.
        scroll.viewport.sizeDelta = new Vector2(1080f, 1600f);
        scroll.content = Make(scroll.viewport.gameObject, "Content", typeof(VerticalLayoutGroup)).GetComponent<RectTransform>();
        var list = view.AddComponent<FriendListSRIA>();
        list.DataSource = FriendListSRIA.API.FRIENDS;
        // The list's placeholder item is destroyed and replaced by FriendBar's RectTransform, so
        // FriendBar rows become the list items.
        Drop(list.Parameters.itemPrefab.gameObject);
        list.Parameters.itemPrefab = Resources.Load<GameObject>("host/FriendBar").GetComponent<RectTransform>();
        Label(list.Parameters.Loader, "Loading...");
    }

    static void NotificationsStep(NavStepShowNotificationsData ds)
    {
        // Small friend-request rows use FriendBar, and every other notification kind has its own
        // row prefab, as do LoadMore and Loading.
        ds.NotifSmallFriendRequestPrefab = Prefab(ds.NotifSmallFriendRequestPrefab, "host/FriendBar");
        ds.SentYouAHeartPrefab = Prefab(ds.SentYouAHeartPrefab, "host/Notification/SentYouAHeart");
        ds.MultiSentYouAHeartFeedPrefab = Prefab(ds.MultiSentYouAHeartFeedPrefab, "host/Notification/MultiSentYouAHeart");
        ds.ThankYouForPurchasePrefab = Prefab(ds.ThankYouForPurchasePrefab, "host/Notification/ThankYouForPurchase");
        ds.WatchToEarnPrefab = Prefab(ds.WatchToEarnPrefab, "host/Notification/WatchToEarn");
        ds.NotifReceivedInviteIncentivePrefab = Prefab(ds.NotifReceivedInviteIncentivePrefab, "host/Notification/InviteIncentive");
        ds.TimeAlmostUpPrefab = Prefab(ds.TimeAlmostUpPrefab, "host/Notification/TimeAlmostUp");
        ds.LoadMorePrefab = Prefab(ds.LoadMorePrefab, "host/Notification/LoadMore");
        ds.LoadingPrefab = Prefab(ds.LoadingPrefab, "host/Loading");

        Label(Make(ds.FriendRequestContainer, "Title"), "FRIEND REQUESTS");
        // The request rows and the view-all link go under FriendRequestContainer, so activating or
        // deactivating it covers the title, the rows and the link at once.
        Under(ds.FriendRequestContainer, ds.FriendRequestContentRoot.transform);
        Add<GridLayoutGroup>(ds.FriendRequestContentRoot);
        LabelledButton(ds.ViewAllFriendsLink, "VIEW ALL");
        Under(ds.FriendRequestContainer, ds.ViewAllFriendsLink.transform);
        Label(Make(ds.NoFriendRequestContainer, "Text"), "No new friend requests");

        // The feed's grid sits in the viewport of its scroll view.
        GameObject feed = Make(ds.gameObject, "Feed", typeof(ScrollRect));
        GameObject viewport = Make(feed, "Viewport");
        var scroll = feed.GetComponent<ScrollRect>();
        scroll.viewport = viewport.GetComponent<RectTransform>();
        // The existing content root becomes the scroll content and is moved into the new viewport.
        scroll.content = ds.NotifFeedContentRoot.GetComponent<RectTransform>();
        Under(viewport, ds.NotifFeedContentRoot.transform);
        Add<GridLayoutGroup>(ds.NotifFeedContentRoot);
    }

    #endregion

    #region Prefabs

    /// <summary>The social prefabs and dialog prefabs, made on first load (resource factories run in asset mode).</summary>
    static void RegisterSocialPrefabs()
    {
        EngineLoop.RegisterResource("host/FriendBar", () => FriendBar("FriendBar"));
        EngineLoop.RegisterResource("host/Loading", () =>
        {
            GameObject go = new GameObject("Loading");
            Label(go, "Loading...");
            return go;
        });
        foreach (string n in new[] { "SentYouAHeart", "MultiSentYouAHeart", "ThankYouForPurchase", "WatchToEarn", "InviteIncentive", "TimeAlmostUp" })
        {
            // Each factory captures its own copy of the name, so every path builds a row named
            // after its notification kind.
            string name = n;
            EngineLoop.RegisterResource("host/Notification/" + name, () => NotificationRow(name));
        }
        // Load more is a NotifFeedData object whose LoadMoreText gets a label and a Button, and
        // whose LoadMoreLoading gets a loading label.
        EngineLoop.RegisterResource("host/Notification/LoadMore", () =>
        {
            GameObject go = new GameObject("LoadMore");
            var feed = go.AddComponent<NotifFeedData>();
            Label(feed.LoadMoreText, "LOAD MORE");
            Add<Button>(feed.LoadMoreText);
            Label(feed.LoadMoreLoading, "Loading...");
            return go;
        });
        EngineLoop.RegisterResource("host/Community", Community);
        // The parts builders read ReferralCode and LeaderboardData from the dialog object, and
        // these are the extra types passed here; COMPLETE_PROFILE passes none.
        DialogPrefab<RedeemReferralCodeDialog>(DialogData.DIALOG.REDEEM_REFERRAL_CODE, RedeemReferralCodeParts, typeof(ReferralCode));
        DialogPrefab<ProfilePreviewDialog>(DialogData.DIALOG.PROFILE_PREVIEW, ProfilePreviewParts, typeof(LeaderboardData));
        DialogPrefab<CompleteProfileDialog>(DialogData.DIALOG.COMPLETE_PROFILE, CompleteProfileParts);
    }

    /// <summary>
    /// A player's bar (friends, search results, requests): name and picture open the profile; the relationship,
    /// request and heart parts start hidden and the code shows the ones that apply.
    /// </summary>
    static GameObject FriendBar(string name)
    {
        GameObject go = new GameObject(name);
        // Every bar is 1000 by 200.
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(1000f, 200f);
        go.AddComponent<CanvasGroup>();
        var fd = go.AddComponent<FriendData>();
        FriendParts(fd);
        return go;
    }

    static void FriendParts(FriendData fd)
    {
        Label(fd.Name);
        Add<Button>(fd.Name);
        Add<RawImage>(fd.ProfilePic);
        Add<Button>(fd.ProfilePic);
        // PlayerProfile is a new child holding a clickable Frame.
        Add<Button>(Make(Make(fd.gameObject, "PlayerProfile"), "Frame"));
        LabelledButton(fd.AddFriend, "FRIEND");
        LabelledButton(fd.AlreadyFriend, "FRIENDS");
        Label(Make(fd.PendingFriend, "Text"), "PENDING");
        Label(Make(fd.AcceptButton.gameObject, "Text"), "ACCEPT");
        Label(Make(fd.IgnoreButton.gameObject, "Text"), "IGNORE");
        Label(Make(fd.RedHeartButton.gameObject, "Text"), "SELECTED");
        Label(Make(fd.GrayHeartButton.gameObject, "Text"), "SELECT");
        // All relationship, request and heart parts start inactive, while the name, picture and
        // PlayerProfile stay visible.
        foreach (GameObject part in new[] { fd.AddFriend, fd.AlreadyFriend, fd.PendingFriend, fd.AcceptButton.gameObject,
                     fd.IgnoreButton.gameObject, fd.RequestText.gameObject, fd.RedHeartButton.gameObject, fd.GrayHeartButton.gameObject })
        {
            part.SetActive(false);
        }
    }

    /// <summary>A feed row: the message ("Name") and its age ("Time"), with the subject's picture.</summary>
    static GameObject NotificationRow(string name)
    {
        GameObject go = new GameObject(name);
        var feed = go.AddComponent<NotifFeedData>();
        Label(feed.Name);
        Add<RawImage>(feed.ProfilePic);
        Label(Make(go, "Time"));
        return go;
    }

    /// <summary>
    /// The social tab's panel: tab buttons (a normal and a selected look each), Search (input and results),
    /// Invite (own referral code and invite actions, or the complete-profile prompt for guests), Discover and Chat.
    /// </summary>
    static GameObject Community()
    {
        GameObject go = new GameObject("Community");
        go.AddComponent<VerticalLayoutGroup>();
        var nav = go.AddComponent<SocialNavigator>();
        GameObject tabs = Make(go, "Tabs", typeof(VerticalLayoutGroup));
        // Each tab button holds a Normal and a Selected look, and the navigator stores each pair.
        nav.Search = TabLooks(tabs, "SEARCH");
        nav.Invite = TabLooks(tabs, "INVITE");
        nav.Discover = TabLooks(tabs, "DISCOVER");

        GameObject search = Make(go, "Search", typeof(ScrollConflictManager));
        var searchLobby = search.AddComponent<SearchLobby>();
        // The search input shows its text in a legacy UI Text child, not a TextMeshPro one.
        var text = Make(searchLobby.InputField.gameObject, "Text", typeof(Text)).GetComponent<Text>();
        searchLobby.InputField.textComponent = text;
        Add<VerticalLayoutGroup>(searchLobby.ResultContent);
        searchLobby.LoadingPrefab = Prefab(searchLobby.LoadingPrefab, "host/Loading");
        searchLobby.FriendBarPrefab = Prefab(searchLobby.FriendBarPrefab, "host/FriendBar");

        GameObject invite = Make(go, "Invite", typeof(ScrollConflictManager));
        var inviteLobby = invite.AddComponent<InviteLobby>();
        Label(Make(inviteLobby.InviteFriendsGO, "Title"), "YOUR REFERRAL CODE");
        Under(inviteLobby.InviteFriendsGO, inviteLobby.ReferralCode.transform);
        LabelledButton(Make(inviteLobby.InviteFriendsGO, "Invite"), "INVITE FRIENDS");
        LabelledButton(Make(inviteLobby.InviteFriendsGO, "Share"), "SHARE");
        Label(Make(inviteLobby.CompleteProfileGO, "Title"), "Complete your profile to invite friends");
        LabelledButton(Make(inviteLobby.CompleteProfileGO, "CompleteProfile"), "COMPLETE PROFILE");
        // Invite and Discover start hidden, so Search is the panel showing at first.
        invite.SetActive(false);

        GameObject discover = Make(go, "Discover", typeof(ScrollConflictManager), typeof(DiscoverLobby));
        discover.SetActive(false);

        // The navigator's placeholder panels are destroyed before its tab fields are pointed at
        // the panels built above.
        Drop(nav.SearchTab);
        Drop(nav.InviteTab);
        Drop(nav.DiscoverTab);
        nav.SearchTab = search;
        nav.InviteTab = invite;
        nav.DiscoverTab = discover;

        LabelledButton(Make(go, "Chat", typeof(ChatComponent)), "CHAT");
        return go;
    }

    static GameObject[] TabLooks(GameObject tabs, string title)
    {
        // The object name keeps the first letter and lowercases the rest, so SEARCH becomes
        // Search; an empty title would throw on Substring.
        GameObject tab = Make(tabs, title.Substring(0, 1) + title.Substring(1).ToLowerInvariant(), typeof(Button));
        GameObject normal = Make(tab, "Normal");
        Label(normal, title);
        GameObject selected = Make(tab, "Selected");
        // The selected look is the title in brackets, for example [SEARCH].
        Label(selected, "[" + title + "]");
        return new[] { normal, selected };
    }

    /// <summary>REDEEM_REFERRAL_CODE: code entry, the code owner's card (ReferralFriend) in the results, loader and error.</summary>
    static void RedeemReferralCodeParts(GameObject go, RedeemReferralCodeDialog dialog)
    {
        Label(Make(go, "Title"), "ENTER A REFERRAL CODE");
        var rc = go.GetComponent<ReferralCode>();
        // CodeField and ErrorLabel go under CodeEntry, and the field's display text is a new Text
        // label child.
        Under(rc.CodeEntry, rc.CodeField.transform, rc.ErrorLabel.transform);
        rc.CodeField.textComponent = Label(Make(rc.CodeField.gameObject, "Text"));
        LabelledButton(Make(rc.CodeEntry, "Check"), "CHECK");
        Label(rc.CodeLoader, "Checking...");
        // The results get a fresh ReferralFriend card, whose FriendData replaces whatever the
        // component's field held. It is built like a friend bar, but without the prefab.
        GameObject friend = Make(rc.CodeResults, "ReferralFriend");
        rc.ReferralFriend = friend.AddComponent<FriendData>();
        FriendParts(rc.ReferralFriend);
        Label(Make(rc.CodeResults, "Apply"), "Close to apply this code");
    }

    /// <summary>PROFILE_PREVIEW: the previewed player's card (the dialog's own FriendData) and its buttons.</summary>
    static void ProfilePreviewParts(GameObject go, ProfilePreviewDialog dialog)
    {
        // LeaderboardData on the dialog object is filled in the same way as any FriendData.
        FriendParts(go.GetComponent<LeaderboardData>());
        LabelledButton(dialog.ChatButton, "CHAT");
        LabelledButton(dialog.SendHeartButton, "SEND HEART");
        LabelledButton(dialog.ViewAllProfile, "VIEW PROFILE");
        Label(dialog.Loading, "Loading...");
        // The three buttons are grouped under ButtonGroup.
        Under(dialog.ButtonGroup, dialog.ChatButton.transform, dialog.SendHeartButton.transform, dialog.ViewAllProfile.transform);
    }

    static void CompleteProfileParts(GameObject go, CompleteProfileDialog dialog)
    {
        Label(Make(go, "Title"), "You're registered with a guest account. To interact with your fellow players, please complete your profile.");
        LabelledButton(Make(go, "Accept"), "COMPLETE PROFILE");
    }

    #endregion
}

/// <summary>
/// The device's photo gallery, for the typed commands: ChoosePhotoFromGallery stands for the player answering the
/// next "Choose Method" dialog with Gallery and picking a photo (a small generated picture, w x h).
/// </summary>
public class DeviceGallery : MonoBehaviour
{
    public void ChoosePhotoFromGallery(int width = 24, int height = 16)
    {
        // Choice 0 is queued for the next alert dialog, and the generated picture for the next
        // gallery pick.
        AGAlertDialog.StandInNextChoice(0);
        AGGallery.StandInNextImage(Photo(width, height));
    }

    public static byte[] Photo(int width, int height)
    {
        var tex = new Texture2D(width, height);
        var pixels = new Color32[width * height];
        // Pixels fill row by row from the bottom, as SetPixels32 expects; red grows with x and
        // green with y. With the default 24 by 16, the last pixel gets red 255*23/24 = 244 and
        // green 255*15/16 = 239. The product is divided as an integer before the byte cast, so no
        // channel exceeds 254.
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                pixels[y * width + x] = new Color32((byte)(255 * x / width), (byte)(255 * y / height), 128, 255);
            }
        }
        tex.SetPixels32(pixels);
        // Apply commits the pixel changes before the texture is encoded as PNG.
        tex.Apply();
        return tex.EncodeToPNG();
    }
}
