/*
 * Downloads a slot machine's asset bundle and uses its contents to dress and configure the scene's
 * base game while a loading bar advances. Init is the entry coroutine: it clears any loaded
 * bundles, retries the download, loads a per-machine _INIT_PREFAB whose ASBInitData supplies
 * backgrounds, music and reel and layout tuning, and then runs processAssetBundle to load symbol
 * prefabs and a fixed series of optional feature prefabs. Every load step reports through
 * UpdateLoadingPercent, which shares the _currentItem and _totalItems counters, and through
 * Status, which logs and mirrors progress text onto the base game. An ASSET_BUNDLE_LOADED event is
 * queued once everything is applied, and the bundle is unloaded when this component is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class AssetBundleInitializer : MonoBehaviour
{
    /// <summary>
    /// Scene objects that Unity serializes on this component; Init reads their AutoResize,
    /// SpriteRenderer, Image and AutoStretchSprite components and parents the background animation
    /// under Background.
    /// </summary>
    public GameObject Cage;
    public GameObject CageBackground;
    public GameObject Background;

    /// <summary>
    /// Found by name at the start of Init; it stays null before that, so the Status setter can only
    /// log until then.
    /// </summary>
    private BaseGame _baseGame;

    private string _status = "";
    public string Status
    {
        get
        {
            return _status;
        }
        set
        {
            _status = value;
            // Unity's object truth test fails for both null and destroyed objects, so before Init
            // has found the base game, or if it has no payline text, the status is only logged.
            if (_baseGame && _baseGame.paylineText)
            {
                _baseGame.paylineText.text = value;
            }
            Logger.Log(value);
        }
    }

    [HideInInspector]
    public AssetBundle AssetBundleForGame;

    /// <summary>
    /// _currentItem counts whole load steps finished; the bar reads 1.0 when it reaches
    /// _totalItems, which starts at the fixed number of non-symbol steps and grows by the symbol
    /// count in Init.
    /// </summary>
    private int _currentItem = 0;
    private int _totalItems = 19;

    /// <summary>
    /// A granular value of zero marks one more whole step as done; a positive fraction leaves the
    /// count alone and places the bar that far into the next step, so a download can move the bar
    /// smoothly before its step is counted.
    /// </summary>
    private void UpdateLoadingPercent(string source, float granular = 0f)
    {
        if (granular == 0f)
        {
            _currentItem++;
        }
        // Integer count over integer total is cast to float first, otherwise the division would
        // truncate to 0 until the last step.
        float percentComplete = (float)_currentItem / _totalItems;

        if (granular > 0f)
        {  // we're granular in this step, estimate the total
            float startpercent = percentComplete;
            float endpercent = (float)(_currentItem + 1) / _totalItems;
            // The *100 and /100 cancel, so this is start + granular * (end - start); with
            // _currentItem 2, _totalItems 20 and granular 0.5, start is 0.10, end 0.15 and the bar
            // shows 0.125.
            percentComplete = ((granular * 100f) * (endpercent - startpercent) / 100f) + startpercent;
        }
        GameTransition.Instance.loadingPercent = percentComplete;
    }
    /// <summary>
    /// Coroutine to be run with StartCoroutine; each yield waits on a download, dialog or asset
    /// load, so the scene is configured over several frames and the queued event marks the end.
    /// </summary>
    public IEnumerator Init()
    {
        GameObject baseGameObject = Common.SafeFind("SlotsBaseGame");
        _baseGame = Common.SafeComponent(baseGameObject, typeof(BaseGame)) as BaseGame;
        // The loading circle's pulsing is turned off so its fill can show real progress from zero.
        GameTransition.Instance.loadingCircle.GetComponent<PulseColors>().enabled = false;
        GameTransition.Instance.loadingCircle.GetComponent<Image>().fillClockwise = true;
        GameTransition.Instance.loadingPercent = 0f;
        // Adds one load step per symbol, matching the one UpdateLoadingPercent call per symbol in
        // processAssetBundle.
        _totalItems += _baseGame.symbols.Length;

        // The lowercased room name doubles as the machine's folder inside the bundle and as the
        // prefix of the reload reason.
        string machine = Singleton<ApplicationManager>.Instance.CurrentRoom.Name.ToLower();

        // Unloading with true also drops every object loaded from earlier bundles, and
        // unloadBundleForGame then clears the field so the retry loop below always starts a fresh
        // download.
        AssetBundle.UnloadAllAssetBundles(true);
        unloadBundleForGame();

        // abandon trying to download the asset bundle
        int maxtries = 5;
        int currtry = 0;
        // Each pass runs one download attempt; the loop ends only once a download has stored a
        // bundle.
        while (AssetBundleForGame == null)
        {
            // After five failed attempts the player gets a one-button dialog, and once it is
            // closed the game is asked to reload with a reason naming the machine.
            if(currtry >= maxtries) {
                var data = new Dictionary<string, string>()
                {
                    {"title", "Game Assets failed to download after " + maxtries + " attempts. Please check your internet connection!"},
                };
                yield return new WaitForDialogCompletion(DialogData.DIALOG.ONE_BUTTON, data).Show();
                Logger.ReloadGame(String.Format("{0}_asset_bundle_failed_to_download", machine));
            }
            // Waits for the whole download coroutine, which sets AssetBundleForGame only on
            // success.
            yield return StartCoroutine(downloadAssetBundleForGame(Singleton<ApplicationManager>.Instance.CurrentRoom));
            currtry++;
        }

        string prefabAssetName = "Assets/Art/Machines/" + machine + "/_INIT_PREFAB.prefab";
        // Every machine must ship this prefab; it holds the ASBInitData values that are copied
        // below.
        AssetBundleRequest asyncAsset1 = loadAssetAsync(prefabAssetName);
        Status = "wait til load: " + prefabAssetName;
        yield return asyncAsset1;
        UpdateLoadingPercent("init-prefab");

        // A missing init prefab is fatal: the dialog's button callback reloads the game, and yield
        // break leaves the scene unconfigured with no loaded event queued.
        if (asyncAsset1 == null || asyncAsset1.asset == null)
        {
            Status = "problem getting prefab " + prefabAssetName;
            var data = new Dictionary<string, string>()
            {
                {"title", "An essential file failed to download, Try downloading the game again!"},
            };
            Singleton<DialogManager>.Instance.Show(DialogData.DIALOG.ONE_BUTTON, data, (string result) =>
            {
                Logger.ReloadGame("From Heart Machine");
            });
            yield break;
        }
        else
        {
            Status = "_INIT_PREFAB Loaded";
        }

        // The prefab is instantiated so its ASBInitData component can be read; the instance is
        // destroyed at the end of Init, after every value has been copied.
        GameObject _init_gb = Instantiate(asyncAsset1.asset as GameObject, Vector3.zero, Quaternion.identity);
        ASBInitData _init_data = _init_gb.GetComponent<ASBInitData>();

        // Initialize the background.
        var spriteRenderer = CageBackground.GetComponent<SpriteRenderer>();
        // Each component is checked first because the scene objects may lack it; a missing one
        // just skips that assignment.
        if (spriteRenderer)
        {
            spriteRenderer.sprite = _init_data.CageBackground;
        }
        var backgroundImage = Background.GetComponent<Image>();
        if (backgroundImage)
        {
            backgroundImage.sprite = _init_data.LandscapeBackground;
        }
        AutoStretchSprite autoStretchSprite = Background.GetComponent<AutoStretchSprite>();
        // Both orientations are handed over so the stretcher can switch images when the screen
        // turns.
        if (autoStretchSprite)
        {  // this is the all new AutoStretch that uses a AssetBundle
            autoStretchSprite.LandscapeImage = _init_data.LandscapeBackground;
            autoStretchSprite.PotraitImage = _init_data.PortraitBackground;
        }

        // Initialize the base game.
        _baseGame.horizontalReelPaddingPercent = _init_data.HorizontalPaddingPercent;
        _baseGame.verticalSymbolPaddingPercent = _init_data.VerticalPaddingPercent;
        _baseGame.bottomFrameSpacing = _init_data.BottomFrameSpacing;
        _baseGame.backgroundMusic = _init_data.BackgroundMusic;
        _baseGame.backgroundMusicVolume = _init_data.MusicVolume;
        _baseGame.freespinMusic = _init_data.FreespinMusic;
        _baseGame.freespinMusicVolume = _init_data.FreespinMusicVolume;

        // For this and the following tuning values only a positive value overrides the base game,
        // so a zero left in the init data keeps the base game's own default; for example SpinTime
        // 0 leaves spinTime unchanged.
        if (_init_data.numEdgeSymbols > 0)
        {
            _baseGame.numEdgeSymbols = _init_data.numEdgeSymbols;
        }

        if (_init_data.SpinTime > 0)
        {
            _baseGame.spinTime = _init_data.SpinTime;
        }

        if (_init_data.ExtraSpinTimePerReel > 0)
        {
            _baseGame.extraSpinTimePerReel = _init_data.ExtraSpinTimePerReel;
        }

        if (_init_data.SpinSpeed > 0)
        {
            _baseGame.spinSpeed = _init_data.SpinSpeed;
        }
        if (_init_data.EaseOutTime > 0)
        {
            _baseGame.easeOutTime = _init_data.EaseOutTime;
        }
        // The ease is compared by its underlying integer, so the enum member with value 0 also
        // means keep the default.
        if ((int)_init_data.ReelEase > 0)
        {
            _baseGame.reelEase = _init_data.ReelEase;
        }

        // Initialize the cage.
        AutoResize audoResize = Cage.GetComponent<AutoResize>();
        if (audoResize)
        {
            // Offsets and magic values are copied as they are, even when zero, while the frame
            // height and margins below follow the positive-only rule.
            audoResize.magicX = _init_data.magicX;
            audoResize.magicY = _init_data.magicY;
            audoResize.portraitOffsetX = _init_data.portraitOffsetX;
            audoResize.portraitOffsetY = _init_data.portraitOffsetY;
            audoResize.landscapeOffsetX = _init_data.landscapeOffsetX;
            audoResize.landscapeOffsetY = _init_data.landscapeOffsetY;
            if (_init_data.frameHeight > 0)
            {
                audoResize.frameHeight = _init_data.frameHeight;
            }
            if (_init_data.leftMarginLandscape > 0)
            {
                audoResize.leftMarginLandscape = _init_data.leftMarginLandscape;
            }
            if (_init_data.rightMarginLandscape > 0)
            {
                audoResize.rightMarginLandscape = _init_data.rightMarginLandscape;
            }
            if (_init_data.topMarginLandscape > 0)
            {
                audoResize.topMarginLandscape = _init_data.topMarginLandscape;
            }
            if (_init_data.bottomMarginLandscape > 0)
            {
                audoResize.bottomMarginLandscape = _init_data.bottomMarginLandscape;
            }
            // The cage is enabled and laid out now so it is placed correctly while the remaining
            // assets load.
            audoResize.enabled = true;

            audoResize.OnScreenChanged();
        }
        if (autoStretchSprite)
        {
            autoStretchSprite.enabled = true;
            autoStretchSprite.Resize(false);
        }

        // Load all of the effects and symbols into the game.
        yield return StartCoroutine(processAssetBundle(AssetBundleForGame, machine));

        // Layout runs a second time because processAssetBundle may have added objects, such as the
        // background animation under Background, after the first pass.
        if (audoResize)
        {
            audoResize.enabled = true;
            audoResize.OnScreenChanged();
        }
        if (autoStretchSprite)
        {
            autoStretchSprite.enabled = true;
            autoStretchSprite.Resize(false);
        }

        SlotWins slotWins = _baseGame.GetComponent<SlotWins>();
        // Both the SlotWins component and its particle system may be absent, in which case the
        // gradient is not applied.
        if (slotWins != null && slotWins.particles != null)
        {
            if (_init_data.particlesGradient != null) {
                // Only a gradient with more than two colour keys replaces the particles' start
                // colour; a gradient with two or fewer keys keeps the existing colour.
                if (_init_data.particlesGradient.colorKeys.Length > 2)
                {
                     // The main module is a handle onto the particle system, so setting startColor
                     // through this local copy changes the live system.
                     var particlesMain = slotWins.particles.main;
					 particlesMain.startColor = _init_data.particlesGradient;
                }
            }
        }

        // Queued after all assets are applied so listeners never see a half-configured machine.
        Event evt = new Event(this, Constants.EVENT_TYPE.ASSET_BUNDLE_LOADED, "");
        Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(evt);

		// Only the temporary instance is destroyed; the sprites, clips and values taken from it
		// still belong to the bundle and to the base game.
		Destroy(_init_gb);
    }

    /// <summary>
    /// Unloading here with true releases every asset taken from the bundle, so the machine's
    /// sprites and prefabs become invalid once this component goes away.
    /// </summary>
    private void OnDestroy()
    {
        unloadBundleForGame();
    }

    /// <summary>
    /// Performs one download attempt for the room's bundle at the current graphics quality and
    /// records how long it took; on failure it leaves AssetBundleForGame null so Init can retry.
    /// </summary>
    private IEnumerator downloadAssetBundleForGame(Machine machine)
    {
        DateTime start = DateTime.Now;
        var url = Constants.ASSET_BUNDLE_URL;
        // The bundle name is looked up per graphics quality, so each quality level is a separate
        // download and cache entry.
        var assetBundleName = Singleton<LobbyData>.Instance.GetMachineData(machine).AssetBundles[Constants.GetGraphicsQuality()];

        url += assetBundleName;

        // The bundle's file name is parsed as its version hash, so the cache reuses a stored copy
        // while the name stays the same and downloads again when the name changes.
        Hash128 hash128v2 = Hash128.Parse(assetBundleName);

        var request = WWW.LoadFromCacheOrDownload(url, hash128v2);
        Logger.Log($"DDDDDD downloadAssetBundleForGame  URL={url}");
        Status = "Downloading ";
        bool didDownload = false;
        // Polls every quarter second, adding a dot to the status each time, and feeds the
        // request's 0 to 1 progress to the bar as a fraction of the next step.
        while (!request.isDone)
        {
            didDownload = true;
            UpdateLoadingPercent("game", request.progress);
            yield return new WaitForSeconds(0.25f);
            Status += ".";
        }
        // When the request is already done on the first check, as with a cached bundle, the step
        // is counted in one go; after a polled download no whole step is added here.
        if (!didDownload)
        {
            UpdateLoadingPercent("game");
        }
        // Any error text means failure, and the field keeps its null value.
        if (request.isDone && string.IsNullOrEmpty(request.error))
        {
            AssetBundleForGame = request.assetBundle;
        }
        // The tracking event is sent for every attempt, successful or not, carrying the elapsed
        // seconds as text.
        Singleton<ApplicationManager>.Instance.API.TRACKEVENT(
        "events", "machine", machine.Name,
        "asset_bundle", "cache-load", "",
        "", (DateTime.Now - start).TotalSeconds.ToString(),
        "", "", "", "");

    }

    /// <summary>
    /// Expects AssetBundleForGame to be loaded, which Init's retry loop ensures before calling
    /// this; the caller yields on the returned request and checks its asset for null.
    /// </summary>
    AssetBundleRequest loadAssetAsync(string path)
    {
        return AssetBundleForGame.LoadAssetAsync(path);
    }

    /// <summary>
    /// Loads each symbol prefab into the base game's symbolPrefabs by index, then tries a fixed
    /// series of optional feature prefabs one after another, each missing one only noted in Status,
    /// and ends by rebuilding the global symbol pool.
    /// </summary>
    private IEnumerator processAssetBundle(AssetBundle bundle, string bundleName)
    {
        Status = "processAssetBundle " + bundle.GetHashCode();
        if (bundle == null)
        {
            yield break;
        }
        Status = "Save the bundle for future use";
        Status = "Start loading the asset from the bundle";

        // in case there's a problem with the _baseGame data, just create it
        if (_baseGame.symbols == null) {
            Debug.Log(" ABI processAssetBundle _baseGame.symbols == null!");
            _baseGame.setSymbols(new string[] { "Winbox", "scat", "P1", "P2", "P3", "P4", "A", "K", "Q", "J", "ten", "nine" });
        }
        // Resize symbolPrefabs to match the symbols
        if (_baseGame.symbols.Length < _baseGame.symbolPrefabs.Count)
        {
            _baseGame.symbolPrefabs.RemoveRange(_baseGame.symbols.Length, _baseGame.symbolPrefabs.Count - _baseGame.symbols.Length);
        }
        else if (_baseGame.symbols.Length > _baseGame.symbolPrefabs.Count)
        {
            // Capacity is raised first so the list is sized once before the nulls are appended.
            if (_baseGame.symbols.Length > _baseGame.symbolPrefabs.Capacity)
            {
                _baseGame.symbolPrefabs.Capacity = _baseGame.symbols.Length;
            }
            _baseGame.symbolPrefabs.AddRange(new GameObject[_baseGame.symbols.Length - _baseGame.symbolPrefabs.Count]);
        }

        // Load the symbols.
        for (int i = 0; i < _baseGame.symbols.Length; i++)
        {
            // Each symbol is awaited in turn, so loads run one at a time and the bar moves one
            // step per symbol whether or not the prefab was found.
            string symbol = _baseGame.symbols[i];

            if (symbol == "*")
            {
                // Currently the "*" symbol isn't included in the asset bundle.
                // This is the "lucky coin" symbol in the free spins game, which uses the winbox prefab.
                symbol = "Winbox";
            }

            string prefabAssetName = "Assets/Art/Machines/" + bundleName + "/Symbols/Prefabs/" + symbol + ".prefab";
            Status = "Start loading the asset from the bundle:" + prefabAssetName;
            AssetBundleRequest asyncAsset2 = loadAssetAsync(prefabAssetName);
            Status = "wait til load: " + prefabAssetName;
            yield return asyncAsset2;
            UpdateLoadingPercent(prefabAssetName);
            // A missing symbol prefab leaves whatever was already at that index, which may be a
            // padded null.
            if (asyncAsset2 == null || asyncAsset2.asset == null)
            {
                Status = "problem getting prefab " + i + " :" + prefabAssetName;
            }
            else
            {
                Status = "got the asset, setting it in slot game as prefab " + i + " :" + prefabAssetName;
                _baseGame.symbolPrefabs[i] = asyncAsset2.asset as GameObject;
            }
        }

        // Fill out all of the other information.

        // Reel anticipation
        string reelAnticipationPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/Symbols/Prefabs/ReelAnticipation.prefab";
        Status = "Start loading the asset from the bundle:" + reelAnticipationPrefabAssetName;
        AssetBundleRequest asyncAsset3 = loadAssetAsync(reelAnticipationPrefabAssetName);
        Status = "wait til load: " + reelAnticipationPrefabAssetName;
        yield return asyncAsset3;
        UpdateLoadingPercent(reelAnticipationPrefabAssetName);
        if (asyncAsset3 == null || asyncAsset3.asset == null)
        {
            Status = "no ReelAnticipation.prefab";
        }
        else
        {
            Status = "got the ReelAnticipation.prefab";
            GameObject reelAnticipationPrefab = asyncAsset3.asset as GameObject;
            // The anticipation effect is handed to a shared singleton rather than the base game.
            Singleton<ReelAnticipationManager>.Instance.reelAnticipationPrefab = reelAnticipationPrefab;
        }

        // Symbol disappear animation
        string disappearAnimationPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/Symbols/Prefabs/Disappear.prefab";
        Status = "Start loading the asset from the bundle:" + disappearAnimationPrefabAssetName;
        AssetBundleRequest asyncAsset4 = loadAssetAsync(disappearAnimationPrefabAssetName);
        Status = "wait til load: " + disappearAnimationPrefabAssetName;
        yield return asyncAsset4;
        UpdateLoadingPercent(disappearAnimationPrefabAssetName);
        if (asyncAsset4 == null || asyncAsset4.asset == null)
        {
            Status = "no Disappear.prefab";
        }
        else
        {
            Status = "got the Disappear.prefab";
            GameObject disappearAnimationPrefab = asyncAsset4.asset as GameObject;
            // The disappear prefab is stored only when the base game carries a TumblerGame; the
            // component is not enabled here.
            TumblerGame tumblerGame = _baseGame.GetComponent<TumblerGame>();
            if (tumblerGame != null)
            {
                tumblerGame.disappearPrefab = disappearAnimationPrefab;
            }
        }

        // Mutation multiplier
        string mutationMultiplierPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/Symbols/Prefabs/MutationMultiplier.prefab";
        Status = "Start loading the asset from the bundle:" + mutationMultiplierPrefabAssetName;
        AssetBundleRequest asyncAsset5 = loadAssetAsync(mutationMultiplierPrefabAssetName);
        Status = "wait til load: " + mutationMultiplierPrefabAssetName;
        yield return asyncAsset5;
        UpdateLoadingPercent(mutationMultiplierPrefabAssetName);
        if (asyncAsset5 == null || asyncAsset5.asset == null)
        {
            Status = "no MutationMultiplier.prefab";
        }
        else
        {
            Status = "got the MutationMultiplier.prefab";

            GameObject mutationMultiplierPrefab = asyncAsset5.asset as GameObject;
            TumblerGame tumblerGame = _baseGame.GetComponent<TumblerGame>();
            if (tumblerGame != null)
            {
                tumblerGame.mutationMultiplierPrefab = mutationMultiplierPrefab;
                // The tumbler game is switched on only when a mutation multiplier prefab arrives,
                // so a bundle with only Disappear.prefab leaves it in its prior enabled state.
                tumblerGame.enabled = true;  // for the above
            }

        }

        // Locked row
        string lockedRowPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/Symbols/Prefabs/LockedRow.prefab";
        Status = "Start loading the asset from the bundle:" + lockedRowPrefabAssetName;
        AssetBundleRequest asyncAsset6 = loadAssetAsync(lockedRowPrefabAssetName);
        Status = "wait for: " + lockedRowPrefabAssetName;
        yield return asyncAsset6;
        UpdateLoadingPercent(lockedRowPrefabAssetName);
        if (asyncAsset6 == null || asyncAsset6.asset == null)
        {
            Status = "no LockedRow.prefab";
        }
        else
        {
            Status = "got the LockedRow.prefab";
            GameObject lockedRowPrefab = asyncAsset6.asset as GameObject;
            ExpandingReels expandingReels = _baseGame.GetComponent<ExpandingReels>();
            if (expandingReels != null)
            {
                expandingReels.lockedRowPrefab = lockedRowPrefab;
                // Locked rows enable ExpandingReels only when the base game has that component.
                expandingReels.enabled = true;
            }
        }

        // Intro/outro dialog
        string introOutroDialogPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/UI/IntroOutroDialog.prefab";
        Status = "Start loading the asset from the bundle:" + introOutroDialogPrefabAssetName;
        AssetBundleRequest asyncAsset7 = loadAssetAsync(introOutroDialogPrefabAssetName);
        Status = "wait for: " + introOutroDialogPrefabAssetName;
        yield return asyncAsset7;
        UpdateLoadingPercent(introOutroDialogPrefabAssetName);
        if (asyncAsset7 == null || asyncAsset7.asset == null)
        {
            Status = "no IntroOutroDialog.prefab";
        }
        else
        {
            Status = "got the IntroOutroDialog.prefab";
            _baseGame.introOutroDialogPrefab = asyncAsset7.asset as GameObject;
        }

        // Reel overlay
        string reelOverlayPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/ReelOverlay.prefab";
        Status = "Start loading the asset from the bundle:" + reelOverlayPrefabAssetName;
        AssetBundleRequest asyncAsset8 = loadAssetAsync(reelOverlayPrefabAssetName);
        Status = "wait for: " + reelOverlayPrefabAssetName;
        yield return asyncAsset8;
        UpdateLoadingPercent(reelOverlayPrefabAssetName);
        if (asyncAsset8 == null || asyncAsset8.asset == null)
        {
            Status = "no ReelOverlay.prefab";
        }
        else
        {
            Status = "got the ReelOverlay.prefab";
            _baseGame.reelOverlayPrefab = asyncAsset8.asset as GameObject;
        }

        // Pick'em game.
        string pickemGamePrefabAssetName = "Assets/Art/Machines/" + bundleName + "/UI/PickemGame.prefab";
        Status = "Start loading the asset from the bundle:" + pickemGamePrefabAssetName;
        AssetBundleRequest asyncAsset9 = loadAssetAsync(pickemGamePrefabAssetName);
        Status = "wait for: " + pickemGamePrefabAssetName;
        yield return asyncAsset9;
        UpdateLoadingPercent(pickemGamePrefabAssetName);
        if (asyncAsset9 == null || asyncAsset9.asset == null)
        {
            Status = "no PickemGame.prefab";
        }
        else
        {
            Status = "got the PickemGame.prefab";
            _baseGame.pickemGamePrefab = asyncAsset9.asset as GameObject;
        }

        // Pay table dialog
        string payTableDialogPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/UI/PayTableDialog.prefab";
        Status = "Start loading the asset from the bundle:" + payTableDialogPrefabAssetName;
        AssetBundleRequest asyncAsset10 = loadAssetAsync(payTableDialogPrefabAssetName);
        Status = "wait for: " + payTableDialogPrefabAssetName;
        yield return asyncAsset10;
        UpdateLoadingPercent(payTableDialogPrefabAssetName);
        if (asyncAsset10 == null || asyncAsset10.asset == null)
        {
            Status = "no PayTableDialog.prefab";
        }
        else
        {
            Status = "got the PayTableDialog.prefab";
            _baseGame.payTableDialogPrefab = asyncAsset10.asset as GameObject;
        }

        // Random expanding reels
        string randomExpandingReelsInfoPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/RandomExpandingReels.prefab";
        Status = "Start loading the asset from the bundle:" + randomExpandingReelsInfoPrefabAssetName;
        AssetBundleRequest asyncAsset11 = loadAssetAsync(randomExpandingReelsInfoPrefabAssetName);
        Status = "wait for: " + randomExpandingReelsInfoPrefabAssetName;
        yield return asyncAsset11;
        UpdateLoadingPercent(randomExpandingReelsInfoPrefabAssetName);
        if (asyncAsset11 == null || asyncAsset11.asset == null)
        {
            Status = "no RandomExpandingReels.prefab";
        }
        else
        {
            Status = "got the RandomExpandingReels.prefab";
            GameObject randomExpandingReelsInfoPrefab = asyncAsset11.asset as GameObject;
            // The RandomExpandingReels prefab only carries settings: it is instantiated to read
            // its info component, the values are copied onto the base game's component, which is
            // enabled, and the instance is then destroyed.
            if (randomExpandingReelsInfoPrefab != null)
            {
                GameObject gameObject = Instantiate(randomExpandingReelsInfoPrefab);
                RandomExpandingReelsInfo randomExpandingReelsInfo = gameObject.GetComponent<RandomExpandingReelsInfo>();
                if (randomExpandingReelsInfo != null)
                {
                    RandomExpandingReels randomExpandingReels = _baseGame.GetComponent<RandomExpandingReels>();
                    if (randomExpandingReels != null)
                    {
                        randomExpandingReels.rowHeight = randomExpandingReelsInfo.rowHeight;
                        randomExpandingReels.maxRows = randomExpandingReelsInfo.maxRows;
                        randomExpandingReels.numStartingRows = randomExpandingReelsInfo.numStartingRows;
                        randomExpandingReels.enabled = true;
                        Destroy(gameObject);
                    }
                    else
                    {
                        Debug.Log(" AssetBundleInitializer.processAssetBundle randomExpandingReels was null!");
                    }
                }
                else
                {
                    Debug.Log(" AssetBundleInitializer.processAssetBundle randomExpandingReelsInfo was null!");
                }
            }
            else
            {
                Debug.Log(" AssetBundleInitializer.processAssetBundle randomExpandingReelsInfoPrefab was null!");
            }
        }

        // Special effects
        string specialEffectsPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/SpecialEffects.prefab";
        Status = "Start loading the asset from the bundle:" + specialEffectsPrefabAssetName;
        AssetBundleRequest asyncAsset12 = loadAssetAsync(specialEffectsPrefabAssetName);
        Status = "wait for: " + specialEffectsPrefabAssetName;
        yield return asyncAsset12;
        UpdateLoadingPercent(specialEffectsPrefabAssetName);

        if (asyncAsset12 == null || asyncAsset12.asset == null)
        {
            Status = "no SpecialEffects.prefab";
        }
        else
        {
            Status = "got the SpecialEffects.prefab";
            GameObject specialEffectsInfoPrefab = asyncAsset12.asset as GameObject;
            if (specialEffectsInfoPrefab != null)
            {
                // Same pattern as the expanding reels: the info instance is read, its prefab,
                // animation names and clips are copied, and the instance is destroyed once the
                // copy is done.
                GameObject gameObject = Instantiate(specialEffectsInfoPrefab);
                MachineSpecialEffectsInfo machineSpecialEffectsInfo = gameObject.GetComponent<MachineSpecialEffectsInfo>();
                if (machineSpecialEffectsInfo != null)
                {
                    MachineSpecialEffects machineSpecialEffects = _baseGame.GetComponent<MachineSpecialEffects>();
                    if (machineSpecialEffects != null)
                    {
                        machineSpecialEffects.machineSpecialEffectsPrefab = machineSpecialEffectsInfo.machineSpecialEffectsPrefab;
                        machineSpecialEffects.onExpandReelsAnimationName = machineSpecialEffectsInfo.onExpandReelsAnimationName;
                        machineSpecialEffects.onExpandedReelsCompletedAnimationName = machineSpecialEffectsInfo.onExpandedReelsCompletedAnimationName;
                        machineSpecialEffects.onExpandReelsAudioClip = machineSpecialEffectsInfo.onExpandReelsAudioClip;
                        machineSpecialEffects.onExpandedReelsCompletedAudioClip = machineSpecialEffectsInfo.onExpandedReelsCompletedAudioClip;
                        // The active game names are copied into a new list so the base game's list
                        // is its own.
                        machineSpecialEffects.activeGameNames = new List<string>(machineSpecialEffectsInfo.activeGameNames);
                        machineSpecialEffects.enabled = true;
                        Destroy(gameObject);
                        Debug.Log(" AssetBundleInitializer.processAssetBundle machineSpecialEffects enabled!");
                    }
                    else
                    {
                        Debug.Log(" AssetBundleInitializer.processAssetBundle machineSpecialEffects was null!");
                    }
                }
                else
                {
                    Debug.Log(" AssetBundleInitializer.processAssetBundle machineSpecialEffectsInfo was null!");
                }
            }
            else
            {
                Debug.Log(" AssetBundleInitializer.processAssetBundle specialEffectsInfoPrefab was null!");
            }
        }

        // Machine topper.
        string topperPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/Topper.prefab";
        Status = "Start loading the asset from the bundle: " + topperPrefabAssetName;
        AssetBundleRequest asyncAsset13 = loadAssetAsync(topperPrefabAssetName);
        Status = "wait for: " + topperPrefabAssetName;
        yield return asyncAsset13;
        UpdateLoadingPercent(topperPrefabAssetName);
        if (asyncAsset13 == null || asyncAsset13.asset == null)
        {
            Status = "no Topper.prefab";
        }
        else
        {
            Status = "got the Topper.prefab";
            GameObject topperPrefab = asyncAsset13.asset as GameObject;
            // The topper prefab itself is assigned, not an instance; the MachineTopper component
            // is enabled to use it.
            if (topperPrefab != null)
            {
                MachineTopper machineTopper = _baseGame.GetComponent<MachineTopper>();

                if (machineTopper != null)
                {
                    machineTopper.topperPrefab = topperPrefab;
                    machineTopper.enabled = true;
                    Debug.Log(" AssetBundleInitializer.processAssetBundle machineTopper enabled!");
                }
                else
                {
                    Debug.Log(" AssetBundleInitializer.processAssetBundle machineTopper was null!");
                }
            }
            else
            {
                Debug.Log(" AssetBundleInitializer.processAssetBundle topperPrefab was null!");

            }
        }

        // Machine sounds.
        string machineSoundsPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/Audio/MachineSounds.prefab";
        Status = "Start loading the asset from the bundle:" + machineSoundsPrefabAssetName;
        AssetBundleRequest asyncAsset14 = loadAssetAsync(machineSoundsPrefabAssetName);
        Status = "wait for: " + machineSoundsPrefabAssetName;
        yield return asyncAsset14;
        UpdateLoadingPercent(machineSoundsPrefabAssetName);
        if (asyncAsset14 == null || asyncAsset14.asset == null)
        {
            Status = "no MachineSounds.prefab";
        }
        else
        {
            Status = "got the MachineSounds.prefab";
            GameObject machineSoundsInfoPrefab = asyncAsset14.asset as GameObject;
            if (machineSoundsInfoPrefab != null)
            {
                GameObject gameObject = Instantiate(machineSoundsInfoPrefab);
                MachineSoundsInfo machineSoundsInfo = gameObject.GetComponent<MachineSoundsInfo>();
                if (machineSoundsInfo != null)
                {
                    // The audio player is found by scene object name, not through the base game.
                    GameObject machineSounds = GameObject.Find("MachineAudioPlayer");
                    if (machineSounds != null)
                    {
                        MachineAudioPlayer machineAudioPlayer = machineSounds.GetComponent<MachineAudioPlayer>();
                        if (machineAudioPlayer != null)
                        {
                            // Entries are written through the dictionary indexer, so a duplicate
                            // key in the bundle overwrites the earlier clip or volume instead of
                            // throwing.
                            foreach (MachineSoundsInfo.winningAnimationClipEntry entry in machineSoundsInfo.listOfWinningAnimationClips)
                            {
                                machineAudioPlayer.winningAnimationClips[entry.key] = entry.clip;
                            }

                            foreach (MachineSoundsInfo.clipVolumeEntry entry in machineSoundsInfo.listOfClipVolumes)
                            {
                                machineAudioPlayer.clipVolumes[entry.clip] = entry.volume;
                            }
                            Destroy(gameObject);
                        }
                        else
                        {
                            Debug.Log(" ABI machineAudioPlayer component not found!");
                        }
                    }
                    else
                    {

                        Debug.Log(" ABI machineAudioPlayerGameObject not found!");
                    }
                }
                else
                {
                    Debug.Log(" AssetBundleInitializer.processAssetBundle machineSoundsInfo was null!");
                }
            }
            else
            {
                Debug.Log(" AssetBundleInitializer.processAssetBundle machineSoundsInfoPrefab was null!");
            }
        }


        // Background Animation
        string backgroundAnimationPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/BackgroundAnimation.prefab";
        Status = "Start loading the asset from the bundle:" + backgroundAnimationPrefabAssetName;
        AssetBundleRequest asyncAsset15 = loadAssetAsync(backgroundAnimationPrefabAssetName);
        Status = "wait for: " + backgroundAnimationPrefabAssetName;
        yield return asyncAsset15;
        UpdateLoadingPercent(backgroundAnimationPrefabAssetName);
        if (asyncAsset15 == null || asyncAsset15.asset == null)
        {
            Status = "no BackgroundAnimation.prefab";
        }
        else
        {
            Status = "got the BackgroundAnimation.prefab";
            var go = asyncAsset15.asset as GameObject;
            
            // Unlike the other prefabs this one is instantiated straight away as a child of
            // Background, so it follows the background's layout; it is activated only after its
            // shaders are reapplied.
            GameObject backgroundAnimationPrefab = Instantiate(go, Background.transform);
            CommonExtensions.CommonExtensions.ReapplyShaders(backgroundAnimationPrefab);
            backgroundAnimationPrefab.SetActive(true);
        }

        // Landscape Intro/outro dialog
        string landscapeIntroOutroDialogPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/UI/Landscape_IntroOutroDialog.prefab";
        Status = "Start loading the asset from the bundle:" + landscapeIntroOutroDialogPrefabAssetName;
        AssetBundleRequest asyncAsset16 = loadAssetAsync(landscapeIntroOutroDialogPrefabAssetName);
        Status = "wait for: " + landscapeIntroOutroDialogPrefabAssetName;
        yield return asyncAsset16;
        UpdateLoadingPercent(landscapeIntroOutroDialogPrefabAssetName);
        if (asyncAsset16 == null || asyncAsset16.asset == null)
        {
            Status = "no Landscape_IntroOutroDialog.prefab";
        }
        else
        {
            Status = "got the Landscape_IntroOutroDialog.prefab";
            _baseGame.landscapeIntroOutroDialogPrefab = asyncAsset16.asset as GameObject;
        }
     
        
        // Landscape Pick'em game
        string landscapePickemGamePrefabAssetName = "Assets/Art/Machines/" + bundleName + "/UI/Landscape_PickemGame.prefab";
        Status = "Start loading the asset from the bundle:" + landscapePickemGamePrefabAssetName;
        AssetBundleRequest asyncAsset17 = loadAssetAsync(landscapePickemGamePrefabAssetName);
        Status = "wait for: " + landscapePickemGamePrefabAssetName;
        yield return asyncAsset17;
        UpdateLoadingPercent(landscapePickemGamePrefabAssetName);
        if (asyncAsset17 == null || asyncAsset17.asset == null)
        {
            Status = "no Landscape_PickemGame.prefab";
        }
        else
        {
            Status = "got the Landscape_PickemGame.prefab";
            _baseGame.landscapePickemGamePrefab = asyncAsset17.asset as GameObject;
        }


        // SlotWins (should come last to preserve other settings)
        string slotWinsPrefabAssetName = "Assets/Art/Machines/" + bundleName + "/SlotWins.prefab";
        Status = "Start loading the asset from the bundle:" + slotWinsPrefabAssetName;
        AssetBundleRequest asyncAsset18 = loadAssetAsync(slotWinsPrefabAssetName);
        Status = "wait for: " + slotWinsPrefabAssetName;
        yield return asyncAsset18;
        UpdateLoadingPercent(slotWinsPrefabAssetName);
        if (asyncAsset18 == null || asyncAsset18.asset == null)
        {
            Status = "no SlotWins.prefab";
        }
        else
        {
            Status = "got the SlotWins.prefab";
            // The component on the bundle prefab serves as the template; its concrete type decides
            // which class is added below.
            SlotWins slotWins = (asyncAsset18.asset as GameObject).GetComponent<SlotWins>(); // probably better to implicitly figure out the component type?
            SlotWins slotWinsOnBaseGame = _baseGame.gameObject.GetComponent<SlotWins>();
            // When the base game has no SlotWins component, nothing is added and
            // _baseGame.slotWins keeps its old value.
            if (slotWinsOnBaseGame != null)
            {
                // The old component is disabled at once, because Destroy only takes effect at the
                // end of the frame.
                slotWinsOnBaseGame.enabled = false;
                // We need to destroy the old slot wins component first.
				StartCoroutine(RemoveComponent(slotWinsOnBaseGame));
				// Adding by the template's runtime type keeps any subclass of SlotWins that the
				// machine uses; its values are then copied in from the template and the base game
				// is pointed at the new component.
				Component addedSlotWins = _baseGame.gameObject.AddComponent(slotWins.GetType());
				Common.GetCopyOf(addedSlotWins, slotWins);
				_baseGame.slotWins = addedSlotWins as SlotWins;
            }
        }

        Status = "all prefabs loaded. RECREATING";
        // Runs after every symbol and feature prefab has been assigned, so the pool sees the final
        // symbolPrefabs list.
        _baseGame.initGlobalSymbolPool();

        Status = "processAssetBundle complete";
    }

    /// <summary>
    /// Started without being awaited; Destroy removes the component at the end of the current frame
    /// and the coroutine then waits one frame.
    /// </summary>
    private IEnumerator RemoveComponent(Component component)
    {
        Destroy(component);
        yield return null;
    }

    //Stop main game asset bundle
    void unloadBundleForGame()
    {
        Logger.Info("Unloading Bundle");
        if (AssetBundleForGame != null)
        {
            // Unloading with true also destroys objects already loaded from this bundle, and the
            // field is cleared so Init's retry loop will download again.
            AssetBundleForGame.Unload(true);
            AssetBundleForGame = null;
        }
    }


    /// <summary>
    /// Always returns the same folder name whatever platform is running.
    /// </summary>
    public static string getOSFolderName()
    {
        return "Android";
    }

}
