/*
 * Shared configuration held in static members. It has enums for platforms, currencies, preference
 * keys, event types, scenes and sources, and writable static settings such as endpoint templates,
 * timers and the device blacklists. It also has small conversion helpers for currency names,
 * colours, enum attributes, integers and SHA-256 hex. GetGraphicsQuality and
 * Common.DetectDeviceQuality work together through isLowQualityDevice, where null means detection
 * has not run yet. Most of these statics are plain public fields rather than constants, so any
 * code can reassign them at run time.
 */
using System.Reflection;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using Pathfinding.Serialization.JsonFx;
using DialogButtonDef = System.Collections.Generic.KeyValuePair<string, System.Action<string>>;

public class Constants
{

    // Dist OS
    public enum OS
    {
        /// <summary>
        /// Values start at 1 and rise by one, so the enum's default value 0 matches no member.
        /// Inserting a member renumbers every member after it.
        /// </summary>
        NONE = 1,
        IOS,
        DROID,
        TIZN,
        WIND,
        MAC
    }

    // Dist ID
    public enum DIST
    {
        /// <summary>
        /// Same numbering as OS: NONE is 1.
        /// </summary>
        NONE = 1,
        APPL,
        GOOG,
        AMZN,
        MSFT,
        SUNG,
        FB,
    }

    public enum FORM_FACTOR
    {
        NONE = 1,
        PHONE,
        TABLET,
        TABLET_HD,
        COMP,
        TV,
        WEAR,
    }

    public enum QUALITY
    {
        /// <summary>
        /// Explicit values keep LOW &lt; MED &lt; HIGH. GetGraphicsQuality only ever returns LOW or
        /// HIGH.
        /// </summary>
        LOW=1,
        MED=2,
        HIGH=3
    }

    public enum CURRENCY
    {
        /// <summary>
        /// NONE is 0 and is what ParseCurrency returns for unrecognised text.
        /// </summary>
        NONE,
        CREDITS,
        HEARTS,
        FIRE_HEARTS,
        QUEST_TICKET_01,
        QUEST_TICKET_02,
    }

    // PersistentPreference keys
    public enum PPREF
    {
        LOGGER_LEVEL,
        USER_TOKEN,
        TWO_LETTER_CULTURE,
        FULL_TOKEN,
        SETTINGS_SOUND_MUTED,
        SETTINGS_MUSIC_MUTED,
        SHOW_RAB_ON_INIT,
        FORCE_LOW_QUALITY,
        SURVEY_SEEN,	
    }

    // Pop Notify IDs
    public enum PNID
    {
        DAILY_COMP=0,
        //Pop Notify always has DAILY_COMP==0, and LAST must stay == 99
        LAST=99
    }

    public enum ORIENTATION
    {
        PORTRAIT = 0,
        LANDSCAPE
    }

    public enum EVENT_TYPE
    {
        /// <summary>
        /// Values start at 1 and follow declaration order, so LAST_EVENT is one past the final real
        /// event only while it stays at the end. Adding members in the middle renumbers everything
        /// after them.
        /// </summary>
        INIT_CONNECTION = 1,
        INIT_SESSION,
        SESSION_INITIALIZED,
        SPIN_OUTCOME,
        GAME_USER_CHANGES,
        LEVEL_UP,
        DAILY_COMP_ACCEPTED,
        INTERNAL_ERROR,
        STATS_UPDATE,
        LOCALIZATION_LOADED,
        ASSET_BUNDLE_LOADED,
        ROOM_CHANGED,
        SPIN_ENDED,
        PROCESSED_PAYMENT,
        NETWORK_DISCONNECT,
        LOBBY_DATA_LOADED,
        LOBBY_POPULATED,
        ORIENTATION_CHANGED,
        TRIGGER_POINT,
        DIALOG_OPEN,
        DIALOG_CLOSE,
        LOBBY_LAYOUT,
        ROOM_STATUS,
        MIGRATE_USER_STATUS,
        USER_PROFILE,
        USER_PROFILE_FIELD_UPDATE,
        USER_PROFILE_PHOTO_UPLOAD_URL,
        USER_PROFILE_FRIENDS,
        RELATIONSHIP_STATUS,
        MOBILE_LOG_UPLOADS,
        GIFTING_FRIENDS,
        USER_FRIEND_REQUESTS,
        IGNORED_FRIEND_REQUEST,
        NOTIFICATIONS,
        BUG_REPORT_UPLOADED,
        GIFTING_LOBBY,
        GIFTING_LOBBY_DATA_LOADED,
        GIFT_EXCHANGE,
        SEARCH_USERS,
        GIFT_SEND,
        FACEBOOK_INFO_RECEIVED,
        FACEBOOK_PHOTO_RECEIVED,
        INVITE_PAYLOAD,
        FTUE_DIALOG,
        ANIMATION_TRIGGER,
        ACCEPT_PENDING_W2E_GRANT,
        RECENT_WINNERS,
        LEVEL_UP_DISPLAY,
        DAILY_COMP_DISPLAY,
        FACEBOOK_FLOW_CANCELLED_OR_ERROR,
        TOURNAMENT_SPIN,
        TOURNAMENT_LEADERBOARD,
        USER_FOR_REFERRAL_CODE,        
        TOURNAMENT_UPRANK,
        RECENT_TOURNAMENT_SPINS,
        REFERRAL_CODE,
        TIMED_INTERVAL_BONUS_ACCEPT,
        WHEEL_SPIN_OUTCOME,
        PURCHASE_FEATURES,
		STATS_PAUSE_RESUME,
		INCENTIVE_KEY,
		USER_FOR_ACCOUNT_SELECTION_STATUS,


        // Quests
        QUEST_CHANGES,
        QUEST_TASK_PROGRESS,
        QUEST_UPDATE,
        QUEST_TASK_COMPLETE,
        QUEST_COMPLETE,
        QUEST_GRANT_REWARDS,
        QUEST_EXCHANGE,

        LAST_EVENT
    }

    public enum ROOM_STATUS
    {
        ENTERED_ROOM,
        LEFT_ROOM,
        INITIALIZED,
    }

    public enum SCENES
    {
        /// <summary>
        /// These texts are what GetEnumDescription returns; SCENES.LOBBY gives "Lobby".
        /// </summary>
        [System.ComponentModel.Description("Lobby")]
        LOBBY,
        [System.ComponentModel.Description("Machine")]
        MACHINE,
        [System.ComponentModel.Description("Loading")]
        LOADING,
        [System.ComponentModel.Description("Reload")]
        RELOAD
    }

    public enum SOURCE
    {
        LOBBY_PICTURE,
        INIT_SESSION,
        SET_PROFILE,
        VIEW_ALL_FRIENDS,
        VIEW_PROFILE,
        UPDATE_PROFILE,
        NOTIFICATIONS,
        RECENT_WINNERS,
        RECENT_WINNERS_HUD,
    }

    /// <summary>
    /// Finds the enum field by the value's ToString name and returns its first Description
    /// attribute, or the name itself when there is none. For example, SCENES.MACHINE gives
    /// "Machine" and QUALITY.LOW gives "LOW". The value must be a single named member, because an
    /// undefined or combined value names no field.
    /// </summary>
    public static string GetEnumDescription(System.Enum value)
    {
        FieldInfo fi = value.GetType().GetField(value.ToString());
        
        System.ComponentModel.DescriptionAttribute[] attributes =
            (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
            typeof(System.ComponentModel.DescriptionAttribute), false);
        
        if (attributes != null && attributes.Length > 0)
            return attributes[0].Description;
        else
            return value.ToString();
    }

    /// <summary>
    /// Built from a JSON node with an "active" flag and an "ignored_sha" array. The array is read
    /// only when active is true, so an inactive filter keeps an empty list.
    /// </summary>
    public class MobileLogFilter
    {
        public bool Active = false;


        public List<string> IgnoredSHA = new List<string>();

        public Dictionary<string, DateTime> CurrentSessionSha = new Dictionary<string, DateTime>();

        public MobileLogFilter(JSONNode node)
        {
            Active = node["active"].AsBool;
            if (Active)
            {
                 JSONArray a = node["ignored_sha"].AsArray;
                 for (int i = 0; i < a.Count; ++i)
                 {
                     IgnoredSHA.Add((string)a[i]);
                 }
                 
                 Logger.Info(String.Format("Ignoring {0} shas", IgnoredSHA.Count));
            }
        }
    }

    public static MobileLogFilter MLFilter;


    public static string MACHINE_DATA_URL = "";
    public static string MARQUEE_DATA_URL = "";
    public static string ASSET_BUNDLE_URL = "";
    public static string MARKET_URL = "";

    public static string LOC_DATA_PATH = "";
    public static bool LOC_DATA_ESSENTIAL = false;
    public static string COMMON_DATA_PATH = "";
    public static bool COMMON_DATA_ESSENTIAL = false;
    public static string GENERAL_DATA_PATH = "";
    public static bool GENERAL_DATA_ESSENTIAL = false;

    public static string MIGRATE_PATH = "";

    /// <summary>
    /// Template with {0} and {1} placeholders for string.Format.
    /// </summary>
    public static string S3_PATH_TEMP = "https://s3-us-west-2.amazonaws.com/example-bucket/casino/public/asset-bundles/{0}/{1}";
    public static string COMMON_ASSET_PATH = "";

    public static string URL_TOS = "https://casino.example/tos";
    public static string URL_TOURNAMENT_RULES = "https://casino.example/rules";
    public static string URL_SPECIFIC_TOURNAMENT_RULES = "https://casino.example/tournamentrules";
    public static string URL_PRIVACY = "https://casino.example/privacy";
    public static string URL_SUPPORT = "mailto:support@studio.example";

    /// <summary>
    /// Both app-config templates take two placeholders. As const they are fixed at compile time,
    /// unlike the static host strings below, which can be reassigned.
    /// </summary>
    public const string DEV_APP_CONFIG_URL = "https://dev-static-01.studio.example/{0}/{1}/appConfig.json";
    public const string PROD_APP_CONFIG_URL = "https://static-01.studio.example/{0}/{1}/appConfig.json";

    public static string WEBSOCKET_HOST = "wss://dev.api.studio.example/gateway/";
    public static string HTTPS_HOST = "https://dev.api.studio.example/gateway/game/";
    public static string TOKEN_HOST = "https://dev.api.studio.example/auth/";
    /// <summary>
    /// Tri-state: null until Common.DetectDeviceQuality runs, then true or false.
    /// </summary>
    public static bool? isLowQualityDevice = null;
    
    public const int RELEASE_VERSION = 46;

    public static JSONNode ClientVars = null;

    public static float MAX_ACTIVE_BATCH_INTERVAL_SECONDS = 180.0f;
    public static float MAX_INACTIVE_INTERVAL_SECONDS = 120.0f;
    public static float MAX_ACTIVE_BATCH_MACHINE_INTERVAL_SECONDS = 15.0f;

    public const string URL_SCHEMA = "confetticasino://";

    // little lazy to refactor at this stage of development
    public const string PERSISTENT_GAME_OBJECT = "PersistentLoader";
    public const string SLOTS_BASE_GAME_OBJECT = "SlotsBaseGame";
    public const string MACHINE_INITIALIZER_GAME_OBJECT = "MachineInitializer";
    public const string CASH_MACHINE_CANVAS = "Cash Machine Canvas";
	public const string MACHINE_CANVAS = "Machine Canvas/Root";
    public const string LOBBY_CANVAS = "Main Canvas";
    public const int ASSET_BUNDLE_VERSION = 6;

    /// <summary>
    /// Template with one placeholder.
    /// </summary>
    public const string MACHINE_ASSET_PATH = "Assets/Art/Machines/{0}/";
    public const int GAME_ID = 1;

    public const int PROFILE_FRIEND_COUNT = 8;
    public const int IMAGE_RETRY_COUNT = 5;
    public const int FRIEND_LIST_COUNT = 5;

    public const string FB_APPLINK_URL = "https://fb.me/YOUR_APP_LINK_ID";//Gross hardcoded Facebook AppLink URL shouldn't be used.
    public static string AdjustToken = "YOUR_ADJUST_APP_TOKEN";
    public static string AdjustUniversalLink = "https://6xbf.adj.st/";
    public static string ConfettiUniversalLink = "https://links.casino.example/d/";

    public static List<Machine> AllMachines = new List<Machine>();

    /// <summary>
    /// DetectDeviceQuality matches these as case-insensitive substrings of the device model, so a
    /// short entry covers every model name that contains it.
    /// </summary>
    public static List<string> DeviceBlacklist = new List<string>()
    {
        "KFFOWI", "KFMEWI", "KFTBWI",
        "KFARWI","KFASWI","KFSAWA","KFAPWA","KFAPWI",
        "KFAPWA","KFSOWI","KFJWA","KFJWI",
        "KFTT","KFOT","Kindle Fire",
        "G570M"//LG Optimus Logic, sluggish and unsuited for current apk size.
    };
    /// <summary>
    /// Empty, so the graphics-device check matches nothing until entries are added.
    /// </summary>
    public static List<string> GraphicsBlacklist = new List<string>()
    {
    };

    public static float BATCH_API_TIMER = 60.0f;
    public static float PROFILE_UPDATE_TIMER = 300.0f; // 5 minutes

    /// <summary>
    /// Query-string template taking two tokens.
    /// </summary>
    public const string MIGRATE_PARAMS = "?fromToken={0}&toToken={1}";


    /// <summary>
    /// Accepts only the all-lower-case or all-upper-case spelling. Mixed case such as "Credits",
    /// unknown text and null all fall through to NONE, because a switch on a null string matches no
    /// case and does not throw.
    /// </summary>
    public static CURRENCY ParseCurrency(string curr)
    {
        CURRENCY currency = CURRENCY.NONE;
        switch (curr)
        {
            case "credits":
            case "CREDITS":
                {
                    currency = CURRENCY.CREDITS;
                    break;
                }
            case "hearts":
            case "HEARTS":
                {
                    currency = CURRENCY.HEARTS;
                    break;
                }
            case "fire_hearts":
            case "FIRE_HEARTS":
                {
                    currency = CURRENCY.FIRE_HEARTS;
                    break;
                }
            case "quest_ticket_01":
            case "QUEST_TICKET_01":
                {
                    currency = CURRENCY.QUEST_TICKET_01;
                    break;
                }
            case "quest_ticket_02":
            case "QUEST_TICKET_02":
                {
                    currency = CURRENCY.QUEST_TICKET_02;
                    break;
                }
        }

        return currency;
    }

    /// <summary>
    /// Runs detection lazily on first use, while the flag is still null.
    /// </summary>
    public static QUALITY GetGraphicsQuality()
    {
        if (isLowQualityDevice == null)
            Common.DetectDeviceQuality();
        
        if(isLowQualityDevice == true)
            return QUALITY.LOW;
        
        return QUALITY.HIGH;

    }

    /// <summary>
    /// Same field lookup as GetEnumDescription, but reports whether the member carries
    /// ObsoleteAttribute. The same single-named-member precondition applies.
    /// </summary>
    public static bool isEnumObsolete(System.Enum value)
    {
        ObsoleteAttribute[] attributes = (ObsoleteAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(ObsoleteAttribute), false);

        if (attributes != null && attributes.Length > 0)
        {
            return true;
        }

        return false;
    }

    // Base 16
    public static string colorToHex(Color32 color)
    {
        // Writes red, green and blue as two upper-case hex digits each and drops alpha. For
        // example, (255, 128, 0, 64) gives "FF8000".
        return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
    }

    // Convert Hex to Unity Color
    public static Color hexToColor(string hex)
    {
        // Removes "0x" and "#" wherever they appear, then needs at least six hex digits or
        // Substring throws. Alpha is read only when exactly eight characters remain; other lengths
        // ignore anything past the sixth. For example, "#FF800080" gives r 255, g 128, b 0, a 128,
        // returned as a Color through Color32's conversion.
        hex = hex.Replace("0x", "");
        hex = hex.Replace("#", "");
        byte a = 255;
        byte r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
        if (hex.Length == 8)
        {
            a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
        }
        return new Color32(r, g, b, a);
    }


    /// <summary>
    /// Shifts current UTC back a fixed ten hours with no daylight-saving adjustment, and the Kind
    /// stays Utc. For example, 03:00 UTC gives 17:00 on the previous day.
    /// </summary>
    public static DateTime GetWhiskyTime()
    {
        return DateTime.UtcNow.AddHours(-10);
    }

    /// <summary>
    /// Logs and returns 0 on any conversion failure, so a 0 result can also mean failure.
    /// Convert.ToInt32 rounds floating values to even (2.5 gives 2, 3.5 gives 4), returns 0 for
    /// null, and throws on text such as "12.5", which then yields 0 here.
    /// </summary>
    public static int SafeConvertInt32(object s)
    {
        try
        {
            return Convert.ToInt32(s);
        }
        catch (Exception e)
        {
            Logger.Warn(e.Message);
            Logger.Warn("safe_convert_failed for "+s);
        }
        return 0;
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of the input and returns 64 lower-case hex characters. A null input
    /// throws, since there is no catch.
    /// </summary>
    public static string sha256(string randomString)
    {

        var crypt = new System.Security.Cryptography.SHA256Managed();
        var hash = new StringBuilder();
        byte[] crypto = crypt.ComputeHash(Encoding.UTF8.GetBytes(randomString), 0, Encoding.UTF8.GetByteCount(randomString));
        foreach (var bit in crypto)
        {
            hash.Append(bit.ToString("x2"));
        }
        return hash.ToString();
    }
}
