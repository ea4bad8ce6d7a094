// Stand-in for the game server's social state: the players of data/social.json (the player's own full account and
// a few others), their profiles, friends, friend requests, notifications, referral codes and uploaded photos.
using System.Text;
using System.Text.Json.Nodes;

namespace GameServerStandIn;

/// <summary>A friend request waiting for its receiver's answer.</summary>
public sealed class FriendRequest
{
    public long From;
    public long Ms;
}

/// <summary>One entry of a player's notification feed.</summary>
public sealed class Notification
{
    public string Key;
    public string FeedType;
    public long Subject;
    public int SubjectCount;
    public string PackageKey = "";
    public long SpinCount;
    public string TournamentType = "";
    public long Ms;
}

public sealed partial class User
{
    public string Gender = "";
    public string Country = "";
    public string Description = "";
    public string Photo = "";
    public long BirthDay;
    public long BirthMonth;
    public long BirthYear;
    public bool ReferralCodeUsed;
    public long ReferredBy;
    public bool AcceptsFriendRequests;
    public int InvitesSent;
    public readonly HashSet<long> Friends = new HashSet<long>();
    /// <summary>Requests sent to this player that were neither accepted nor ignored.</summary>
    public readonly List<FriendRequest> Requests = new List<FriendRequest>();
    /// <summary>Newest first.</summary>
    public readonly List<Notification> Notifications = new List<Notification>();
    public long RequestsLastSeenMs;
    public long NotificationsLastSeenMs;
    /// <summary>Friend requests or notifications changed: the next game_user_changes carries them.</summary>
    public bool SocialChanged;
}

public sealed partial class GameState
{
    /// <summary>This server's own address ("http://127.0.0.1:port/"), for the photo URLs it hands out.</summary>
    public const int PageSize = 5;
    private int nextPhoto = 1;
    private int nextNotification = 1;
    private readonly Dictionary<string, long> photoOwners = new Dictionary<string, long>();
    private readonly Dictionary<string, byte[]> photos = new Dictionary<string, byte[]>();

    public static long NowMs()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    /// <summary>Reads data/social.json: users (with fixed ids and tokens), friendships, pending requests, notifications.</summary>
    private void LoadSocial(string dataDir)
    {
        string file = Path.Combine(dataDir, "social.json");
        if (!File.Exists(file))
        {
            return;
        }
        JsonNode root = JsonNode.Parse(File.ReadAllText(file));
        var byKey = new Dictionary<string, User>();
        long now = NowMs();
        foreach (JsonNode n in root["users"].AsArray())
        {
            var u = new User
            {
                Id = ReadLong(n["id"]),
                Token = (string)n["token"],
                UserType = (string)n["user_type"] ?? "basic",
                ReferralCode = (string)n["referral_code"],
                FirstName = (string)n["first_name"] ?? "",
                LastName = (string)n["last_name"] ?? "",
                Gender = (string)n["gender"] ?? "",
                BirthDay = ReadLong(n["birth_day"]),
                BirthMonth = ReadLong(n["birth_month"]),
                BirthYear = ReadLong(n["birth_year"]),
                Country = (string)n["country"] ?? "",
                Description = (string)n["description"] ?? "",
                JoinMonth = (int)ReadLong(n["join_month"]),
                JoinYear = (int)ReadLong(n["join_year"]),
                Xp = ReadLong(n["xp"]),
                AcceptsFriendRequests = (bool?)n["accepts_friend_requests"] == true,
                TournamentScores = n["tournament_scores"] as JsonObject,
            };
            byKey[(string)n["key"]] = u;
            usersByToken[u.Token] = u;
            usersById[u.Id] = u;
        }
        foreach (JsonNode pair in root["friends"].AsArray())
        {
            User a = byKey[(string)pair[0]], b = byKey[(string)pair[1]];
            a.Friends.Add(b.Id);
            b.Friends.Add(a.Id);
        }
        foreach (JsonNode r in root["friend_requests"].AsArray())
        {
            byKey[(string)r["to"]].Requests.Add(new FriendRequest
            {
                From = byKey[(string)r["from"]].Id,
                Ms = now - ReadLong(r["minutes_ago"]) * 60000,
            });
        }
        foreach (JsonNode n in root["notifications"].AsArray())
        {
            string subject = (string)n["subject"];
            Notify(byKey[(string)n["to"]], new Notification
            {
                FeedType = (string)n["feed_type"],
                Subject = subject != null ? byKey[subject].Id : 0,
                SubjectCount = (int)ReadLong(n["subject_user_count"]),
                PackageKey = (string)n["package_key"] ?? "",
                Ms = now - ReadLong(n["minutes_ago"]) * 60000,
            });
        }
        foreach (User u in byKey.Values)
        {
            u.Requests.Sort((x, y) => y.Ms.CompareTo(x.Ms));
            u.Notifications.Sort((x, y) => y.Ms.CompareTo(x.Ms));
            u.SocialChanged = false;
        }
    }

    public static string DisplayName(User u)
    {
        string display = (u.FirstName + " " + u.LastName).Trim();
        return display.Length > 0 ? display : "Player " + u.Id;
    }

    public IEnumerable<User> AllUsers()
    {
        return usersById.Values;
    }

    public User UserByReferralCode(string code)
    {
        return usersById.Values.FirstOrDefault(u => string.Equals(u.ReferralCode, code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>How subject stands to viewer: self, friends, pending_other (viewer asked), pending_self (subject asked), none.</summary>
    public static string Relationship(User viewer, User subject)
    {
        if (viewer == null || subject == null)
        {
            return "none";
        }
        if (viewer == subject)
        {
            return "self";
        }
        if (viewer.Friends.Contains(subject.Id))
        {
            return "friends";
        }
        if (subject.Requests.Any(r => r.From == viewer.Id))
        {
            return "pending_other";
        }
        if (viewer.Requests.Any(r => r.From == subject.Id))
        {
            return "pending_self";
        }
        return "none";
    }

    /// <summary>The short form of a player in lists (friends, search results, requests): fields at the top level.</summary>
    public JsonObject Short(User viewer, User s)
    {
        return new JsonObject
        {
            ["user_id"] = s.Id,
            ["display_name"] = DisplayName(s),
            ["photo"] = s.Photo,
            ["relationship"] = Relationship(viewer, s),
            ["level"] = Level(s.Xp),
        };
    }

    /// <summary>The profile fields of user_profile (and of the referral code's owner).</summary>
    public static void ProfileFields(User s, JsonObject into)
    {
        into["first_name"] = s.FirstName;
        into["last_name"] = s.LastName;
        into["display_name"] = DisplayName(s);
        into["photo"] = s.Photo;
        into["gender"] = s.Gender;
        into["birth_day"] = s.BirthDay;
        into["birth_month"] = s.BirthMonth;
        into["birth_year"] = s.BirthYear;
        into["country"] = s.Country;
        into["description"] = s.Description;
    }

    /// <summary>Friends of subject, as viewer sees them, ordered by name.</summary>
    public List<User> FriendsOf(User subject)
    {
        return subject.Friends.Select(UserById).Where(f => f != null).OrderBy(DisplayName, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public JsonArray FriendList(User viewer, IEnumerable<User> friends)
    {
        var list = new JsonArray();
        foreach (User f in friends)
        {
            list.Add(Short(viewer, f));
        }
        return list;
    }

    private void Notify(User to, Notification n)
    {
        n.Key = "notif-" + nextNotification++;
        to.Notifications.Insert(0, n);
        to.SocialChanged = true;
    }

    public void Notify(User to, string feedType, User subject)
    {
        Notify(to, new Notification { FeedType = feedType, Subject = subject != null ? subject.Id : 0, Ms = NowMs() });
    }

    public void NotifyIncentive(User to, string feedType, User subject, long spins, string tournamentType)
    {
        Notify(to, new Notification { FeedType = feedType, Subject = subject.Id, SpinCount = spins, TournamentType = tournamentType, Ms = NowMs() });
    }

    public JsonObject NotificationNode(Notification n)
    {
        var node = new JsonObject
        {
            ["key"] = n.Key,
            ["feed_type"] = n.FeedType,
            ["last_updated_milli_ts"] = n.Ms,
            ["package_key"] = n.PackageKey,
        };
        User s = UserById(n.Subject);
        if (s != null)
        {
            node["subject_user"] = new JsonObject { ["user_id"] = s.Id, ["display_name"] = DisplayName(s), ["photo"] = s.Photo };
            node["subject_user_count"] = n.SubjectCount;
        }
        if (n.SpinCount > 0)
        {
            node["spin_count"] = n.SpinCount;
            node["tournament_type"] = n.TournamentType;
        }
        return node;
    }

    public JsonObject RequestNode(User to, FriendRequest r)
    {
        return new JsonObject { ["from_user"] = Short(to, UserById(r.From)), ["last_updated_milli_ts"] = r.Ms };
    }

    /// <summary>The session's (and game_user_changes') friend_requests block: last_seen and the pending requests.</summary>
    public JsonObject FriendRequestsBlock(User u)
    {
        var list = new JsonArray();
        foreach (FriendRequest r in u.Requests.Take(PageSize))
        {
            list.Add(RequestNode(u, r));
        }
        return new JsonObject { ["last_seen"] = u.RequestsLastSeenMs, ["recent_requests"] = list };
    }

    /// <summary>The session's (and game_user_changes') notifications block: last_seen and the newest notifications.</summary>
    public JsonObject NotificationsBlock(User u)
    {
        var list = new JsonArray();
        foreach (Notification n in u.Notifications.Take(PageSize))
        {
            list.Add(NotificationNode(n));
        }
        return new JsonObject { ["last_seen"] = u.NotificationsLastSeenMs, ["notifications"] = list };
    }

    /// <summary>Adds the friend_requests and notifications blocks to game_user_changes when they changed.</summary>
    private void SocialChanges(User u, JsonObject changes)
    {
        if (!u.SocialChanged)
        {
            return;
        }
        u.SocialChanged = false;
        changes["friend_requests"] = FriendRequestsBlock(u);
        changes["notifications"] = NotificationsBlock(u);
    }

    /// <summary>get_user_profile_photo_upload_url: a new key and the URL the photo is PUT to.</summary>
    public string NewPhotoKey(User u, string type, out string url)
    {
        string key = "photo-" + u.Id + "-" + nextPhoto++ + "." + (string.IsNullOrEmpty(type) ? "jpg" : type);
        lock (photos)
        {
            photoOwners[key] = u.Id;
        }
        url = BaseUrl + "photos/" + key;
        return key;
    }

    /// <summary>image_uploaded: the key must be one handed out to this user; the profile then shows its URL.</summary>
    public bool UsePhotoKey(User u, string key)
    {
        long owner;
        lock (photos)
        {
            if (!photoOwners.TryGetValue(key, out owner) || owner != u.Id)
            {
                return false;
            }
        }
        u.Photo = BaseUrl + "photos/" + key;
        return true;
    }

    /// <summary>HTTP PUT of a photo to a URL handed out before; false for an unknown key.</summary>
    public bool StorePhoto(string key, byte[] data)
    {
        lock (photos)
        {
            if (!photoOwners.ContainsKey(key))
            {
                return false;
            }
            photos[key] = data;
            return true;
        }
    }

    public byte[] Photo(string key)
    {
        lock (photos)
        {
            byte[] data;
            return photos.TryGetValue(key, out data) ? data : null;
        }
    }

    /// <summary>get_invite_payload: the data a Facebook invite carries back (who invited, with which code), base64 JSON.</summary>
    public static string InvitePayload(User u, string inviteType, string source)
    {
        var node = new JsonObject
        {
            ["referrer_user_id"] = u.Id,
            ["referral_code"] = u.ReferralCode,
            ["invite_type"] = inviteType,
            ["invite_source"] = source,
            ["issued_at"] = Now(),
        };
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(node.ToJsonString()));
    }
}
