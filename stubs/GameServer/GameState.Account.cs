// Stand-in for the game server's account state: full accounts by e-mail with their access codes (data/accounts.json),
// account creation and the guest-to-full migration, and the first-time tutorial's steps (data/ftue.json).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServerStandIn;

public sealed partial class User
{
    /// <summary>The code a full account proves its e-mail with: a prefix the client shows ("RB-"), then the digits the player types.</summary>
    public string AccessCode = "";
    /// <summary>Index of the user's step in the tutorial; -1: not in the tutorial.</summary>
    public int FtueStep = -1;
}

public sealed partial class GameState
{
    /// <summary>The tutorial step new users (issue_token) start at, e.g. "step_0"; null: no tutorial.</summary>
    public string Tutorial;

    private readonly Dictionary<string, User> usersByEmail = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
    // Accounts made by migrate_user (allow_create) whose migration GET has not come yet: full token -> (guest, e-mail).
    private readonly Dictionary<string, KeyValuePair<User, string>> createdAccounts = new Dictionary<string, KeyValuePair<User, string>>();
    private string ftueKey = "";
    private JsonArray ftueSteps = new JsonArray();

    private void LoadAccounts(string dataDir)
    {
        string accounts = Path.Combine(dataDir, "accounts.json");
        if (File.Exists(accounts))
        {
            foreach (JsonNode a in JsonNode.Parse(File.ReadAllText(accounts))["accounts"].AsArray())
            {
                User u = NewUser(Guid.NewGuid().ToString("N"));
                u.UserType = "full";
                u.Email = (string)a["email"];
                u.AccessCode = (string)a["access_code"];
                u.FirstName = (string)a["first_name"] ?? "";
                u.LastName = (string)a["last_name"] ?? "";
                u.Credits = ReadLong(a["credits"]);
                u.Xp = ReadLong(a["xp"]);
                usersByEmail[u.Email] = u;
            }
        }
        string ftue = Path.Combine(dataDir, "ftue.json");
        if (File.Exists(ftue))
        {
            JsonNode f = JsonNode.Parse(File.ReadAllText(ftue));
            ftueKey = (string)f["ftue_key"];
            ftueSteps = f["steps"].AsArray();
        }
    }

    #region Accounts

    private static bool ValidEmail(string email)
    {
        return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }

    private static string Prefix(string accessCode)
    {
        int dash = accessCode.IndexOf('-');
        return dash >= 0 ? accessCode.Substring(0, dash + 1) : "";
    }

    private static JsonObject AccountCard(User account)
    {
        string display = (account.FirstName + " " + account.LastName).Trim();
        return new JsonObject { ["user_id"] = account.Id, ["display_name"] = display.Length > 0 ? display : "Player " + account.Id };
    }

    /// <summary>
    /// migrate_user: an e-mail of a full account asks for its access code (status access_code with the code's prefix),
    /// and the right code answers success with the account's full token (a wrong one: failed_access_code); an unknown
    /// e-mail makes a new full account when allow_create is set (success with its new token), else no_existing_user.
    /// </summary>
    public JsonObject MigrateUser(User guest, string email, bool allowCreate, string accessCode)
    {
        if (!ValidEmail(email))
        {
            return new JsonObject { ["status"] = "invalid_email" };
        }
        User account;
        if (usersByEmail.TryGetValue(email, out account))
        {
            if (string.IsNullOrEmpty(accessCode))
            {
                Console.WriteLine($"  mail to {email}: access code {account.AccessCode}");
                return new JsonObject { ["status"] = "access_code", ["prefix"] = Prefix(account.AccessCode), ["user"] = AccountCard(account) };
            }
            if (accessCode != account.AccessCode)
            {
                return new JsonObject { ["status"] = "failed_access_code", ["prefix"] = Prefix(account.AccessCode), ["user"] = AccountCard(account) };
            }
            return new JsonObject { ["status"] = "success", ["full_token"] = account.Token, ["user"] = AccountCard(account) };
        }
        if (!allowCreate)
        {
            return new JsonObject { ["status"] = "no_existing_user" };
        }
        string fullToken = Guid.NewGuid().ToString("N");
        createdAccounts[fullToken] = new KeyValuePair<User, string>(guest, email);
        return new JsonObject { ["status"] = "success", ["full_token"] = fullToken };
    }

    /// <summary>get_user_for_account_selection: whether a full account has this e-mail.</summary>
    public JsonObject AccountSelection(string email)
    {
        User account;
        if (email != null && usersByEmail.TryGetValue(email, out account))
        {
            return new JsonObject { ["success"] = true, ["user"] = AccountCard(account) };
        }
        return new JsonObject { ["success"] = false };
    }

    /// <summary>
    /// The migration GET: a guest's token moves to the full token. A token of an account made by migrate_user becomes
    /// the guest's own (the guest turns full, keeping its progress, with a new access code); a token of an existing
    /// full account is taken as it is. False when either token is unknown.
    /// </summary>
    public bool Migrate(string fromToken, string toToken)
    {
        User guest;
        if (string.IsNullOrEmpty(fromToken) || !usersByToken.TryGetValue(fromToken, out guest))
        {
            return false;
        }
        KeyValuePair<User, string> created;
        if (createdAccounts.TryGetValue(toToken, out created))
        {
            if (created.Key != guest)
            {
                return false;
            }
            createdAccounts.Remove(toToken);
            guest.UserType = "full";
            guest.Email = created.Value;
            guest.AccessCode = RandomString(2, "ABCDEFGHJKLMNPQRSTUVWXYZ") + "-" + RandomString(4, "0123456789");
            guest.Token = toToken;
            usersByToken[toToken] = guest;
            usersByEmail[guest.Email] = guest;
            return true;
        }
        User full;
        return usersByToken.TryGetValue(toToken, out full) && full.UserType == "full";
    }

    #endregion

    #region Tutorial

    /// <summary>The index of a tutorial step by its name; -1 for none.</summary>
    private int FtueIndex(string step)
    {
        for (int i = 0; step != null && i < ftueSteps.Count; i++)
        {
            if ((string)ftueSteps[i]["step"] == step)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>The user's tutorial step ({step, scene, ...} of data/ftue.json), or null.</summary>
    public JsonObject FtueStepOf(User u)
    {
        return u.FtueStep >= 0 && u.FtueStep < ftueSteps.Count ? ftueSteps[u.FtueStep].AsObject() : null;
    }

    /// <summary>Moves the user on to the next step; past the last one the tutorial is over.</summary>
    public void AdvanceFtue(User u)
    {
        u.FtueStep = u.FtueStep + 1 < ftueSteps.Count ? u.FtueStep + 1 : -1;
    }

    /// <summary>
    /// The tutorial's comp package (a step's "comp"): the two-hour gift's coins through its multiplier wheel, landing on
    /// the step's slice; the player gets the coins times that slice's multiplier. wheel is the wheel's outcome; the
    /// rewards hold the coins and the spin_wheel reward that names it.
    /// </summary>
    public JsonArray FtueComp(User u, JsonNode comp, out JsonObject wheel)
    {
        long credits = ReadLong(comp["base_credits"]);
        JsonArray multipliers = comp["multipliers"].AsArray();
        int selected = (int)ReadLong(comp["selected_slice"]);
        var slices = new JsonArray();
        foreach (JsonNode m in multipliers)
        {
            slices.Add(new JsonObject { ["client_data"] = new JsonObject { ["multiplier"] = ReadLong(m) } });
        }
        string key = NewBonusKey("wheel");
        wheel = new JsonObject { ["key"] = key, ["type"] = "reward_multiplier", ["base_multiplier"] = credits, ["slices"] = slices, ["selected_slice"] = selected };
        u.Credits += credits * ReadLong(multipliers[selected]);
        return new JsonArray
        {
            new JsonObject { ["type"] = "currency", ["currency_name"] = "credits", ["amount"] = credits },
            new JsonObject { ["type"] = "spin_wheel", ["wheel_key"] = key },
        };
    }

    /// <summary>The ftue block (session and game_user_changes) of a user in the tutorial: ftue_key and step {step, scene}.</summary>
    private void AddFtue(User u, JsonObject target)
    {
        JsonObject step = FtueStepOf(u);
        if (step != null)
        {
            target["ftue"] = new JsonObject
            {
                ["ftue_key"] = ftueKey,
                ["step"] = new JsonObject { ["step"] = (string)step["step"], ["scene"] = (string)step["scene"] },
            };
        }
    }

    #endregion
}
