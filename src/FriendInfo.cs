/*
 * Holds one friend's profile, built by copying another instance, from plain values, or from a
 * parsed JSON friend record. The JSON constructors read the identity fields and, in one case, call
 * LoadExtraAttributes for optional details; optional keys missing from the JSON leave the field
 * initialisers in place.
 */
using System;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;

using CommonExtensions;

public class FriendInfo
{
    public long UserId;
    public string DisplayName = string.Empty;
    public string Photo = string.Empty;
    public string Relationship = string.Empty;
    public long Level;
    public string Gender = "-";
    public string Country = "-";
    public string Description = "-";
    public int Birthday;
    public int Birthmonth;

    // Empty Constructor provided for simple updates
    public FriendInfo()
    {
    }

    // Copy Constructor
    public FriendInfo(FriendInfo f)
    {
        // Copies each field one by one, so any new field must also be added here or copies will
        // lose it.
        UserId = f.UserId;
        DisplayName = f.DisplayName;
        Photo = f.Photo;
        Relationship = f.Relationship;
        Level = f.Level;
        Gender = f.Gender;
        Country = f.Country;
        Description = f.Description;
        Birthday = f.Birthday;
        Birthmonth = f.Birthmonth;
    }
    
    public FriendInfo(string userid, string name, string photo, string relationship = null, long Level = 0)
    {
        // Convert.ToInt64 returns 0 for a null id and throws on text that is not a whole number.
        this.UserId = Convert.ToInt64(userid);
        this.DisplayName = name;
        this.Photo = photo;
        // A null or empty relationship keeps the empty-string default.
        if(!string.IsNullOrEmpty(relationship))
        {
            this.Relationship = relationship;
        }
        this.Level = Level;
    }

    /// <summary>
    /// Each key is read only when it is present, so absent ones keep "-" or 0.
    /// </summary>
    private void LoadExtraAttributes(JSONNode friend)
    {
        if (friend["gender"] != null)
            Gender = friend["gender"].sanitizeJSON();

        if (friend["country"] != null)
            Country = friend["country"].sanitizeJSON();

        if (friend["description"] != null)
            Description = friend["description"].sanitizeJSON();

        if (friend["birth_day"] != null)
            Birthday = friend["birth_day"].AsInt;

        if (friend["birth_month"] != null)
            Birthmonth = friend["birth_month"].AsInt;
    }

    public FriendInfo(JSONNode friend, bool shortProfile = true)
    {
        // With shortProfile true, the profile, user_id and relationship all come from the "user"
        // node. Otherwise user_id and relationship come from the top-level record and the rest
        // from "user_profile".
        var friendProfile = friend["user_profile"];
        if (shortProfile) friendProfile = friend["user"];

        UserId = shortProfile ? friendProfile["user_id"].AsInt64 : friend["user_id"].AsInt64;
        DisplayName = (string)friendProfile["display_name"];
        Photo = (string)friendProfile["photo"];
        Relationship = shortProfile ? friendProfile["relationship"].sanitizeJSON() : friend["relationship"].sanitizeJSON();

        if (friendProfile["level"] != null)
            Level = friendProfile["level"].AsInt64;

        // Extra details
        LoadExtraAttributes(friendProfile);
    }

    /// <summary>
    /// A one-argument call binds here rather than to the overload above, because C# prefers the
    /// candidate that needs no default argument. This reads a flat record and skips the extra
    /// attributes.
    /// </summary>
    public FriendInfo(JSONNode friend)
    {
        UserId = friend["user_id"].AsInt64;
        DisplayName = (string)friend["display_name"];
        Photo = (string)friend["photo"];
        Relationship = friend["relationship"].sanitizeJSON();
        if (friend["level"] != null)
            Level = friend["level"].AsInt64;
    }
}
