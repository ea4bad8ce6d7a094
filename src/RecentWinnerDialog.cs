/*
 * Shows a recent winner's profile card. UpdateDialog fills in the picture, win multiple, payout,
 * machine poster and time since the win, and requests the winner's profile from the server. The
 * reply arrives as a USER_PROFILE event. _updateProfile uses it to set the friend relationship,
 * enable sending a heart, and swap the loading indicator for the buttons. The subscription lasts
 * from OnEnable to OnDisable, so replies are handled only while the dialog is active.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Pathfinding.Serialization.JsonFx;
using CommonExtensions;
using UnityEngine;
using UnityEngine.UI;

public class RecentWinnerDialog : GenericDialog
{
	public GameObject ChatButton;
	public GameObject SendHeartButton;
	public GameObject Poster;
	public GameObject BetAmount;
	public GameObject WinAmount;
	public GameObject Time;
	public GameObject ViewAllProfile;
	public GameObject ButtonGroup;
	public GameObject Loading;

	public override void Close()
	{
		Singleton<DialogManager>.Instance.CloseDialog(this);
	}

	public override void Accept()
	{ }

	void OnEnable()
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.USER_PROFILE, this._updateProfile);        
	}

	void OnDisable()
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.USER_PROFILE, this._updateProfile);
	}

	void _updateProfile(object sender, EventArgs i)
	{
		FriendData fd = this.GetComponent<FriendData>();
		JSONNode data = ((EventQueueArgs)i).Item.data;
		// Only the winner's profile is this dialog's: adding a friend refreshes the player's own
		// profile, which must not reset the winner's relationship.
		if (data["user_id"].AsInt64 != fd.Info.UserId)
		{
			return;
		}
		
		// Sending needs both the server's permission and at least one heart in the player's
		// gifting balance.
		bool canSend = data["can_send_gift"].AsBool;

		fd.Info.Relationship = CommonExtensions.CommonExtensions.sanitizeJSON(data["relationship"]);
		this.SetRelationship(fd);
		int totalHearts = Singleton<ApplicationManager>.Instance.User.GetGiftingCredits(Constants.CURRENCY.HEARTS);
		
		if (SendHeartButton != null  && SendHeartButton.HasButton())
		{
			Button button = SendHeartButton.GetComponent<Button>();
			TMP_Text text = SendHeartButton.GetComponentInChildren<TMP_Text>();
			button.interactable = canSend && totalHearts > 0;
			if (canSend && totalHearts > 0)
			{
				button.onClick.RemoveAllListeners();
				// Sends one heart to this winner only, then disables the button and shows SENT.
				button.onClick.AddListener(() => 
				{
					if (!string.IsNullOrEmpty(fd.Info.UserId.ToString()))
					{
						List<long> target = new List<long>();
						target.Add(Convert.ToInt64(fd.Info.UserId));
						Singleton<ApplicationManager>.Instance.API.SENDUSERTOUSERGIFT(target, Constants.CURRENCY.HEARTS);
						button.interactable = false;
						text.text = "SENT";
					}
				});
			}
		}

		// The buttons appear only after the profile reply is handled; until then Loading stays
		// visible.
		Loading.SetActive(false);
		ButtonGroup.SetActive(true);
	}

	public override void UpdateDialog(Dictionary<string, object> data)
	{
		SetData(data);
		RecentWinnerInfo rwinner = (RecentWinnerInfo) data["winner"];
		FriendData fd = this.GetComponent<FriendData>();
		// The reply to this request is handled by _updateProfile.
		Singleton<ApplicationManager>.Instance.API.GETFRIENDPROFILE(Constants.SOURCE.VIEW_PROFILE, rwinner.UserId);
		
		
		if(fd)
		{
			fd.SetData(rwinner, 0);
			SetRelationship(fd);
			fd.ProfilePic.GetComponent<RawImage>().texture = ((RawImage)data["winner_profile_pic"]).texture;
		}
		
		// Chat and heart start disabled; only the heart is enabled later, by _updateProfile.
		if (ChatButton != null  && ChatButton.HasButton())
		{
			Button button = ChatButton.GetComponent<Button>();
			button.interactable = false;
		}

		if (SendHeartButton != null  && SendHeartButton.HasButton())
		{
			Button button = SendHeartButton.GetComponent<Button>();
			button.interactable = false;
		}

		// The win multiple is rounded: a payout of 2500 on a wager of 100 reads "25x" before the
		// localized bet text.
		double multi = Math.Round(((double)rwinner.Payout / rwinner.Wager));
		string r =  Localization.GetLocString("RECENT_WINNER_BET", true, false);
		BetAmount.GetComponent<TMP_Text>().text = string.Format("{0}x {1}", multi,r);

		WinAmount.GetComponent<TMP_Text>().text = Localization.GetFormattedNumber(Convert.ToInt64(rwinner.Payout));
		
		Machine machineToBet = rwinner.Machine;
		if(machineToBet != Machines.Invalid)
		{
			LobbyLayoutItem litem = Singleton<LobbyData>.Instance.GetLobbyItem(machineToBet, LobbyLayoutItem.ITEM_TYPE.MACHINE_ITEM);
			if(litem != null)
			{ 
				Singleton<DialogManager>.Instance.StartCoroutine(
					litem.downloadImages((done, cached) =>
					{
						Poster.GetComponent<RawImage>().texture = litem.GetTexture();
						Poster.GetComponent<RectTransform>().localScale = Vector3.one;
					},rwinner.Machine));

				// The time since the win uses the largest whole unit that fits: 90 minutes has
				// TotalHours 1.5, which rounds to 2 hours.
				DateTime convertedDate = CommonExtensions.CommonExtensions.FromUnixTime(Convert.ToInt64(rwinner.WinTimestamp));
				TimeSpan span = Constants.GetWhiskyTime() - convertedDate;	
				if (span.TotalDays >= 1)
				{
					Time.GetComponent<TMP_Text>().text = string.Format("{0} {1} ago", Math.Round(span.TotalDays), Localization.SinglePlural("day", Math.Round(span.TotalDays)));
				}
				else if (span.TotalHours >= 1)
				{
					Time.GetComponent<TMP_Text>().text = string.Format("{0} {1} ago", Math.Round(span.TotalHours), Localization.SinglePlural("hour", Math.Round(span.TotalHours)));
				}
				else
				{
					Time.GetComponent<TMP_Text>().text = string.Format("{0} {1} ago", Math.Round(span.TotalMinutes), Localization.SinglePlural("min", Math.Round(span.TotalMinutes)));
				}
			}
			else
			{
				Poster.GetComponent<RawImage>().enabled = false;
				Logger.Warn("No lobby item for " + machineToBet);
				// This return also skips the profile-picture button setup below.
				return;
			}
		}

		var ProfileButton = fd.ProfilePic.GetComponent<Button>();
		if (ProfileButton)
		{
			ProfileButton.onClick.RemoveAllListeners();
			ProfileButton.onClick.AddListener(() =>
			{
				Singleton<ProfilePictureViewer>.Instance.ShowPicture(fd.ProfilePic.GetComponent<RawImage>().texture, fd.Info.DisplayName, fd.ProfilePic.transform);
			});
		}
	}

	/// <summary>
	/// All three relationship markers are hidden first, so at most one ends up shown.
	/// </summary>
	void SetRelationship(FriendData fd)
	{
		fd.AddFriend.SetActive(false);
		fd.AlreadyFriend.SetActive(false);
		fd.PendingFriend.SetActive(false);
		if (!string.IsNullOrEmpty(fd.Info.Relationship))
		{
			switch(fd.Info.Relationship)
			{
				case "friends":
					fd.AlreadyFriend.SetActive(true);
					break;
				case "pending_other":
				case "pending_self":
					fd.PendingFriend.SetActive(true);
					break;
				default:
					// Any other relationship on the player's own card hides the heart button and
					// shows no add-friend control.
					if (fd.Info.UserId == Singleton<ApplicationManager>.Instance.User.UserId)
					{
						if(this.SendHeartButton)
						{
							this.SendHeartButton.gameObject.SetActive(false);
						}
						return;
					}
					fd.AddFriend.SetActive(true);
					Button button = fd.AddFriend.GetComponent<Button>();
					button.onClick.RemoveAllListeners();
					// Basic users are sent to complete their profile instead of adding a friend.
					if (Singleton<ApplicationManager>.Instance.User.isBasicUser())
					{
						button.onClick.AddListener(() =>
						{
							Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.COMPLETE_PROFILE, null, null, null);
							Close();
						});
					}
					else
					{
						button.onClick.AddListener(() =>
						{
							Singleton<ApplicationManager>.Instance.API.ADDFRIEND(fd.Info.UserId, Constants.SOURCE.RECENT_WINNERS);
							// Shows pending straight away, then refreshes the player's own
							// profile.
							fd.AddFriend.SetActive(false);
							fd.PendingFriend.SetActive(true);
							Singleton<ApplicationManager>.Instance.API.GETUSERPROFILE(Constants.SOURCE.RECENT_WINNERS);
						});
					}
					break;
			}
		}
	}

	public void ViewFullProfile()
	{
		Close();
		FriendData fd = this.GetComponent<FriendData>();
		if (fd)
		{
			// Pushes the winner's id so the profile view knows whose profile to open.
			Singleton<NavigationManager>.Instance.UserData.ViewProfileUserIdStack.Push(fd.Info.UserId);
			Singleton<NavigationManager>.Instance.ShowProfile(false, true);
		}
	}
}
