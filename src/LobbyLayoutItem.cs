/*
 * Models lobby layout entries and machine availability read from server JSON nodes. Each
 * LobbyLayoutItem is tagged with a type, and its constructor then reads only the fields that type
 * needs: images by quality, a machine, a marquee key and animation, winner data, and an optional
 * action. GetImageURL builds a URL from the current graphics quality, and downloadImages runs as a
 * coroutine that fetches that URL once through the shared download queue and reports back through
 * callbacks. MachineAvailability parses lock status, unlock kind and early-access details.
 * Machines supplies the Lobby and Invalid instances that the item code compares machines against.
 */
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Constants;
using static Logger;

public class LobbyLayoutItem
{
    public enum ITEM_TYPE
    {
        ACTOR_MARQUEE_CARD,
        MACHINE_ITEM,
        MARQUEE_CARD,
        ANIMATED_MARQUEE_CARD,
        RECENT_WINNER_ITEM,
        RECENT_TOURNAMENT_SPIN_ITEM,
        TOURNAMENT_MACHINE_ITEM,
        INVALID
    }

    /// <summary>
    /// Maps a server type string to ITEM_TYPE, and any unmatched string gives INVALID. No string
    /// maps to TOURNAMENT_MACHINE_ITEM, so that type reaches the constructors only when a caller
    /// passes it directly.
    /// </summary>
    public static ITEM_TYPE ParseItemType(string str)
    {
        switch (str)
        {
            case "actor_marquee_card":
                return ITEM_TYPE.ACTOR_MARQUEE_CARD;
            case "machine_item":
                return ITEM_TYPE.MACHINE_ITEM;
            case "marquee_card":
                return ITEM_TYPE.MARQUEE_CARD;
            case "animated_marquee_card":
                return ITEM_TYPE.ANIMATED_MARQUEE_CARD;
            case "recent_winner_item":
                return ITEM_TYPE.RECENT_WINNER_ITEM;
            case "recent_tournament_spin_item":
                return ITEM_TYPE.RECENT_TOURNAMENT_SPIN_ITEM;
            default:
                return ITEM_TYPE.INVALID;
        }
    }

    /// <summary>
    /// Starts as INVALID and is set only by a constructor.
    /// </summary>
    private ITEM_TYPE type = ITEM_TYPE.INVALID;
    public ITEM_TYPE Type { get { return type; } }

    private LobbyAction action;
    public Machine Machine;
    public Texture2D Texture;
    public string Key { get; }
    public string MessageKey { get; }
    public string Actor { get; }
    public LobbyMarqueeAnimation MarqueeAnimation { get; }
    /// <summary>
    /// Image file names keyed by graphics quality, which GetImageURL looks up. Only the JSON
    /// constructor fills it.
    /// </summary>
    public Dictionary<Constants.QUALITY, string> images = new Dictionary<Constants.QUALITY, string>();
    public FriendInfo Winner;
    public long Payout;
    public long Wager;
    public long WinTimestamp;
    /// <summary>
    /// Builds an item with no images, machine or action, so a non-marquee GetImageURL on it returns
    /// an empty string.
    /// </summary>
    public LobbyLayoutItem(ITEM_TYPE itype)
    {
        type = itype;
    }

    /// <summary>
    /// Parsing stops at the first exception, which is only logged, so the item can end up partly
    /// filled, for example with images set but no Machine or action.
    /// </summary>
    public LobbyLayoutItem(JSONNode item, ITEM_TYPE itype)
    {
        try
        {
            type = itype;

            images.Add(Constants.QUALITY.LOW, item["images"]["low"]);
            images.Add(Constants.QUALITY.MED, item["images"]["med"]);
            images.Add(Constants.QUALITY.HIGH, item["images"]["high"]);

            if (type == ITEM_TYPE.MACHINE_ITEM)
            {
                Machine = Constants.AllMachines.GetMachine(item["machine"], false);
                if (Machine == Machines.Invalid)
                    Warn("Invalid machine " + item.ToString());
            }
            else if (type == ITEM_TYPE.TOURNAMENT_MACHINE_ITEM)
            {
                // Tournament machine items name their machine under "machine_key", while the other
                // machine-bearing types use "machine".
                Machine = Constants.AllMachines.GetMachine(item["machine_key"], false);
                if (Machine == Machines.Invalid)
                    Warn("Invalid machine " + item.ToString());
            }
            else if (type == ITEM_TYPE.ACTOR_MARQUEE_CARD)
            {
                // The ?? fallbacks leave these strings empty rather than null when a key is
                // absent.
                Key = item["key"] ?? string.Empty;
                MessageKey = item["message_key"] ?? string.Empty;
                Actor = item["actor"] ?? string.Empty;
                // LobbyMarqueeAnimation parses animation data only for ANIMATED_MARQUEE_CARD, so
                // for actor cards it just logs and keeps isAnimating false.
                MarqueeAnimation = new LobbyMarqueeAnimation(type, item);
            }
            else if (type == ITEM_TYPE.MARQUEE_CARD)
            {
                Key = item["key"] ?? string.Empty;
            }
            else if (type == ITEM_TYPE.ANIMATED_MARQUEE_CARD)
            {
                Key = item["key"] ?? string.Empty;
                MarqueeAnimation = new LobbyMarqueeAnimation(type, item);
            }
            else if (type == ITEM_TYPE.RECENT_WINNER_ITEM)
            {
                Machine = Constants.AllMachines.GetMachine(item["machine"], false);
                Payout = item["payout"].AsInt64;
                Wager = item["wager"].AsInt64;
                Winner = new FriendInfo(item["user"]);
                WinTimestamp = item["game_ts"].AsInt64;
            }
            else if (type == ITEM_TYPE.RECENT_TOURNAMENT_SPIN_ITEM)
            {
                Machine = Constants.AllMachines.GetMachine(item["machine"], false);
                Payout = item["payout"].AsInt64;
                // The winner is built as a leaderboard entry so the rank and score from the nested
                // "tournament" object can be stored on it before it is assigned to Winner.
                LeaderboardFriendInfo winner = new LeaderboardFriendInfo(item["user"], "self", false);
                winner.Rank = item["tournament"]["rank"].AsInt64;
                winner.Score = item["tournament"]["score"].AsInt64;

                Winner = winner;
            }

            // Only the four card and machine-item types get a LobbyAction. Winner, tournament-spin
            // and tournament-machine items that carry an action only log a warning, so GetAction
            // returns null for them.
            if (item["action"] != null)
            {
                switch (type)
                {
                    case ITEM_TYPE.ACTOR_MARQUEE_CARD:
                    case ITEM_TYPE.MACHINE_ITEM:
                    case ITEM_TYPE.MARQUEE_CARD:
                    case ITEM_TYPE.ANIMATED_MARQUEE_CARD:
                        action = new LobbyAction(item);
                        break;
                    default:
                        Warn(type + ":" + (string)item["action"] + " action not handled");
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            Warn("Unable to parse " + item.ToString());
            Warn(ex.Message);
        }
    }

    public LobbyAction GetAction() { return action; }
    public Texture2D GetTexture() { return Texture; }
    /// <summary>
    /// Example: with quality MED, images[MED] = "a.png" and a machine named "Slots", the
    /// non-marquee result is MACHINE_DATA_URL + "slots/a.png". A marquee lookup with no entry for
    /// the quality still returns MARQUEE_DATA_URL with nothing appended.
    /// </summary>
    public string GetImageURL(bool isMarquee = false)
    {
        Constants.QUALITY quality = GetGraphicsQuality();
        string image = string.Empty;
        if (isMarquee)
        {
            string marqueeUrl = images.ContainsKey(quality) ? images[quality] : string.Empty;
            image = MARQUEE_DATA_URL + marqueeUrl;
        }
        else
        {
            if (images.ContainsKey(quality))
                image = MACHINE_DATA_URL + Machine.Name.ToLower() + "/" + images[quality];

        }
        return image;
    }

    /// <summary>
    /// pre is told whether a texture is already held. done gets (true, true) when the texture was
    /// already held, (false, false) when there is no URL, and (true, false) after any download
    /// attempt, even a failed one.
    /// </summary>
    public IEnumerator downloadImages(Action<bool, bool> done, Machine machine, Action<bool> pre = null, float timeout = 0.0f, bool isMarquee = false)
    {
        if (pre != null)
            pre(Texture != null);

        if (Texture != null)
        {
            done(true, true);
            yield break;
        }

        string image = GetImageURL(isMarquee);

        // Reached by non-marquee items whose images lack the current quality, including items made
        // with the type-only constructor.
        if (image == string.Empty)
        {
            Warn("image was not found in image list");
            done(false, false);
            yield break;
        }

        // The timeout wait happens only when the user's IsFTUEAvailable flag is false. It uses
        // real time, so time scale does not stretch it.
        if (!Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable)
        {
            yield return new WaitForSecondsRealtime(timeout);
        }

        // While the lobby is refreshing, the coroutine sets the halted flag and exits without
        // calling done. Callers then learn of the stop through DataLoadingHalted rather than the
        // callback.
        if (Singleton<ApplicationManager>.Instance.CurrentRoom == Machines.Lobby && Singleton<LobbyCreator>.Instance.Refreshing)
        {
            Singleton<LobbyData>.Instance.DataLoadingHalted = true;
            yield break;
        }

        var wc = Singleton<ImageDownloadQueue>.Instance.Coroutine(image);
        yield return wc;

        // The result must match the requested URL and report success. Otherwise Texture stays
        // null, and a later call will try the download again.
        if (wc.Result != null && wc.Result.URL == image && wc.Result.IsSuccess)
            Texture = wc.Result.CreateTextureFromReceivedData();

        done(true, false);
    }
}

/// <summary>
/// Holds marquee animation settings. isAnimating is true only when "animation" is a JSON object,
/// and hides is filled only when that object has a "hide" array.
/// </summary>
public class LobbyMarqueeAnimation
{
    public bool isAnimating;
    public string type;
    public int[] hides;

    public LobbyMarqueeAnimation(LobbyLayoutItem.ITEM_TYPE itemType, JSONNode item)
    {
        isAnimating = false;
        if (itemType == LobbyLayoutItem.ITEM_TYPE.ANIMATED_MARQUEE_CARD)
        {
            isAnimating = item["animation"] != null && item["animation"].AsObject != null;
            if (isAnimating)
            {
                type = item["animation"]["type"] ?? string.Empty;
                if (item["animation"]["hide"] != null && item["animation"]["hide"].AsArray != null)
                {
                    // Example: "hide": [2, 5] yields hides = {2, 5}. Without the array, hides
                    // stays null.
                    int count = item["animation"]["hide"].Count;
                    hides = new int[count];
                    for (int i = 0; i < count; i++)
                    {
                        hides[i] = item["animation"]["hide"][i].AsInt;
                    }
                }

            }
        }
        else
        {
            Debug.Log(" LobbyData.LobbyMarqueeAnimation unknown itemType=" + itemType);
        }

    }
}

public struct MachineAvailability
{
    public enum STATUS
    {
        LOCKED,
        UNLOCKED,
        INVALID
    }
    /// <summary>
    /// Any string other than "locked" or "unlocked" gives INVALID.
    /// </summary>
    public static STATUS ParseStatus(string str)
    {
        switch (str)
        {
            case "locked":
                return STATUS.LOCKED;
            case "unlocked":
                return STATUS.UNLOCKED;
            default:
                return STATUS.INVALID;
        }
    }
    public STATUS LOCKED_STATUS { get { return status; } set { status = value; } }
    public enum UNLOCK_TYPE
    {
        ORGANIC,
        EARLY_ACCESS,
        INVALID
    }
    /// <summary>
    /// Any string other than "organic" or "early_access" gives INVALID.
    /// </summary>
    public static UNLOCK_TYPE ParseUnlockType(string str)
    {
        switch (str)
        {
            case "organic":
                return UNLOCK_TYPE.ORGANIC;
            case "early_access":
                return UNLOCK_TYPE.EARLY_ACCESS;
            default:
                return UNLOCK_TYPE.INVALID;
        }
    }
    public UNLOCK_TYPE UNLOCK_STATUS { get { return unlockType; } }
    public enum LOBBY_BANNER_TYPE
    {
        HALF_POSTER_LEFT,
        INVALID
    }
    public struct EarlyAccessData
    {
        public DateTime endTime;
        public LOBBY_BANNER_TYPE BannerType;
        public string LobbyBannerTitleKey;
        /// <summary>
        /// Only "half_poster_left" is recognized, and every other value sets INVALID.
        /// </summary>
        public void ParseBannerType(string type)
        {
            BannerType = LOBBY_BANNER_TYPE.INVALID;
            if (type == "half_poster_left")
            {
                BannerType = LOBBY_BANNER_TYPE.HALF_POSTER_LEFT;
            }
            else
            {
                BannerType = LOBBY_BANNER_TYPE.INVALID;
            }
        }
    }
    public EarlyAccessData EarlyAccess;
    public RequirementData Req;

    public RequirementData getRequirements()
    {
        return Req;
    }

    public bool IsEarlyAccess()
    {
        return unlockType == UNLOCK_TYPE.EARLY_ACCESS;
    }

    /// <summary>
    /// Returns DateTime.MinValue for anything that is not early access, so callers can compare
    /// against that instead of checking the unlock type first.
    /// </summary>
    public DateTime GetEarlyAccessEndTS()
    {
        if (IsEarlyAccess())
            return EarlyAccess.endTime;

        return DateTime.MinValue;
    }

    private STATUS status;
    private UNLOCK_TYPE unlockType;
    /// <summary>
    /// Req is built before the try block, so an exception there propagates out of the constructor.
    /// Status and unlock type are set to INVALID before parsing, so a parse failure leaves them
    /// INVALID.
    /// </summary>
    public MachineAvailability(JSONNode av)
    {
        Req = new RequirementData(av["requirements"]);
        EarlyAccess = new EarlyAccessData();
        EarlyAccess.BannerType = LOBBY_BANNER_TYPE.INVALID;
        status = STATUS.INVALID;
        unlockType = UNLOCK_TYPE.INVALID;
        try
        {
            status = ParseStatus(av["status"]);
            // The unlock type is read only for unlocked machines, so locked ones keep INVALID and
            // IsEarlyAccess returns false for them.
            if (status == STATUS.UNLOCKED)
            {
                unlockType = ParseUnlockType(av["unlock_type"]);
                switch (unlockType)
                {
                    case UNLOCK_TYPE.EARLY_ACCESS:
                        // The end time is read from the node as a 64-bit Unix timestamp and
                        // converted to a DateTime.
                        EarlyAccess.endTime = av["early_access_end_ts"].AsInt64.FromUnixTime();
                        // The banner type and title key are read only when "lobby_banner_type" is
                        // present. Otherwise BannerType keeps the INVALID value set above.
                        if (av["lobby_banner_type"] != null)
                        {
                            EarlyAccess.ParseBannerType(av["lobby_banner_type"].sanitizeJSON());
                            EarlyAccess.LobbyBannerTitleKey = av["lobby_banner_title_key"].sanitizeJSON();
                        }
                        break;
                }

            }
        }
        catch (Exception ex)
        {
            Warn(av.ToString());
            Warn(ex.Message);
        }

    }
}

public static class Machines
{
    /// <summary>
    /// Shared sentinels that the lobby item code compares against: Lobby to detect that the current
    /// room is the lobby, and Invalid to detect a failed machine lookup.
    /// </summary>
    public static readonly Machine Lobby = new Machine("Lobby");
    public static readonly Machine Invalid = new Machine("Invalid");
}
