// Stand-in for the game server's social actions: profile fields and photo, friends, search, friend requests,
// notifications, invites and referral codes; each answers from GameState's social state and the request.
using System.Text.Json.Nodes;

namespace GameServerStandIn;

public sealed partial class Actions
{
    /// <summary>
    /// Fills the action table with the social handlers. Each handler gets the acting User and the
    /// request's data node and returns an ActionReply, mostly Ok with one named event, or Failure
    /// when a subject, request or referral code is missing. Friendships are id sets on both users,
    /// changed in pairs, while pending friend requests sit newest first in the receiver's Requests
    /// list. SetUserProfileFields checks every field, then the photo key through state.UsePhotoKey,
    /// before writing any. Paged reads answer -1 as the next offset once the page reaches the
    /// list's end.
    /// </summary>
    private static readonly HashSet<string> ProfileTextFields = new HashSet<string> { "first_name", "last_name", "gender", "country", "description" };

    private void RegisterSocial(Dictionary<string, ActionHandler> table)
    {
        table["set_user_profile_fields"] = SetUserProfileFields;
        table["get_user_profile_photo_upload_url"] = GetPhotoUploadUrl;
        table["get_user_profile_friends"] = GetUserProfileFriends;
        table["add_friend"] = AddFriend;
        table["remove_friend"] = RemoveFriend;
        table["ignore_friend_request"] = IgnoreFriendRequest;
        table["search_users"] = SearchUsers;
        table["get_user_friend_requests"] = GetUserFriendRequests;
        table["set_friend_requests_last_seen"] = (u, d) => { u.RequestsLastSeenMs = GameState.NowMs(); return ActionReply.Ok(); };
        table["get_notifications"] = GetNotifications;
        table["set_notifications_last_seen"] = (u, d) => { u.NotificationsLastSeenMs = GameState.NowMs(); return ActionReply.Ok(); };
        table["get_invite_payload"] = (u, d) => ActionReply.Ok().Event("INVITE_PAYLOAD", new JsonObject
        {
            ["payload"] = GameState.InvitePayload(u, (string)d?["invite_type"] ?? "", (string)d?["invite_source"] ?? ""),
        });
        table["facebook_invites_sent"] = FacebookInvitesSent;
        table["get_referral_code"] = (u, d) => ActionReply.Ok().Event("REFERRAL_CODE", new JsonObject { ["referral_code"] = u.ReferralCode });
        table["get_user_for_referral_code"] = GetUserForReferralCode;
        table["use_referral_code"] = UseReferralCode;
    }

    /// <summary>
    /// USER_PROFILE_FIELD_UPDATE {success, field_errors[{field, error}]}: every field is checked first and nothing
    /// is saved when one is wrong (unknown field, a name left empty, a birth date out of range, a photo key that
    /// was not handed out to this player).
    /// </summary>
    private ActionReply SetUserProfileFields(User user, JsonNode data)
    {
        JsonObject fields = data?["field_updates"] as JsonObject ?? new JsonObject();
        var errors = new JsonArray();
        foreach (KeyValuePair<string, JsonNode> f in fields)
        {
            string error = null;
            string text = f.Value is JsonValue ? f.Value.ToString() : "";
            switch (f.Key)
            {
                case "first_name":
                    error = text.Trim().Length == 0 ? "empty" : null;
                    break;
                case "last_name":
                case "gender":
                case "country":
                case "description":
                    break;
                case "birth_day":
                    error = InRange(f.Value, 1, 31);
                    break;
                case "birth_month":
                    error = InRange(f.Value, 1, 12);
                    break;
                case "birth_year":
                    error = InRange(f.Value, 1900, DateTime.UtcNow.Year);
                    break;
                case "image_uploaded":
                    error = text.Length == 0 ? "unknown photo" : null;
                    break;
                default:
                    error = "unknown field";
                    break;
            }
            if (error != null)
            {
                errors.Add(new JsonObject { ["field"] = f.Key, ["error"] = error });
            }
        }
        if (errors.Count == 0 && fields["image_uploaded"] != null && !state.UsePhotoKey(user, fields["image_uploaded"].ToString()))
        {
            errors.Add(new JsonObject { ["field"] = "image_uploaded", ["error"] = "unknown photo" });
        }
        if (errors.Count > 0)
        {
            return ActionReply.Ok().Event("USER_PROFILE_FIELD_UPDATE", new JsonObject { ["success"] = false, ["field_errors"] = errors });
        }

        foreach (KeyValuePair<string, JsonNode> f in fields)
        {
            string text = f.Value.ToString();
            switch (f.Key)
            {
                case "first_name": user.FirstName = text.Trim(); break;
                case "last_name": user.LastName = text.Trim(); break;
                case "gender": user.Gender = text; break;
                case "country": user.Country = text; break;
                case "description": user.Description = text; break;
                case "birth_day": user.BirthDay = GameState.ReadLong(f.Value); break;
                case "birth_month": user.BirthMonth = GameState.ReadLong(f.Value); break;
                case "birth_year": user.BirthYear = GameState.ReadLong(f.Value); break;
            }
        }
        return ActionReply.Ok().Event("USER_PROFILE_FIELD_UPDATE", new JsonObject { ["success"] = true });
    }

    private static string InRange(JsonNode value, long min, long max)
    {
        long v = GameState.ReadLong(value);
        return v >= min && v <= max ? null : "out of range";
    }

    /// <summary>USER_PROFILE_PHOTO_UPLOAD_URL {url, photo_key}: the photo is then PUT to url, and set with image_uploaded.</summary>
    private ActionReply GetPhotoUploadUrl(User user, JsonNode data)
    {
        string url;
        string key = state.NewPhotoKey(user, (string)data?["photo_type"], out url);
        return ActionReply.Ok().Event("USER_PROFILE_PHOTO_UPLOAD_URL", new JsonObject { ["url"] = url, ["photo_key"] = key });
    }

    /// <summary>USER_PROFILE_FRIENDS {friends[], next_start}: a page of the subject's friends from start; next_start -1 at the end.</summary>
    private ActionReply GetUserProfileFriends(User user, JsonNode data)
    {
        User subject = state.UserById(GameState.ReadLong(data?["subject_user_id"]));
        if (subject == null)
        {
            return ActionReply.Failure();
        }
        int start = (int)Math.Max(0, GameState.ReadLong(data?["start"]));
        int count = (int)Math.Max(0, GameState.ReadLong(data?["count"]));
        List<User> friends = state.FriendsOf(subject);
        List<User> page = friends.Skip(start).Take(count).ToList();
        return ActionReply.Ok().Event("USER_PROFILE_FRIENDS", new JsonObject
        {
            ["subject_user_id"] = subject.Id,
            ["friends"] = state.FriendList(user, page),
            ["next_start"] = start + page.Count < friends.Count ? start + page.Count : -1,
        });
    }

    /// <summary>
    /// add_friend: accepts the subject's pending request, or sends one; a player who accepts every request becomes a
    /// friend at once and the sender gets an "accepted" notification. RELATIONSHIP_STATUS {user_id, relationship}.
    /// </summary>
    private ActionReply AddFriend(User user, JsonNode data)
    {
        User subject = state.UserById(GameState.ReadLong(data?["subject_user_id"]));
        if (subject == null || subject == user)
        {
            return ActionReply.Failure();
        }
        var reply = new ActionReply();
        FriendRequest theirs = user.Requests.FirstOrDefault(r => r.From == subject.Id);
        if (theirs != null)
        {
            user.Requests.Remove(theirs);
            user.SocialChanged = true;
            MakeFriends(user, subject);
            state.Notify(subject, "user_friend_request_accepted", user);
        }
        else if (!user.Friends.Contains(subject.Id) && !subject.Requests.Any(r => r.From == user.Id))
        {
            if (subject.AcceptsFriendRequests)
            {
                MakeFriends(user, subject);
                state.Notify(user, "user_friend_request_accepted", subject);
            }
            else
            {
                subject.Requests.Insert(0, new FriendRequest { From = user.Id, Ms = GameState.NowMs() });
                subject.SocialChanged = true;
            }
        }
        reply.UserChanged = user.SocialChanged;
        return reply.Event("RELATIONSHIP_STATUS", new JsonObject
        {
            ["user_id"] = subject.Id,
            ["relationship"] = GameState.Relationship(user, subject),
        });
    }

    private static void MakeFriends(User a, User b)
    {
        a.Friends.Add(b.Id);
        b.Friends.Add(a.Id);
    }

    /// <summary>remove_friend: the friendship ends both ways. RELATIONSHIP_STATUS {user_id, relationship}.</summary>
    private ActionReply RemoveFriend(User user, JsonNode data)
    {
        User subject = state.UserById(GameState.ReadLong(data?["subject_user_id"]));
        if (subject == null)
        {
            return ActionReply.Failure();
        }
        user.Friends.Remove(subject.Id);
        subject.Friends.Remove(user.Id);
        return ActionReply.Ok().Event("RELATIONSHIP_STATUS", new JsonObject
        {
            ["user_id"] = subject.Id,
            ["relationship"] = GameState.Relationship(user, subject),
        });
    }

    /// <summary>ignore_friend_request {from_user_id}: the request is dropped. IGNORED_FRIEND_REQUEST {from_user_id}.</summary>
    private ActionReply IgnoreFriendRequest(User user, JsonNode data)
    {
        long from = GameState.ReadLong(data?["from_user_id"]);
        if (user.Requests.RemoveAll(r => r.From == from) == 0)
        {
            return ActionReply.Failure();
        }
        user.SocialChanged = true;
        return new ActionReply { UserChanged = true }.Event("IGNORED_FRIEND_REQUEST", new JsonObject { ["from_user_id"] = from });
    }

    /// <summary>SEARCH_USERS {search_results[]}: other players whose name holds the query (any case), by name.</summary>
    private ActionReply SearchUsers(User user, JsonNode data)
    {
        string query = ((string)data?["search_query"] ?? "").Trim();
        var found = state.AllUsers()
            .Where(u => u != user && query.Length > 0 && GameState.DisplayName(u).Contains(query, StringComparison.OrdinalIgnoreCase)
                        && (u.FirstName.Length > 0 || u.LastName.Length > 0))
            .OrderBy(GameState.DisplayName, StringComparer.OrdinalIgnoreCase)
            .Take(25);
        return ActionReply.Ok().Event("SEARCH_USERS", new JsonObject
        {
            ["search_query"] = query,
            ["search_results"] = state.FriendList(user, found),
        });
    }

    /// <summary>USER_FRIEND_REQUESTS {recent_requests[{from_user, last_updated_milli_ts}], next_offset, last_seen}: a page from offset, newest first.</summary>
    private ActionReply GetUserFriendRequests(User user, JsonNode data)
    {
        int offset = (int)GameState.ReadLong(data?["offset"]);
        var list = new JsonArray();
        if (offset >= 0)
        {
            foreach (FriendRequest r in user.Requests.Skip(offset).Take(GameState.PageSize))
            {
                list.Add(state.RequestNode(user, r));
            }
        }
        int next = offset + GameState.PageSize;
        return ActionReply.Ok().Event("USER_FRIEND_REQUESTS", new JsonObject
        {
            ["recent_requests"] = list,
            ["next_offset"] = offset >= 0 && next < user.Requests.Count ? next : -1,
            ["last_seen"] = user.RequestsLastSeenMs,
        });
    }

    /// <summary>NOTIFICATIONS {notifications[], next_offset, last_seen}: a page of the feed from offset, newest first; -1 ends it.</summary>
    private ActionReply GetNotifications(User user, JsonNode data)
    {
        int offset = (int)GameState.ReadLong(data?["offset"]);
        var list = new JsonArray();
        if (offset >= 0)
        {
            foreach (Notification n in user.Notifications.Skip(offset).Take(GameState.PageSize))
            {
                list.Add(state.NotificationNode(n));
            }
        }
        int next = offset + GameState.PageSize;
        return ActionReply.Ok().Event("NOTIFICATIONS", new JsonObject
        {
            ["notifications"] = list,
            ["next_offset"] = offset >= 0 && next < user.Notifications.Count ? next : -1,
            ["last_seen"] = user.NotificationsLastSeenMs,
        });
    }

    /// <summary>facebook_invites_sent: counts the invites a Facebook request went out with.</summary>
    private ActionReply FacebookInvitesSent(User user, JsonNode data)
    {
        long count = GameState.ReadLong(data?["invite_count"]);
        if (string.IsNullOrEmpty((string)data?["invite_payload"]) || count <= 0)
        {
            return ActionReply.Failure();
        }
        user.InvitesSent += (int)count;
        return ActionReply.Ok();
    }

    /// <summary>USER_FOR_REFERRAL_CODE {success, user{user_id, display_name, photo, relationship, level, profile fields}}: the code's owner; not the player's own.</summary>
    private ActionReply GetUserForReferralCode(User user, JsonNode data)
    {
        User owner = state.UserByReferralCode(((string)data?["referral_code"] ?? "").Trim());
        if (owner == null || owner == user)
        {
            return ActionReply.Ok().Event("USER_FOR_REFERRAL_CODE", new JsonObject { ["success"] = false });
        }
        JsonObject card = state.Short(user, owner);
        GameState.ProfileFields(owner, card);
        return ActionReply.Ok().Event("USER_FOR_REFERRAL_CODE", new JsonObject { ["success"] = true, ["user"] = card });
    }

    /// <summary>
    /// use_referral_code: once per player, not their own code. Both get a tournament spins incentive in their
    /// notifications (the player's arrives with game_user_changes).
    /// </summary>
    private ActionReply UseReferralCode(User user, JsonNode data)
    {
        User owner = state.UserByReferralCode(((string)data?["referral_code"] ?? "").Trim());
        if (owner == null || owner == user || user.ReferralCodeUsed)
        {
            return ActionReply.Failure();
        }
        user.ReferralCodeUsed = true;
        user.ReferredBy = owner.Id;
        state.NotifyIncentive(user, "tournament_incentive_new_install", owner, ReferralSpins, "daily");
        state.NotifyIncentive(owner, "tournament_incentive_referral", user, ReferralSpins, "daily");
        return new ActionReply { UserChanged = true };
    }

    private const long ReferralSpins = 10;
}
