/*
 * Fills a compact profile dialog for another player, either from a leaderboard row passed as
 * "winner" or from a bare "user_id". It requests the full profile from the server, shows the row
 * data straight away, then rebuilds everything when the USER_PROFILE event arrives, enabling the
 * send-heart and friend controls. Relationship state picks which friend widget is visible, and the
 * full-profile button hands the user id to NavigationManager.
 */
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CommonExtensions;

public class ProfilePreviewDialog : GenericDialog
{
	public GameObject ChatButton;
	public GameObject SendHeartButton;
	public GameObject ViewAllProfile;
	public GameObject ButtonGroup;
	public GameObject Loading;

	public TMP_Text Description;
	public TMP_Text Gender;
	public TMP_Text Birthday;
	public TMP_Text Country;
	public GameObject Ranking;
	public TMP_Text Rank;
	public TMP_Text Score;

	public override void Close()
	{
		Singleton<DialogManager>.Instance.CloseDialog(this);
	}

	public override void Accept()
	{
	}

	public override void UpdateDialog(Dictionary<string, object> data)
	{
		SetData(data);

		// The same LeaderboardData component is filled first from the row and later from the
		// server reply, and is reused by the button handlers below.
		var fd = GetComponent<LeaderboardData>();

		if (data.ContainsKey("winner")) {

			LeaderboardFriendInfo friendInfo = (LeaderboardFriendInfo) data["winner"];
			// With a winner row, the row's data is shown at once while the full profile loads.
			Singleton<ApplicationManager>.Instance.API.GETFRIENDPROFILE(Constants.SOURCE.VIEW_PROFILE, friendInfo.UserId);
			
			SetProfile(fd, data, friendInfo);

		} else if (data.ContainsKey("user_id")) {
			
			Singleton<ApplicationManager>.Instance.API.GETFRIENDPROFILE(Constants.SOURCE.VIEW_PROFILE, (long) data["user_id"]);
			
		} 


		//Load Query Profile Data
		Singleton<ApplicationManager>.Instance.EvtQueue.SubscribeAndForget(Constants.EVENT_TYPE.USER_PROFILE, (o, ea) => {
			
			JSONNode item = (JSONNode)((EventQueueArgs)ea).Item.data;
			// Sending a heart needs both the server's can_send_gift flag and at least one heart
			// gifting credit.
			bool canSendGift = item["can_send_gift"].AsBool;

			fd.Info = new FriendInfo(item, false);
			SetRelationship(fd);
			int giftCredits = Singleton<ApplicationManager>.Instance.User.GetGiftingCredits(Constants.CURRENCY.HEARTS);
			
			if (SendHeartButton != null && SendHeartButton.HasButton()){

				var sendHeartButton = SendHeartButton.GetComponent<Button>();
				var sendHeartText = SendHeartButton.GetComponentInChildren<TMP_Text>();

				sendHeartButton.interactable = canSendGift && giftCredits > 0;

				if (canSendGift && giftCredits > 0){

					// Listeners are cleared first so repeated profile replies do not stack extra
					// send handlers.
					sendHeartButton.onClick.RemoveAllListeners();

					sendHeartButton.onClick.AddListener(() => {
						
						if (!String.IsNullOrEmpty(fd.Info.UserId.ToString())){
							
							List<Int64> users = new List<long>();
							users.Add(Convert.ToInt64(fd.Info.UserId));
							Singleton<ApplicationManager>.Instance.API.SENDUSERTOUSERGIFT(users, Constants.CURRENCY.HEARTS);
							// The button is disabled and relabelled right after the request, so
							// one click sends one gift.
							sendHeartButton.interactable = false;
							sendHeartText.text = "SENT";
						}
					});
				}
			}

			Loading.SetActive(false);
			ButtonGroup.SetActive(true);
			// A leaderboard row's preview keeps the row's rank and score.
			LeaderboardFriendInfo info = new LeaderboardFriendInfo(fd.Info);
			if (data.ContainsKey("winner")) {
				info.Rank = ((LeaderboardFriendInfo) data["winner"]).Rank;
				info.Score = ((LeaderboardFriendInfo) data["winner"]).Score;
			}
			SetProfile(fd, data, info);
			SetProfileOtherInfo(fd.Info);
		});

		//Disable chat button since view profile is a preview of the user

		if (ChatButton != null && ChatButton.HasButton())
			ChatButton.GetComponent<Button>().interactable = false;

		if (SendHeartButton != null && SendHeartButton.HasButton())
			SendHeartButton.GetComponent<Button>().interactable = false;

		Button profilePicButton = fd.ProfilePic.GetComponent<Button>();

		if (profilePicButton)
		{
			profilePicButton.onClick.RemoveAllListeners();
			// Opens the viewer with whatever texture the picture holds when clicked, so it shows
			// the photo once it has loaded.
			profilePicButton.onClick.AddListener(() =>
			{
				Singleton<ProfilePictureViewer>.Instance.ShowPicture(fd.ProfilePic.GetComponent<RawImage>().texture, fd.Info.DisplayName, fd.ProfilePic.transform);
			});
		}
	}

	/// <summary>
	/// Does nothing when the dialog has no LeaderboardData; otherwise sets base data with 0 as the
	/// second argument, refreshes the relationship widgets, takes a passed picture texture or
	/// downloads the photo, and passes the score twice to SetRankAndScore.
	/// </summary>
	private void SetProfile (LeaderboardData fd, Dictionary<string, object> data, LeaderboardFriendInfo friendInfo) { 


		if (fd) {

			((FriendData)fd).SetData((FriendInfo)friendInfo, 0);

			SetRelationship(fd);

			if (data.ContainsKey("winner_profile_pic")) {

				fd.ProfilePic.GetComponent<RawImage>().texture = ((RawImage) data["winner_profile_pic"]).texture;

			} else {

				fd.DownloadPhoto();
			}

			fd.SetRankAndScore(friendInfo.Rank, friendInfo.Score, friendInfo.Score);

		}

	}

	/// <summary>
	/// All three friend widgets are hidden first, and none is shown when Relationship is empty.
	/// Both pending states share one widget. Any other value shows add-friend, or hides the
	/// send-heart button when the profile is the current user's.
	/// </summary>
	private void SetRelationship(FriendData fd)
	{
		if (fd == null)
		{
			return;
		}

		fd.AddFriend.SetActive(false);
		fd.AlreadyFriend.SetActive(false);
		fd.PendingFriend.SetActive(false);


		if (!string.IsNullOrEmpty(fd.Info.Relationship))
		{
			switch (fd.Info.Relationship)
			{
				case "friends":
					{
						fd.AlreadyFriend.SetActive(true);
						break;
					}
				case "pending_other":
				case "pending_self":
					{
						fd.PendingFriend.SetActive(true);
						break;
					}
				default:
					{
						if (fd.Info.UserId == Singleton<ApplicationManager>.Instance.User.UserId)
						{
							if (SendHeartButton)
							{
								SendHeartButton.gameObject.SetActive(false);
							}
						}
						else
						{
							fd.AddFriend.SetActive(true);
							var addFriendButton = fd.AddFriend.GetComponent<Button>();

							if (addFriendButton)
							{
								addFriendButton.onClick.RemoveAllListeners();

								// Guest users are sent to complete their profile instead of
								// sending a request.
								if (Singleton<ApplicationManager>.Instance.User.isBasicUser())
								{
									addFriendButton.onClick.AddListener(delegate
									{
										// Show Prompt "You're registered with a guest account. To interact with your fellow players, please complete your profile."
										Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.COMPLETE_PROFILE);
										Close();
									});
								}
								else
								{
									addFriendButton.onClick.AddListener(delegate {
										Singleton<ApplicationManager>.Instance.API.ADDFRIEND(fd.Info.UserId, Constants.SOURCE.RECENT_WINNERS);
										// The widget switches to pending right away without
										// waiting for the server, and the user's own profile is
										// requested again.
										fd.AddFriend.SetActive(false);
										fd.PendingFriend.SetActive(true);
										Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.RECENT_WINNERS);
									});
								}
							}
						}

						break;
					}

			}
		}
	}

	/// <summary>
	/// Show the profile dialog
	/// </summary>
	public void ViewFullProfile()
	{
		// All dialogs are closed before the id is pushed, so the full profile opens on its own.
		Singleton<DialogManager>.Instance.ForceCloseAllDialogs("profile_preview_to_full_profile");

		var fd = GetComponent<FriendData>();
		if (fd)
		{
			Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Push(fd.Info.UserId);
			Singleton<NavigationManager>.Instance.ShowProfile(false, true);
		}
	}

	public void SetProfileOtherInfo(FriendInfo info)
	{
		Description.SetTextEx(info.Description);
		Gender.text = info.Gender.ToFirstLetterUpper();
		Country.text = info.Country.ToUpper();
		// The birthday text is set only when both day and month are nonzero; otherwise it keeps
		// its previous value.
		if (info.Birthday != 0 && info.Birthmonth != 0)
		{
			Birthday.text = info.Birthmonth.GetFriendlyMonthName() + " " + info.Birthday;
		}
	}
}
