using System.Collections.Generic;

/// <summary>
/// One Facebook friend from a Graph API list, the Facebook counterpart of FriendInfo. For an
/// invitable friend the id is an invite token, not a user id.
/// </summary>
public class FBFriendInfo
{
    public string Token = string.Empty;
    public string DisplayName = string.Empty;
    public string Photo = string.Empty;
    public bool isChecked;
    public bool RequestSentThisSession;

    /// <summary>
    /// Reads "id", "name" and "picture.data.url"; a missing key leaves its default. invitable
    /// marks an entry of the invitable-friends list, whose "id" is the invite token.
    /// </summary>
    public FBFriendInfo(Dictionary<string, object> friend, bool invitable)
    {
        if (friend.ContainsKey("id"))
            Token = (string)friend["id"];

        if (friend.ContainsKey("name"))
            DisplayName = (string)friend["name"];

        if (friend.ContainsKey("picture"))
        {
            var picture = friend["picture"] as Dictionary<string, object>;
            if (picture != null && picture.ContainsKey("data"))
            {
                var data = picture["data"] as Dictionary<string, object>;
                if (data != null && data.ContainsKey("url"))
                    Photo = (string)data["url"];
            }
        }
    }
}
