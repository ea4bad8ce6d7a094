/*
 * Builds one machine's lobby entry from a JSON node, tracks whether that machine's asset bundle
 * for the current graphics quality is in Unity's cache, and runs the coroutine that downloads it.
 * The constructor parses the fields, resolves a bundle name for each quality, registers a new
 * Machine in Constants.AllMachines and sets the first status from isCached. Every MachineStatus
 * assignment raises PropertyChanged, so observers see each move between DOWNLOAD, DOWNLOADING and
 * CACHED. DownloadGame waits for any request still held in activeRequest, downloads, reports
 * progress and then sets the status again from the cache. Machine compares by Name, so two
 * separately built instances with the same key are equal.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;  

public class MachineData : INotifyPropertyChanged {
  public enum CACHE_STATUS {
    CACHED,
    DOWNLOADING,
    DOWNLOAD
  };
  
  private string key;
  private Machine Machine;
  public string Title;
  public string Description;
  public string MathAsset;
  
  public Machine MACHINE {
      get {
          return Machine;
      }
  }

  private MachineAvailability av;

  public MachineAvailability Availability {
      get {
          return av;
      }
  }

  private CACHE_STATUS _status;
  
  public List<long> AllowedWagers = new List<long>();

  public List<string> WagerSetKeys = new List<string>();

  public Dictionary<Constants.QUALITY, string> AssetBundles = new Dictionary<Constants.QUALITY, string>();

  // Request of the most recent download, checked before a new one starts
  private WWW activeRequest;

  // Create notify change
  public event PropertyChangedEventHandler PropertyChanged;
  protected void OnPropertyChanged(string name)
  {
    // Copying the delegate to a local means the null check and the call see the same subscriber
    // list, even if a handler unsubscribes in between.
    PropertyChangedEventHandler handler = PropertyChanged;
    if (handler != null) {
      handler(this, new PropertyChangedEventArgs(name));
    }
  }

  public CACHE_STATUS MachineStatus {
    get {
      return _status;
    }
    set {
      // The event fires on every assignment, even when the value is unchanged.
      _status = value;
      OnPropertyChanged("MachineStatus");
    }
  }

  public MachineData (JSONNode machineData) {
    key = (string)machineData ["key"];

    Machine = new Machine(key);
    // The constructor does not check for duplicates, so building two MachineData objects with the
    // same key adds two equal Machines to the shared list.
    Constants.AllMachines.Add(Machine);
    Title = (string)machineData ["title"];
    Description = (string)machineData ["description"];
    MathAsset = (string)machineData ["math_asset"];
    // Each quality falls back to the shared default and then to the single asset_bundle field. For
    // example, with only "default": "x", all three qualities map to "x".
    AssetBundles[Constants.QUALITY.LOW] = (string)machineData["asset_bundles"]["low"] ?? (string)machineData["asset_bundles"]["default"] ?? (string)machineData["asset_bundle"];
    AssetBundles[Constants.QUALITY.MED] = (string)machineData["asset_bundles"]["med"] ?? (string)machineData["asset_bundles"]["default"] ?? (string)machineData["asset_bundle"];
    AssetBundles[Constants.QUALITY.HIGH] = (string)machineData["asset_bundles"]["high"] ?? (string)machineData["asset_bundles"]["default"] ?? (string)machineData["asset_bundle"];
    
      if (machineData["wager_set_keys"] != null) {
      foreach (JSONNode wagerSetKey in machineData["wager_set_keys"].AsArray)
        WagerSetKeys.Add((string)wagerSetKey);
    }

    av = new MachineAvailability (machineData["availability"]);
    // The placeholders are out of argument order: {2} is the LOW bundle's file name and {1} is
    // MathAsset.
    Logger.Info(String.Format("Key: {0} ASBAsset: {2} MathAsset: {1}", key, MathAsset, Path.GetFileNameWithoutExtension(AssetBundles[Constants.QUALITY.LOW])));

    // The result depends on the graphics quality at construction time.
    if (isCached()) {
      MachineStatus = CACHE_STATUS.CACHED;
    } else {
      MachineStatus = CACHE_STATUS.DOWNLOAD;
    }
  }

  public bool isUnlocked() {
    return av.LOCKED_STATUS == MachineAvailability.STATUS.UNLOCKED;
  }

  public bool isLocked() {
    return !isUnlocked ();
  }

  /// <summary>
  /// Called with no argument, this unlocks the machine.
  /// </summary>
  public void setLock(bool lockbool = false) {
    av.LOCKED_STATUS = lockbool ? MachineAvailability.STATUS.LOCKED : MachineAvailability.STATUS.UNLOCKED;
  }

  public string GetLockedMessage() {
    if (isLocked()) {
      return av.Req.GetUnlockString();
    }
    return string.Empty;
  }
  
  public bool IsEarlyAccess() {
    return av.IsEarlyAccess();
  }

  public DateTime GetEarlyAccessEndTS() {
    return av.GetEarlyAccessEndTS();
  }

  /// <summary>
  /// The list is cleared first. Items that throw on AsInt64 are logged and skipped, so the list can
  /// end up shorter than the array.
  /// </summary>
  public void UpdateAllowedWagers(JSONArray a) {
    AllowedWagers.Clear();

    Logger.Info("Updating wagers with " + (string)(JSONNode)a);
    foreach (JSONNode wager in a) {
      try {
        long wagerLong = wager.AsInt64;
        AllowedWagers.Add(wagerLong);
        Logger.Info("AllowedWager: " + wagerLong);
      } catch (Exception) {
        Logger.Warn("AllowedWager Exception with item:  " + (string)wager);
      }
    }
  }
  
  public bool isCached() {
    string baseURI = Constants.ASSET_BUNDLE_URL;
    string machineName = this.Machine.Name.ToLower();
    string machineAsset = this.AssetBundles[Constants.GetGraphicsQuality()];
    // The URL is the base plus the bundle name, and the same name is parsed as the version hash.
    // DownloadGame passes this same pair to LoadFromCacheOrDownload, so a finished download makes
    // this check return true.
    bool cached = Caching.IsVersionCached(baseURI + machineAsset, Hash128.Parse(machineAsset));
    Logger.Info ("Machine: " + machineName + " ASB Cached: " + cached.ToString ());
    return cached;
  }

  public void DeleteGame() {
    // Caching.ClearCache empties Unity's whole cache, not just this machine's bundle. Only this
    // object's status is changed.
    Caching.ClearCache ();
    MachineStatus = CACHE_STATUS.DOWNLOAD;
  }
  
  public IEnumerator DownloadGame(Action OnSuccess, Action<string> OnFailure, Action<float> OnProgress) {
    // When the bundle is already cached, the status is left as it is and the callback runs at
    // once.
    if (isCached ()) {
      OnSuccess ();
      yield break;
    }

    // We need to make sure this first check only happens after
    // a previous download has finished. This can happen if
    // the user presses the stop button, which then automatically
    // starts a redownload
    while (activeRequest != null && !activeRequest.isDone) {
      yield return null;
    }
    {
      MachineStatus = MachineData.CACHE_STATUS.DOWNLOADING;
      string baseURI = Constants.ASSET_BUNDLE_URL;
      // The bundle name is read through LobbyData's MachineData for this Machine, not from this
      // object's own AssetBundles.
      string machineAsset = Singleton<LobbyData>.Instance.GetMachineData(Machine).AssetBundles[Constants.GetGraphicsQuality()];
      baseURI += machineAsset;
      var request = WWW.LoadFromCacheOrDownload(baseURI, Hash128.Parse(machineAsset));
      // Storing the request lets a later call wait in the loop above until this one has finished.
      activeRequest = request;
      Logger.Warn("Starting asb download from: " + baseURI);
      
      while (!request.isDone) {
        // Progress is polled every 0.1 seconds and reported only above 0.1. For example, a
        // progress of 0.05 sends nothing.
        if (request.progress > 0.1) {
          OnProgress(request.progress);
        }
        yield return new WaitForSeconds(0.1f);
      }

      if (request.isDone) {
        Logger.Warn ("Finished downloading asb");
        if (!string.IsNullOrEmpty (request.error)) {
          OnFailure (request.error);
        } else {
          OnSuccess ();
          // OnSuccess runs before the bundle is unloaded. Unload(false) releases the bundle but
          // keeps objects already loaded from it.
          if (request.assetBundle != null) {
            request.assetBundle.Unload(false);
          }
        }
      }
      
      // The status comes from the cache, not from the error, so a failed download ends as
      // DOWNLOAD.
      if (isCached ()) {
        MachineStatus = MachineData.CACHE_STATUS.CACHED;
      } else {
        MachineStatus = MachineData.CACHE_STATUS.DOWNLOAD;
      }
    }
  }
}

public class Machine {
  public Machine(string name) {
    Name = name;
  }

  public string Name { get; private set; }

  public override string ToString() {
    return Name;
  }

  override public bool Equals(object obj) {
    Machine objMachine = obj as Machine;
    if (objMachine == null) {
      return false;
    }
    // This defers to the == operator, which compares Name.
    return objMachine == this;
  }

  public override int GetHashCode() {
    // Hashing Name keeps the hash consistent with the name-based equality.
    return Name.GetHashCode();
  }

  public static bool operator == (Machine sport1, Machine sport2) {
    // The casts to object stop these null checks from calling this operator again.
    if ((object)sport1 == null && (object)sport2 == null) { return true; }

    // One is null, but not both
    if ((object)sport1 == null || (object)sport2 == null) { return false; }

    return sport1.Name == sport2.Name;
  }

  public static bool operator != (Machine sport1, Machine sport2) {
    return !(sport1 == sport2);
  }
}
