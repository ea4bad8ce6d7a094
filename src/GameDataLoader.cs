/*
 * Downloads common symbol data and per-machine game data over HTTP, parses the JSON and keeps the
 * results on this singleton for the selected game. Common data is parsed inside a threaded
 * coroutine and stored as commonSymbols. Each game download replaces the GameData map and the
 * games flag table, both keyed by game name, and getBaseGame and getFeatureGame search that table.
 * The static GetColor reads the Colors map of the loader held by ApplicationManager, and quitting
 * saves persistent data and PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using UnityEngine;

using Pathfinding.Serialization.JsonFx;

using BestHTTP;

/// <summary>
/// Loads client data and game data.
/// 	It's also holding game data for the currently-selected game.
/// </summary>
public class GameDataLoader : Singleton<GameDataLoader>, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged(string name)
    {
        // The handler is copied to a local first so it cannot become null between the check and
        // the call if the last subscriber unsubscribes.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(name));
        }
    }

    private CommonSymbols _commonSymbols;
    public CommonSymbols commonSymbols
    {
        get
        {
            return _commonSymbols;
        }
        // Assignments are ignored; the field is only filled when common data is parsed.
        set {}
    }

    private Dictionary<string, GameData> gd = new Dictionary<string, GameData>();
    public Dictionary<string, GameData> GameData
    {
        get
        {
            return gd;
        }
        set {}
    }

    public List<long> BetLevels;
    private long _maxWagerAllowed;
    public long MaxWagerAllowed
    {
        get { return _maxWagerAllowed; }
        set
        {
            _maxWagerAllowed = value;
            // Only MaxWagerAllowed raises PropertyChanged; LastWageredAmount does not notify.
            OnPropertyChanged("MaxWagerAllowed");
        }
    }
    private long _lastWageredAmount;
    public long LastWageredAmount
    {
        get
        {
            return _lastWageredAmount;
        }
        set
        {
            _lastWageredAmount = value;
        }
    }
    public int CurrentBetLevelIndex;
	
	/// <summary>
	/// Maps each game name to {"base": flag, "feature": !flag}, so exactly one of the two entries
	/// is true per game.
	/// </summary>
	private Dictionary<string, Dictionary<string, bool>> games = new Dictionary<string, Dictionary<string, bool>>();

    void Start()
    {
    }

	/// <summary>
	/// Downloads the common data to get the list of symbols.
	/// </summary>
	public void DownloadCommonData()
	{
		Logger.Info("Starting common data download");
		HTTPRequest request = new HTTPRequest(new Uri(Constants.COMMON_DATA_PATH), OnCommonDataDownloaded);
		request.OnProgress = OnDownloadProgress;
		request.Send();
	}

    public delegate void DownloadGameCallback();

    /// <summary>
    /// Downloads a game.
    /// </summary>
    /// <param name="machine">Machine.</param>
    /// <param name="md">Md.</param>
    public void DownloadGame(Machine machine, MachineData md, DownloadGameCallback cb)
    {
        // For a machine named "Lucky7" with MathAsset "Math.json" the request goes to
        // MACHINE_DATA_URL + "lucky7/math.json", because the whole URL is lowercased again below.
        string url = Constants.MACHINE_DATA_URL + machine.Name.ToLower() + "/" + md.MathAsset;
        HTTPRequest gameRequest = new HTTPRequest(new Uri(url.ToLower()), (request, response) => {
            // cb runs after parsing even if parsing failed, since OnGameDataDownloaded catches its
            // own exceptions.
            OnGameDataDownloaded(request, response); cb();
        }).Send();

        Logger.Info("Downloading " + machine + " from " + url);
        gameRequest.OnProgress = OnDownloadProgress;
    }

    public static Color white = new Color(1, 1, 1);
    public static Color GetColor(ColorKey key)
    {
        // Reads Colors from the ApplicationManager's loader component, not from this instance;
        // falls back to white when the manager is absent or the key is missing.
        if (Singleton<ApplicationManager>.Instance != null && Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.Colors.ContainsKey(key))
        {
            return Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.Colors[key];
        }
        return white;
    }
    public Dictionary<ColorKey, Color> Colors = new Dictionary<ColorKey, Color>();

    //Called when Client data downloaded
    private void OnClientDataDownloaded(HTTPRequest request, HTTPResponse response)
    {
        //Bet Amount
        BetLevels.Clear();
        try
        {
            // Expects a "bet_levels" array; each entry is read as a 64-bit integer and appended in
            // order.
            JSONNode bet_levels = JSON.Parse(response.DataAsText)["bet_levels"];
            for (int i = 0; i < bet_levels.Count; i++)
            {
                long betAmount = bet_levels[i].AsInt64;
                BetLevels.Add(betAmount);
            }
        }
        catch (Exception)
        {
            Logger.Info("Empty Bet Levels, setting bet to 100");
        }
    }

    //Called when game data is downloaded
    private void OnGameDataDownloaded(HTTPRequest request, HTTPResponse response)
    {
        // Both maps are cleared before parsing, so a failed parse leaves them empty or holding
        // only the games read before the failure.
        gd.Clear();
        games.Clear();
		try
		{
			var node = JSON.Parse(response.DataAsText);

			//Get all of the games
            var numGames = node["games"]["game"].Count;
            for (int i = 0; i < numGames; i++)
            {
                JSONNode thisGame = node["games"]["game"][i];
				// A duplicate game name makes Add throw; the catch below logs it, and the games
				// added before it stay.
				var theGameName = (string) thisGame["basic_info"]["name"];
				var baseGame = thisGame["basic_info"]["base_game"].AsBool;
				Dictionary<string, bool> dict = new Dictionary<string, bool>();
				dict.Add("base", baseGame);
				dict.Add("feature", !baseGame);
				games.Add(theGameName, dict);

                // GameData receives the whole root node plus this game's index rather than just
                // thisGame.
                gd.Add(theGameName, new GameData(node, i));
			}
		
		}
		catch (System.Exception e)
		{
			Logger.Error("JSON Decode Exception " + e.Message + " response=" + (response != null ? response.DataAsText : "null"));
		}
	}

    /// <summary>
    /// Gets the name of the base game.
    /// </summary>
    /// <returns>The base game.</returns>
    public string getBaseGame()
	{
		// Returns the first game in dictionary enumeration order whose "base" flag is true,
		// skipping a game named "mapping"; null if none match.
		foreach (KeyValuePair<string, Dictionary<string, bool>> game in games)
		{
			foreach (KeyValuePair<string, bool> keyValue in game.Value)
			{
				if(keyValue.Key == "base" && keyValue.Value)
				{
					if(game.Key != "mapping")
					{
						return game.Key;
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Gets the name of the feature game.
	/// </summary>
	/// <returns>The feature game.</returns>
	public string getFeatureGame()
	{
		// Unlike getBaseGame, no name is excluded here, so the first game with "feature" true is
		// returned.
		foreach (KeyValuePair<string, Dictionary<string, bool>> game in games)
		{
			foreach (KeyValuePair<string, bool> keyValue in game.Value)
			{
				if(keyValue.Key == "feature" && keyValue.Value)
				{
					return game.Key;
				}
			}
		}
		return null;
	}

    private void loadColors(JSONNode colors)
    {
        // JSON keys are the lowercased enum names, e.g. "winbox"; when the lookup yields null,
        // "#FFFFFF" is used.
        string tmp = ColorKey.WINBOX.ToString().ToLower();
        Colors[ColorKey.WINBOX] = Constants.hexToColor((string)(colors[tmp] ?? "#FFFFFF"));
        tmp = ColorKey.WINLINE_START.ToString().ToLower();
        Colors[ColorKey.WINLINE_START] = Constants.hexToColor((string)(colors[tmp] ?? "#FFFFFF"));
        tmp = ColorKey.WINLINE_END.ToString().ToLower();
        Colors[ColorKey.WINLINE_END] = Constants.hexToColor((string)(colors[tmp] ?? "#FFFFFF"));
    }

    public enum ColorKey { WINBOX, WINLINE_START, WINLINE_END };
    public void OnCommonDataDownloaded(HTTPRequest request, HTTPResponse response)
    {
        if(response != null && response.IsSuccess)
        {
            Logger.Info("Common Data Downloaded");
            try
            { 
                // commonSymbols stays unassigned until the threaded work finishes, so readers
                // right after this call can still see null.
                StartCoroutine(CoroutineUtils.DoThreaded(() =>
                {
                    var node = JSON.Parse(response.DataAsText);
				    //Get all of the common symbols
				    _commonSymbols = new CommonSymbols(node["symbols"]);
                }));
            }
            catch (Exception e)
            {
				Logger.Error("JSON Decode Exception " + e.Message);
            }
        }
        else
        {
			Logger.Info("Common Data Failed");
        }
    }

    void OnDownloadProgress(HTTPRequest request, long downloaded, long length)
    {

    }

    void OnApplicationQuit()
    {
        // Persistent data is saved first, then PlayerPrefs are flushed to disk.
        PersistentDataManager.Save();

        // We can safely save player prefs here too since Save() doesn't check for dirty flags or throttles
        PlayerPrefs.Save();
    }
}
