/*
 * Holds the signed-in player's profile, wallet, notification counters and feature data, and raises
 * PropertyChanged when profile properties change. The Update* handlers take an EventQueueArgs
 * payload: with setOrUpdate true they read from data.session and replace the stored section, and
 * with false they read the section from the top level of data. SetUserData copies the profile
 * fields and starts a coroutine for the photo, which downloadPhoto fetches. The friend-request and
 * notification handlers share the counters, LastSeenNotifTimestamp and FriendRequestPending, so
 * the order they run in affects the final values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

[Serializable]
public class UserData : INotifyPropertyChanged
{
	/// <summary>
	/// Level and XP are read-only in effect: their setters store nothing, and only Set and the
	/// constructor write the backing fields.
	/// </summary>
	public struct ExperienceLevel
	{
		private long level;

		public long Level
		{
			get
			{
				return level;
			}
			set
			{
			}
		}

		private long xp;

		public long XP
		{
			get
			{
				return xp;
			}
			set
			{
			}
		}

		public void Set(long level, long xp)
		{
			this.level = level;
			this.xp = xp;
		}

		public ExperienceLevel(int level, int xp)
		{
			this.level = level;
			this.xp = xp;
		}
	}

	public struct Gifting
	{
		public int Count;

		public int UsedCount;

		/// <summary>
		/// Reads the counts, and also passes exchange_states to the application's Heart handler, so
		/// each construction has that side effect.
		/// </summary>
		public Gifting(JSONNode node)
		{
			Count = node["count"].AsInt;
			UsedCount = node["used_count"].AsInt;
			Singleton<ApplicationManager>.Instance.Heart.HandleExchangeState(node["exchange_states"].AsArray);
		}
	}

	public enum USER_TYPE
	{
		BASIC = 0,
		FULL = 1
	}

	public USER_TYPE Type;

	public long UserId;

	public string Token = string.Empty;

	public string FullToken = string.Empty;

	private bool _friendRequestPending;

	public int FriendRequestCount;

	public int NotifCount;

	public long LastSeenNotifTimestamp = -1L;

	private string _firstName = string.Empty;

	private string _lastName = string.Empty;

	private string _email = string.Empty;

	private string _birthday = string.Empty;

	private string _birthMonth = string.Empty;

	private string _birthYear = string.Empty;

	public string JoinedYear = string.Empty;

	public string JoinedMonth = string.Empty;

	public string Description = string.Empty;

	private Texture2D _pic;

	public bool PicUpdatedByFB;

	public bool PicUpdatedLocally;

	private string _countryCode;

	private string _gender = string.Empty;

	public Dictionary<Constants.CURRENCY, long> Wallet = new Dictionary<Constants.CURRENCY, long>();

	public List<FriendData> InitialFriends;

	public UserData.ExperienceLevel CurrentXPLevel = new UserData.ExperienceLevel(0, 0);

	public UserData.ExperienceLevel NextXPLevel = new UserData.ExperienceLevel(0, 0);

	public long XP;

	public JSONArray FriendsNode;

	public FTUEData FTUEUserData;

	public DailyCompManager DailyComp = new DailyCompManager();

	public TimedIntervalBonusManager TimedBonuses = new TimedIntervalBonusManager();

	public W2EData W2E;

	public AdPlacementData AdData;

	public QuestData Quests;

	public BoostsData Boosts;

	public TournamentData Tournament;

	public string ReferralCode = string.Empty;

	public bool ReferralCodeUsed;

	public Dictionary<Constants.CURRENCY, Gifting> GiftingData = new Dictionary<Constants.CURRENCY, Gifting>();

	public bool FriendRequestPending
	{
		get
		{
			return _friendRequestPending;
		}
		// Setting false also zeroes FriendRequestCount. The event fires on every assignment, even
		// when the value does not change.
		set
		{
			_friendRequestPending = value;
			if (!value)
			{
				FriendRequestCount = 0;
			}
			OnPropertyChanged("FriendRequestPending");
		}
	}

	public string FirstName
	{
		get
		{
			return _firstName;
		}
		set
		{
			_firstName = value;
			OnPropertyChanged("FirstName");
		}
	}

	public string LastName
	{
		get
		{
			return _lastName;
		}
		set
		{
			_lastName = value;
			OnPropertyChanged("LastName");
		}
	}

	public string Email
	{
		get
		{
			return _email;
		}
		set
		{
			_email = value;
			OnPropertyChanged("Email");
		}
	}

	public string Birthday
	{
		get
		{
			return _birthday;
		}
		set
		{
			_birthday = value;
			OnPropertyChanged("Birthday");
		}
	}

	public string BirthMonth
	{
		get
		{
			return _birthMonth;
		}
		set
		{
			_birthMonth = value;
			OnPropertyChanged("BirthMonth");
		}
	}

	public string BirthYear
	{
		get
		{
			return _birthYear;
		}
		set
		{
			_birthYear = value;
			OnPropertyChanged("BirthYear");
		}
	}

	public Texture2D ProfilePic
	{
		get
		{
			return _pic;
		}
		set
		{
			_pic = value;
			OnPropertyChanged("ProfilePic");
		}
	}

	public string CountryCode
	{
		get
		{
			return _countryCode;
		}
		set
		{
			_countryCode = value;
			OnPropertyChanged("CountryCode");
		}
	}

	public string Gender
	{
		get
		{
			return _gender;
		}
		set
		{
			_gender = value;
			OnPropertyChanged("Gender");
		}
	}

	public bool IsFTUEAvailable
	{
		get
		{
			return FTUEUserData != null && FTUEUserData.IsAvailable;
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// Assigning through the properties sets all eight text fields to empty, including CountryCode,
	/// which has no initializer. Each assignment also raises PropertyChanged, but no handler can be
	/// attached yet.
	/// </summary>
	public UserData()
	{
		FirstName = "";
		LastName = "";
		Email = "";
		Birthday = "";
		BirthMonth = "";
		BirthYear = "";
		Gender = "";
		CountryCode = "";
	}

	protected void OnPropertyChanged(string name)
	{
		// Copying the delegate to a local first means a handler removed between the null check and
		// the call cannot cause a null invocation.
		PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
		if (propertyChanged != null)
		{
			propertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}

	/// <summary>
	/// Reads the Type of the application's current User, not this instance's Type field.
	/// </summary>
	public bool isBasicUser()
	{
		return Singleton<ApplicationManager>.Instance.User.Type == USER_TYPE.BASIC;
	}

	public bool isFullUser()
	{
		return !isBasicUser();
	}

	/// <summary>
	/// Returns 0 for any currency with no gifting entry.
	/// </summary>
	public int GetGiftingCredits(Constants.CURRENCY cr)
	{
		if (GiftingData.ContainsKey(cr))
		{
			return GiftingData[cr].Count;
		}
		return 0;
	}

	/// <summary>
	/// Clears both counters, so a friend-request update also zeroes NotifCount, and a notification
	/// update zeroes FriendRequestCount.
	/// </summary>
	public void ResetNotifs()
	{
		FriendRequestCount = 0;
		NotifCount = 0;
	}

	/// <summary>
	/// Counts recent requests newer than last_seen. For example, with last_seen 1000 and timestamps
	/// 900, 1500 and 2000, the count is 2 and pending is true. Counters are reset only when the
	/// list is non-empty, so an empty or missing list leaves the earlier counts in place.
	/// </summary>
	public void UpdateFriendRequest(object sender, EventArgs i, bool setOrUpdate = true)
	{
		JSONNode data = (i as EventQueueArgs).Item.data;
		JSONNode friendRequests = ((!setOrUpdate) ? data["friend_requests"] : data["data"]["session"]["friend_requests"]);
		if (friendRequests == null || friendRequests.AsObject == null)
		{
			return;
		}
		bool pending = false;
		long lastSeen = friendRequests["last_seen"].AsInt64;
		LastSeenNotifTimestamp = lastSeen;
		if (friendRequests["recent_requests"] != null)
		{
			JSONArray recentRequests = friendRequests["recent_requests"].AsArray;
			if (recentRequests.Count > 0)
			{
				ResetNotifs();
				for (int j = 0; j < recentRequests.Count; j++)
				{
					if (recentRequests[j]["last_updated_milli_ts"].AsInt64 > lastSeen)
					{
						pending = true;
						FriendRequestCount++;
					}
				}
			}
		}
		// The OR means this handler can set the flag but never clear it, and the assignment always
		// goes through the setter's event.
		FriendRequestPending |= pending;
		Logger.Info("Friend Requests Pending: " + pending);
		Logger.Info("Friend Requests So far: " + FriendRequestCount);
	}

	/// <summary>
	/// Follows the same pattern as UpdateFriendRequest, but pending starts true when either counter
	/// is already non-zero. It is evaluated before ResetNotifs, so it can stay true even after a
	/// non-empty list zeroes both counts.
	/// </summary>
	public void NotifPending(object sender, EventArgs i, bool setOrUpdate = true)
	{
		JSONNode data = (i as EventQueueArgs).Item.data;
		JSONNode notifs = ((!setOrUpdate) ? data["notifications"] : data["data"]["session"]["notifications"]);
		if (notifs == null || notifs.AsObject == null)
		{
			return;
		}
		bool pending = NotifCount > 0 || FriendRequestCount > 0;
		long lastSeen = notifs["last_seen"].AsInt64;
		// Both handlers write this field, so whichever runs last decides the stored timestamp.
		LastSeenNotifTimestamp = lastSeen;
		if (notifs["notifications"] != null)
		{
			JSONArray notifications = notifs["notifications"].AsArray;
			if (notifications.Count > 0)
			{
				ResetNotifs();
				for (int j = 0; j < notifications.Count; j++)
				{
					if (notifications[j]["last_updated_milli_ts"].AsInt64 > lastSeen)
					{
						pending = true;
						NotifCount++;
					}
				}
			}
		}
		FriendRequestPending |= pending;
		Logger.Info("Notifs Pending: " + pending);
		Logger.Info("Notifs So far: " + NotifCount);
	}

	public void UpdateGifting(object sender, EventArgs i, bool setOrUpdate = true)
	{
		JSONNode data = (i as EventQueueArgs).Item.data;
		JSONNode gifting = ((!setOrUpdate) ? data["gifting"] : data["data"]["session"]["gifting"]);
		if (gifting == null || gifting.AsObject == null)
		{
			return;
		}
		// Each currency is parsed separately, so a key that fails only logs warnings and the rest
		// are still stored. Currencies absent from the payload keep their previous entries.
		foreach (KeyValuePair<string, JSONNode> item in gifting.AsObject)
		{
			try
			{
				Constants.CURRENCY currency = Constants.ParseCurrency(item.Key);
				GiftingData[currency] = new Gifting(item.Value);
				Logger.Info(string.Format("Gifting: {0} Count: {1} Used Count: {2}", currency.ToString(), GiftingData[currency].Count, GiftingData[currency].UsedCount));
			}
			catch (Exception ex)
			{
				Logger.Warn(ex.Message);
				Logger.Warn(item.Key + " not found");
			}
		}
	}

	public void UpdateFTUEData(object sender, EventArgs i, bool setOrUpdate = true)
	{
		JSONNode data = (i as EventQueueArgs).Item.data;
		JSONNode ftue = ((!setOrUpdate) ? data["ftue"] : data["data"]["session"]["ftue"]);
		// A missing section clears FTUEUserData only on a full set. An update without ftue keeps
		// the previous data.
		if (ftue == null || ftue.AsObject == null)
		{
			if (setOrUpdate)
			{
				FTUEUserData = null;
				Logger.Warn("No Ftue Info");
			}
		}
		else
		{
			FTUEUserData = new FTUEData(ftue);
		}
	}

	public void ResetFTUE()
	{
		FTUEUserData = null;
	}

	public void UpdateW2EData(object sender, EventArgs i, bool setOrUpdate = true)
	{
		JSONNode data = (i as EventQueueArgs).Item.data;
		JSONNode w2e = ((!setOrUpdate) ? data["w2e"] : data["data"]["session"]["w2e"]);
		if (w2e == null || w2e.AsObject == null)
		{
			if (setOrUpdate)
			{
				W2E = null;
				Logger.Warn("No W2E Info");
			}
		}
		else
		{
			// The whole event is passed to W2EData, which reads its own section from it.
			W2E = new W2EData(sender, i, setOrUpdate);
		}
	}

	public void UpdateAdPlacementData(object sender, EventArgs i, bool setOrUpdate = true)
	{
		JSONNode data = (i as EventQueueArgs).Item.data;
		JSONNode adPlacements = ((!setOrUpdate) ? data["ad_placements"] : data["data"]["session"]["ad_placements"]);
		// Only null is checked here, not AsObject, so any non-null node builds new placement data.
		if (adPlacements == null)
		{
			if (setOrUpdate)
			{
				AdData = null;
				Logger.Warn("No Ad placement Info");
			}
		}
		else
		{
			AdData = new AdPlacementData(sender, i, setOrUpdate);
		}
	}

	public void UpdateBoostsData(object sender, EventArgs i, bool setOrUpdate = true)
	{
		JSONNode data = (i as EventQueueArgs).Item.data;
		JSONNode boosts = ((!setOrUpdate) ? data["boosts"] : data["data"]["session"]["boosts"]);
		if (boosts == null || boosts.AsObject == null)
		{
			if (setOrUpdate)
			{
				// A full set with no boosts section stores an empty BoostsData instead of null.
				Boosts = new BoostsData();
				Logger.Warn("No Boosts Info");
			}
		}
		else
		{
			Boosts = new BoostsData(sender, i, setOrUpdate);
		}
	}

	public void UpdateTournamentData(object sender, EventArgs i, bool setOrUpdate = true)
	{
		JSONNode data = (i as EventQueueArgs).Item.data;
		JSONNode tournaments = ((!setOrUpdate) ? data["tournaments"] : data["data"]["session"]["tournaments"]);
		if (tournaments == null || tournaments.AsObject == null)
		{
			if (setOrUpdate)
			{
				// A full set still builds TournamentData from the event even when the section is
				// missing.
				Tournament = new TournamentData(sender, i, setOrUpdate);
				Logger.Warn("No Tournament Info");
			}
		}
		else if (setOrUpdate)
		{
			Tournament = new TournamentData(sender, i, setOrUpdate);
		}
		else
		{
			// The update path changes the existing object in place, so a full set must have
			// created Tournament first.
			Tournament.UpdateData(sender, i, false);
		}
	}

	public void UpdateQuestsData(object sender, EventArgs i, bool setOrUpdate = true)
	{
		JSONNode data = (i as EventQueueArgs).Item.data;
		// In update mode the whole data node is treated as the quests array, not a named field.
		JSONNode quests = ((!setOrUpdate) ? data : data["data"]["session"]["quests"]);
		if (quests == null || quests.AsArray == null)
		{
			if (setOrUpdate)
			{
				Quests = new QuestData(sender, i, setOrUpdate);
			}
			// This warning is logged in both modes, but only a full set rebuilds Quests when the
			// array is missing.
			Logger.Warn("No quests Info");
		}
		else if (setOrUpdate)
		{
			Quests = new QuestData(sender, i, setOrUpdate);
		}
		else
		{
			// As with tournaments, this relies on Quests having been built by an earlier full set.
			Quests.UpdateData(sender, i, false);
		}
	}

	public void SetUserData(JSONNode response)
	{
		// Nothing is applied while a migration is pending, so the profile keeps its current
		// values.
		if (Singleton<ApplicationManager>.Instance.NavMan.UserData.MigrationPending)
		{
			return;
		}
		string text = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["photo"]);
		if (text != null && !string.IsNullOrEmpty(text))
		{
			// UserData has no coroutine runner of its own, so the download runs on
			// ApplicationManager.
			Singleton<ApplicationManager>.Instance.StartCoroutine(downloadPhoto(text));
		}
		Gender = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["gender"]);
		Logger.Info("Gender: " + Gender);
		Birthday = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["birth_day"]);
		Logger.Info("BirthDay: " + Birthday);
		BirthMonth = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["birth_month"]);
		Logger.Info("BirthMonth: " + BirthMonth);
		BirthYear = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["birth_year"]);
		Logger.Info("BirthYear: " + BirthYear);
		CountryCode = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["country"]);
		Logger.Info("Country: " + CountryCode);
		Description = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["description"]);
		Logger.Info("Description: " + Description);
		JoinedMonth = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["joined_month"]);
		Logger.Info("JoinedMonth: " + JoinedMonth);
		JoinedYear = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["joined_year"]);
		Logger.Info("JoinedYear: " + JoinedYear);
		FirstName = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["first_name"]);
		Logger.Info("FirstName: " + FirstName);
		LastName = CommonExtensions.CommonExtensions.sanitizeJSON(response["user_profile"]["last_name"]);
		Logger.Info("LastName: " + LastName);
		// Stored as the raw array for later use. Count is logged straight away.
		FriendsNode = response["friends"].AsArray;
		Logger.Info("Friends: " + FriendsNode.Count);
	}

	/// <summary>
	/// Writes to the application's current User, not necessarily this instance.
	/// </summary>
	public IEnumerator downloadPhoto(string url)
	{
		Logger.Info("Downloading self pic from " + url);
		// When no picture exists yet, the default avatar is shown until the download finishes, or
		// permanently if it fails.
		if (Singleton<ApplicationManager>.Instance.User.ProfilePic == null && (bool)Singleton<ApplicationManager>.Instance.Lobby.DefaultAvatarTex)
		{
			Singleton<ApplicationManager>.Instance.User.ProfilePic = Singleton<ApplicationManager>.Instance.Lobby.DefaultAvatarTex;
		}
		if (string.IsNullOrEmpty(url))
		{
			yield break;
		}
		WaitForCallback<ImageDownloadQueue.Result> wc = Singleton<ImageDownloadQueue>.Instance.Coroutine(url);
		yield return wc;
		// The URL check ensures the picture is used only when the result matches the URL this call
		// requested. A failed download leaves the current picture unchanged.
		if (wc.Result != null && wc.Result.URL == url && wc.Result.IsSuccess)
		{
			Singleton<ApplicationManager>.Instance.User.ProfilePic = wc.Result.CreateTextureFromReceivedData();
		}
	}
}
