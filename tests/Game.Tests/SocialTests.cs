using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using Xunit;
using static Harness;

/// <summary>
/// The social jobs (own profile, friends, notifications and friend requests, invites, referral codes), driven as the
/// typed commands do, against the server stand-in's players (stubs/GameServer/data/social.json): the player Sam Rivers
/// (friends Ava and Ben, friend requests from Cleo and Dev, seven notifications) and a guest issued a new token.
/// </summary>
public class SocialTests
{
    /// <summary>
    /// Stored token for StartSignedIn; it signs in the full, non-guest player.
    /// </summary>
    const string Player = "player-full-token";
    const long Cleo = 104, Eli = 106;

    static UserData User
    {
        // Read on every use, so after a restart it returns the new ApplicationManager's user.
        get { return Singleton<ApplicationManager>.Instance.User; }
    }

    static bool HasFriend(long userId)
    {
        // Compares the ids as 64-bit numbers; an empty friends list gives false.
        return User.FriendsNode.Children.Any(f => f["user_id"].AsInt64 == userId);
    }

    static void Search(string query)
    {
        // Search first switches to the social tab. It sets the query while the field is active,
        // then deactivates the field and waits for the results.
        Call("BottomNav BottomNavigator.GoToSocial");
        Harness.Wait(1);
        Call("Community(Clone)/Search/InputField InputField.ActivateInputField");
        Call("Community(Clone)/Search/InputField InputField.set_text " + query);
        Call("Community(Clone)/Search/InputField InputField.DeactivateInputField");
        Harness.Wait(1);
    }

    [Fact]
    public void OwnProfileShowsTheSavedFieldsAndSavesEditsWithAGalleryPhoto()
    {
        Harness.StartSignedIn(Player);
        Harness.Wait(5);
        Call("SocialButtons/Profile LobbySpecialItem.LoadProfile");
        Harness.Wait(1);
        string screen = Commands.Screen();
        Assert.Contains("STEP_SHOW_FULL_PROFILE/NameField: Sam Rivers", screen);
        Assert.Contains("STEP_SHOW_FULL_PROFILE/JoinedInField: Joined in March 2025", screen);
        Assert.Contains("STEP_SHOW_FULL_PROFILE/Info/BirthdayField: April 12", screen);
        Assert.Contains("Info/FriendsContainer/FriendBar(Clone)/Name: Ben Kole", screen);

        // On the profile view the main action switches to the edit step.
        Call("Navigation NavigationManager.DoMainAction");
        Call("STEP_EDIT_FULL_PROFILE/FirstNameInputField TMP_InputField.set_text Samuel");
        Call("STEP_EDIT_FULL_PROFILE/DescriptionInputField TMP_InputField.set_text Jackpots");
        Call("Gallery DeviceGallery.ChoosePhotoFromGallery 24 16");
        Call("Navigation NavigationManager.DoMainAction edit_picture");
        Harness.Wait(1);
        Call("Navigation NavigationManager.DoMainAction");
        Harness.Wait(3);

        screen = Commands.Screen();
        Assert.Contains("STEP_SHOW_FULL_PROFILE/NameField: Samuel Rivers", screen);
        Assert.Contains("STEP_SHOW_FULL_PROFILE/Info/DescriptionField: Jackpots", screen);
        // Exactly these two profile requests, in this order: the photo upload address is fetched
        // before the fields are saved.
        Assert.Equal(new[] { "get_user_profile_photo_upload_url", "set_user_profile_fields" },
            Requests().Where(r => r.StartsWith("get_user_profile_photo") || r.StartsWith("set_user_profile")));
        // The JPEG the client PUT is what the server now serves at the profile's photo.
        using (var http = new HttpClient())
        {
            // The 2 by 2 size is only a starting value; LoadImage resizes the texture to the
            // decoded image, so 24 by 16 confirms that the uploaded photo is served back.
            var photo = new Texture2D(2, 2);
            Assert.True(photo.LoadImage(http.GetByteArrayAsync(Harness.Server.BaseUrl + "photos/photo-101-1.jpg").Result));
            Assert.Equal((24, 16), (photo.width, photo.height));
        }
        // The in-memory profile picture is the same 24 by 16 image, so it is not refetched at some
        // other size.
        Assert.Equal((24, 16), (User.ProfilePic.width, User.ProfilePic.height));
    }

    [Fact]
    public void AGuestSeesTheBasicProfile()
    {
        // With no stored token the start creates a guest.
        Harness.StartWithServer();
        Harness.Wait(5);
        Call("SocialButtons/Profile LobbySpecialItem.LoadProfile");
        string screen = Commands.Screen();
        Assert.Contains("STEP_SHOW_BASIC_PROFILE/CoinRewardField: 100,000", screen);
        Assert.DoesNotContain("STEP_SHOW_FULL_PROFILE", screen);
        // A guest's profile is built without any profile request to the server.
        Assert.DoesNotContain("get_user_profile", Requests());
    }

    [Fact]
    public void AFoundPlayerCanBeAddedAsAFriend()
    {
        Harness.StartSignedIn(Player);
        Harness.Wait(5);
        // A one-letter query matches widely; the expected list is sorted by name and leaves out
        // the signed-in player.
        Search("e");
        string screen = Commands.Screen();
        // Every other player whose name holds an "e" (social.json's, accounts.json's and the recent winners'), by name;
        // not the player (Sam Rivers) nor Ava Moss.
        Assert.Equal(new[] { "Alice W", "Ben Kole", "Cleo Park", "Dev Osei", "Elena F", "Eli Stone", "Greta F", "Ines K", "Robin Hale", "Sven M" },
            screen.Split('\n').Where(l => l.Contains("ResultContent/FriendBar(Clone)/Name: ")).Select(l => l.Substring(l.IndexOf(": ") + 2)));

        Search("eli");
        // "eli" leaves a single result, so this path names that result's bar.
        Call("ResultContent/FriendBar(Clone)/Name Button.Press");
        Harness.Wait(1);
        screen = Commands.Screen();
        Assert.Contains("STEP_SHOW_FRIEND_PROFILE/NameField: Eli Stone", screen);
        // A FRIEND label on the add button means the two are not friends yet.
        Assert.Contains("STEP_SHOW_FRIEND_PROFILE/ProfileObject/AddFriend/Text: FRIEND", screen);

        Call("STEP_SHOW_FRIEND_PROFILE/ProfileObject/AddFriend Button.Press");
        // PENDING shows before any wait, so the button changes before the server answers.
        Assert.Contains("STEP_SHOW_FRIEND_PROFILE/ProfileObject/PendingFriend/Text: PENDING", Commands.Screen());
        Harness.Wait(2);
        // Eli accepts every request: the player's refreshed profile lists Eli among the friends.
        Assert.True(HasFriend(Eli));
    }

    [Fact]
    public void TappingAPlayersPhotoShowsItFullScreen()
    {
        Harness.StartSignedIn(Player);
        Harness.Wait(5);
        Search("eli");
        Call("ResultContent/FriendBar(Clone)/Name Button.Press");
        Harness.Wait(1);
        Call("STEP_SHOW_FRIEND_PROFILE/ProfilePic Button.Press");
        Harness.Wait(1);
        string screen = Commands.Screen();
        Assert.Contains("ProfilePictureViewer/Parent/ViewerRoot/Name: Eli Stone", screen);
        // The player has no photo, so the viewer shows the default image at 100 by 100.
        Assert.Contains("ProfilePictureViewer/Parent/ViewerRoot/Outline/Frame/ProfilePicture: [image 100x100 DefaultProfileImage]", screen);
    }

    [Fact]
    public void RemovingAFriendAsksFirstAndTakesThePlayerOffTheirFriends()
    {
        Harness.StartSignedIn(Player);
        Harness.Wait(5);
        Search("ben");
        Call("ResultContent/FriendBar(Clone)/Name Button.Press");
        Harness.Wait(1);
        Call("STEP_SHOW_FRIEND_PROFILE/ProfileObject/AlreadyFriend Button.Press");
        // The confirmation is shown before anything is sent.
        Assert.Contains("YESNO/Title: Are you sure you want to remove Ben Kole as your friend ?", Commands.Screen());
        Call("DialogCanvas/YESNO PlainDialog.Accept");
        Harness.Wait(2);
        Assert.Contains("STEP_SHOW_FRIEND_PROFILE/ProfileObject/AddFriend/Text: FRIEND", Commands.Screen());

        // The tertiary action opens the viewed player's friend list, which no longer holds the
        // signed-in player.
        Call("Navigation NavigationManager.DoTertiaryAction");
        Harness.Wait(2);
        string screen = Commands.Screen();
        Assert.Contains("STEP_SHOW_ALL_FRIENDS/ScrollView/Viewport/Content/FriendBar(Clone)/Name: Ava Moss", screen);
        Assert.Contains("STEP_SHOW_ALL_FRIENDS/ScrollView/Viewport/Content/FriendBar(Clone)/Name: Dev Osei", screen);
        Assert.DoesNotContain("Name: Sam Rivers", screen);
    }

    [Fact]
    public void AGuestWhoTapsFriendIsSentToTheBasicProfile()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        Search("ava");
        Call("ResultContent/FriendBar(Clone)/Name Button.Press");
        Harness.Wait(1);
        // For a guest the add button leads to the basic profile, and no add_friend request is
        // sent.
        Call("STEP_SHOW_FRIEND_PROFILE/ProfileObject/AddFriend Button.Press");
        Harness.Wait(1);
        Assert.Contains("STEP_SHOW_BASIC_PROFILE/CoinRewardField", Commands.Screen());
        Assert.DoesNotContain("add_friend", Requests());
    }

    [Fact]
    public void AProfilePreviewShowsThePlayerAndAsksAGuestToCompleteTheProfileBeforeAddingThem()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        // Builds a leaderboard row for id 105 with only a short name and a rank and score, then
        // passes it to the preview as its "winner" parameter.
        var winner = new LeaderboardFriendInfo(JSON.Parse("{\"user_id\": 105, \"display_name\": \"Dev\", \"photo\": \"\", \"rank\": 3, \"score\": 500}"), "global");
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.PROFILE_PREVIEW, new Dictionary<string, object> { { "winner", winner } });
        Harness.Wait(1);
        // The server's profile replaces what the opener knew, but for the row's rank and score.
        Assert.All(new[] { "Name: Dev Osei", "Country: GH", "Gender: Male", "Description: Level grinder.", "Rank: 3", "Score: 500" },
            s => Assert.Contains("PROFILE_PREVIEW/" + s, Commands.Screen()));
        // A guest's add press swaps the preview for the complete-profile dialog and sends nothing.
        Call("PROFILE_PREVIEW/AddFriend Button.Press");
        string screen = Commands.Screen();
        Assert.Contains("COMPLETE_PROFILE/Title: You're registered with a guest account.", screen);
        Assert.DoesNotContain("PROFILE_PREVIEW", screen);
        Assert.DoesNotContain("add_friend", Requests());
    }

    [Fact]
    public void NotificationsLoadMoreAndFriendRequestsAreAcceptedOrIgnored()
    {
        Harness.StartSignedIn(Player);
        Harness.Wait(5);
        // The badge is raised at start and cleared as soon as the notifications are opened.
        Assert.True(User.FriendRequestPending);
        Call("SocialButtons/Notifications LobbySpecialItem.ShowNotifications");
        Harness.Wait(2);
        string screen = Commands.Screen();
        // The name line carries TextMeshPro rich-text font and size tags ahead of the message.
        Assert.Contains("NotifFeedContentRoot/SentYouAHeart(Clone)/Name: Ava Moss<font=\"Lato-Notif SDF\"><size=50>  sent you a heart!", screen);
        Assert.Contains("NotifFeedContentRoot/SentYouAHeart(Clone)/Time: 5m ago*", screen);
        Assert.Contains("NotifFeedContentRoot/ThankYouForPurchase(Clone)/Name: Thanks for your purchase! You have been awarded 50,000 Coins.", screen);
        Assert.Contains("NotifFeedContentRoot/LoadMore(Clone)/LoadMoreText: LOAD MORE", screen);
        Assert.Contains("FriendRequestContentRoot/FriendBar(Clone)/Name: Cleo Park", screen);
        Assert.Contains("FriendRequestContentRoot/FriendBar(Clone)/Name: Dev Osei", screen);
        Assert.False(User.FriendRequestPending);

        // Both presses use the same path, so they act on different bars; HasFriend(Cleo) below
        // shows that the accepted bar was Cleo's.
        Call("FriendRequestContentRoot/FriendBar(Clone)/AcceptButton Button.Press");
        Call("FriendRequestContentRoot/FriendBar(Clone)/IgnoreButton Button.Press");
        Harness.Wait(2);
        screen = Commands.Screen();
        Assert.Contains("FriendRequestContentRoot/FriendBar(Clone)/RequestText: ACCEPTED", screen);
        Assert.Contains("FriendRequestContentRoot/FriendBar(Clone)/RequestText: IGNORED", screen);
        Assert.True(HasFriend(Cleo));

        // The next page is appended below the first one.
        Call("NotifFeedContentRoot/LoadMore(Clone) NotifFeedData.LoadMore");
        Harness.Wait(2);
        screen = Commands.Screen();
        // The next page (the two oldest) goes below the first; they are older than the marks set on the first page.
        Assert.Contains("MultiSentYouAHeart(Clone)/Name: Ava Moss<font=\"Lato-Notif SDF\"><size=50>  & 1 others accepted your friend request", screen);
        Assert.Contains("NotifFeedContentRoot/SentYouAHeart(Clone)/Time: 3d ago", screen);
        Assert.Contains("NotifFeedContentRoot/ThankYouForPurchase(Clone)/Name: Thanks for your purchase! You have been awarded 50,000 Coins.", screen);

        // No request is left: the full list is empty.
        Call("Navigation NavigationManager.DoMainAction");
        Harness.Wait(2);
        Assert.DoesNotContain("STEP_SHOW_FRIEND_REQUESTS/FriendContentHolder/FriendBar", Commands.Screen());
    }

    [Fact]
    public void TheLastSeenMarksClearTheBadgeOnTheNextStart()
    {
        Harness.StartSignedIn(Player);
        Harness.Wait(5);
        Assert.True(User.FriendRequestPending);
        // Five notifications are counted at start.
        Assert.Equal(5, User.NotifCount);
        Call("SocialButtons/Notifications LobbySpecialItem.ShowNotifications");
        Harness.Wait(2);

        // keepServer restarts the client against the same server state, so the last-seen marks set
        // by opening the notifications survive: the count reads 0 and nothing is pending.
        Harness.StartSignedIn(Player, keepServer: true);
        Harness.Wait(5);
        Assert.False(User.FriendRequestPending);
        Assert.Equal(0, User.NotifCount);
    }

    [Fact]
    public void AFriendRequestAcceptedByTheOtherPlayerRaisesTheBadge()
    {
        Harness.StartSignedIn(Player);
        Harness.Wait(5);
        Call("SocialButtons/Notifications LobbySpecialItem.ShowNotifications");
        Harness.Wait(2);
        // After the secondary action the counters read zero and false, a clean baseline for the
        // rise below.
        Call("Navigation NavigationManager.DoSecondaryAction");
        Assert.Equal((0, false), (User.NotifCount, User.FriendRequestPending));

        // Eli accepts at once; the news comes back with the reply's game_user_changes.
        Search("eli");
        Call("ResultContent/FriendBar(Clone)/Name Button.Press");
        Harness.Wait(1);
        Call("STEP_SHOW_FRIEND_PROFILE/ProfileObject/AddFriend Button.Press");
        Harness.Wait(2);
        // The acceptance arrives inside the add_friend reply, taking the count from 0 to 1 and
        // setting the badge.
        Assert.Equal((1, true), (User.NotifCount, User.FriendRequestPending));
    }

    [Fact]
    public void InvitesAskFacebookForThePayloadAndTheShareTextCarriesTheReferralCode()
    {
        Harness.StartSignedIn(Player);
        Harness.Wait(5);
        Call("BottomNav BottomNavigator.GoToSocial");
        Harness.Wait(1);
        Call("Community(Clone) SocialNavigator.GotoInvite");
        Call("Community(Clone)/Invite InviteLobby.ShowInviteDialog");
        Harness.Wait(2);
        // Facebook is never logged in: the app request answers an error, which is logged; no invite is counted.
        List<string> requests = Requests();
        Assert.Contains("get_invite_payload", requests);
        // A mobile_log request appears after get_invite_payload in the request order.
        Assert.Contains("mobile_log", requests.Skip(requests.IndexOf("get_invite_payload")));
        Assert.DoesNotContain("facebook_invites_sent", requests);

        var logged = new List<string>();
        Application.LogCallback onLog = (text, stack, type) => logged.Add(text);
        // The handler is removed in finally so it cannot outlive this test.
        Application.logMessageReceived += onLog;
        try
        {
            Call("Community(Clone)/Invite InviteLobby.ShowNativeShare");
        }
        finally
        {
            Application.logMessageReceived -= onLog;
        }
        // The share text ends up in the Unity log, carrying the player's own referral code.
        Assert.Contains(logged, l => l.Contains("Come and play with me! Use my referral code SAMR2025"));
    }

    [Fact]
    public void AGuestIsAskedToCompleteTheProfileBeforeInviting()
    {
        Harness.StartWithServer();
        Harness.Wait(5);
        Call("BottomNav BottomNavigator.GoToSocial");
        Harness.Wait(1);
        Call("Community(Clone) SocialNavigator.GotoInvite");
        // A guest's invite page asks for a completed profile.
        Assert.Contains("Community(Clone)/Invite/CompleteProfileGO/Title: Complete your profile to invite friends", Commands.Screen());
        Call("Community(Clone)/Invite InviteLobby.ShowInviteDialog");
        Assert.Contains("YESNO/Title: You must have a full account to send invites.", Commands.Screen());
        Call("DialogCanvas/YESNO PlainDialog.Accept");
        Assert.Contains("STEP_SHOW_BASIC_PROFILE/CoinRewardField", Commands.Screen());
        Harness.Wait(1);
        // Accepting leads to the basic profile, and the invite payload is never requested.
        Assert.DoesNotContain("get_invite_payload", Requests());
    }

    [Fact]
    public void AReferralCodeShowsItsOwnerAndIsAppliedOnClose()
    {
        Harness.StartSignedIn(Player);
        Harness.Wait(5);
        Call("BottomNav BottomNavigator.GoToSocial");
        Harness.Wait(1);
        Call("Community(Clone) SocialNavigator.GotoInvite");
        // The player's own code shows on the invite page.
        Assert.Contains("Community(Clone)/Invite/InviteFriendsGO/ReferralCode: SAMR2025", Commands.Screen());

        Call("SocialButtons/Profile LobbySpecialItem.ShowSettings");
        Call("DialogCanvas/SETTINGS SettingsDialog.EnterReferralCode");
        // A mistyped code first: its error goes with the entry once a valid code's owner shows.
        Call("REDEEM_REFERRAL_CODE/CodeEntry/CodeField TMP_InputField.set_text AVAM777");
        // The first check uses a seven-character code and the second an eight-character one; only
        // the second finds its owner.
        Call("DialogCanvas/REDEEM_REFERRAL_CODE ReferralCode.Check");
        Harness.Wait(1);
        Call("REDEEM_REFERRAL_CODE/CodeEntry/CodeField TMP_InputField.set_text AVAM7777");
        Call("DialogCanvas/REDEEM_REFERRAL_CODE ReferralCode.Check");
        Harness.Wait(1);
        Assert.Contains("REDEEM_REFERRAL_CODE/CodeResults/ReferralFriend/Name: Ava Moss", Commands.Screen());
        // The earlier error text is gone once an owner shows.
        Assert.DoesNotContain("Invalid Code!", Commands.Screen());
        // Closing applies the found code: use_referral_code is sent and ReferralCodeUsed is set.
        Call("DialogCanvas/REDEEM_REFERRAL_CODE RedeemReferralCodeDialog.Close");
        Harness.Wait(1);
        Assert.Contains("ONE_BUTTON/Title: Referral Code applied! Check notifications for more details.", Commands.Screen());
        Assert.True(User.ReferralCodeUsed);
        Assert.Contains("use_referral_code", Requests());
    }

    [Fact]
    public void AnUnknownReferralCodeIsInvalidAndNothingIsAppliedOnClose()
    {
        Harness.StartSignedIn(Player);
        Harness.Wait(5);
        // Opened directly, without going through the settings.
        Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.REDEEM_REFERRAL_CODE);
        Call("REDEEM_REFERRAL_CODE/CodeEntry/CodeField TMP_InputField.set_text NOPE1234");
        Call("DialogCanvas/REDEEM_REFERRAL_CODE ReferralCode.Check");
        Harness.Wait(1);
        string screen = Commands.Screen();
        Assert.Contains("REDEEM_REFERRAL_CODE/CodeEntry/ErrorLabel: Invalid Code!", screen);
        Assert.DoesNotContain("ReferralFriend", screen);
        Call("DialogCanvas/REDEEM_REFERRAL_CODE RedeemReferralCodeDialog.Close");
        Harness.Wait(1);
        // With no valid code, closing shows no confirmation and sends nothing.
        Assert.DoesNotContain("ONE_BUTTON", Commands.Screen());
        Assert.False(User.ReferralCodeUsed);
        Assert.DoesNotContain("use_referral_code", Requests());
    }
}
