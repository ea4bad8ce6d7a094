/*
 * Drives a bet-level selector over the current room's allowed wagers. On start it picks the index
 * matching the last wagered amount; setBetLevel then shows that wager, toggles the plus, minus and
 * locked controls against MaxWagerAllowed, writes the amount back and raises OnSetBetLevel.
 * IncreaseBetLevel and DecreaseBetLevel move the index kept on the game data loader and re-render.
 * Tournament machines return from Start early, so WagerInit stays false and setBetLevel does
 * nothing.
 */
using System;
using UnityEngine;
using TMPro;

public class BetLevel : MonoBehaviour {
    public TMP_Text betLevelText;
    public GameObject Minus, Plus, Locked;

    private GameDataLoader gdl;
    private MachineData m;
    private ReferenceObjectCopier MinusROC, PlusROC;
    private APIHandler API;
    public const long MIN_WAGER = 100000;

    /// <summary>
    /// Gates setBetLevel, so calls made before Start has chosen an index change nothing.
    /// </summary>
    public bool WagerInit;

    private void Start() {
        // if we're tournament, don't allow wager to be set through the UI
        if (Singleton<ApplicationManager>.Instance.User.Tournament != null 
            && Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine(null)) {
            return;
        }

        // setup data
        API = Singleton<ApplicationManager>.Instance.API;
        this.Init();

        if (gdl != null) {
            // find index with largest wager, use it if prev amount can be greater
            gdl.CurrentBetLevelIndex = 0;
            // Stops at the first wager above the last wagered amount. With wagers 100, 200, 500
            // and a last amount of 300, the index ends at 1. If the first wager is already larger,
            // the index stays 0.
            for (int i = 0; i < m.AllowedWagers.Count; i++) {
                // check if wager is too large
                long wager = SafeAllowedWagers(i);
                if (wager > gdl.LastWageredAmount) {
                    break;
                }

                // otherwise use it
                gdl.CurrentBetLevelIndex = i;
            }
            
            // Must be set before setBetLevel, which otherwise returns immediately.
            WagerInit = true;
            this.setBetLevel();
            gdl.PropertyChanged += PropertyChanged;
        }
    }

    private void OnDisable() {
        if (gdl != null) {
            gdl.PropertyChanged -= PropertyChanged;
        }        
    }

    private void OnDestroy() {
		if (gdl != null)
		{
			gdl.PropertyChanged -= PropertyChanged;
		}
	}

    private void PropertyChanged(object o = null, System.ComponentModel.PropertyChangedEventArgs ea = null) {
        if (ea != null) {
            switch (ea.PropertyName) {
                case "MaxWagerAllowed":
                    break;
                default:
                    break;
            }
        }
    }


    public static event Action<long> OnSetBetLevel;

    /// <summary>
    /// Called again by setBetLevel, so m follows the current room; m is left unchanged when no
    /// LobbyData exists.
    /// </summary>
    void Init() {
        gdl = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent;
        MinusROC = Minus.GetComponent<ReferenceObjectCopier>();
        PlusROC = Plus.GetComponent<ReferenceObjectCopier>();

        LobbyData ld = Singleton<LobbyData>.Instance;
        if (ld) {
            m = ld.GetMachineData(Singleton<ApplicationManager>.Instance.CurrentRoom);
        }
    }

    // a helper function just to make sure that we stay inside list boundaries 
    private long SafeAllowedWagers(int index) {
        try {
            return m.AllowedWagers[index];
        }
        catch (Exception) {
            // Instead of throwing, this reports the failure to the user and logs the index, the
            // count (-1 for a null list) and every wager. It then resets the shared index to 0 and
            // returns -1.
            BaseGame.MessageErrorToUser(m, gdl.CurrentBetLevelIndex);
            API.AddToCrumb(APIHandler.CRUMB_TYPE.BET_LEVEL, $"SafeAllowedWagers: index: {index} wagerCount: {(m.AllowedWagers != null ? m.AllowedWagers.Count.ToString() : "-1")}");
            if (m.AllowedWagers != null) {
                var allowedWagers = "Wagers: ";
                foreach (var wager in m.AllowedWagers) {
                    allowedWagers += $"{wager} ";
                }
                API.AddToCrumb(APIHandler.CRUMB_TYPE.BET_LEVEL, $"SafeAllowedWagers: wagers: {allowedWagers}");
            }
            gdl.CurrentBetLevelIndex = 0;
            return -1;
        }
    }

    public void setBetLevel() {
        if (!WagerInit) {
            return;
        }

        Init();
        Locked.SetActive(false);

        // make sure our index is in the listAllowedWagers length limits in case of a bad value
        if (gdl.CurrentBetLevelIndex < 0 || gdl.CurrentBetLevelIndex >= m.AllowedWagers.Count) {
            gdl.CurrentBetLevelIndex = 0;
        }

        // level that would be used
        long newLevel = SafeAllowedWagers(gdl.CurrentBetLevelIndex);

        betLevelText.text = Localization.GetFormattedNumber(newLevel);

        // adjust button states based on current level
        long maxWager = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.MaxWagerAllowed;
        int newIndex = gdl.CurrentBetLevelIndex + 1;
        // Past the last index, maxWager + 1 makes the check below fail. With wagers 100, 200, 500,
        // max 200 and index 1, the next level is 500, which is above 200. Plus is therefore hidden
        // and replaced by Locked.
        long increasedLevel = (newIndex >= m.AllowedWagers.Count || newIndex < 0) ? 
            maxWager + 1 : SafeAllowedWagers(newIndex);
        
        // adjust the Add button
        if (increasedLevel <= maxWager) {
            PlusROC.enableSprite();
            Plus.SetActive(true);
            Locked.SetActive(false);
        }
        else {
            PlusROC.disableSprite();
            // Locked shows only when higher wagers exist; at the top of the list, Plus just loses
            // its sprite.
            if (gdl.CurrentBetLevelIndex < m.AllowedWagers.Count - 1) {
                Plus.SetActive(false);
                Locked.SetActive(true);
            }
        }

        // adjust the minus button
        if (gdl.CurrentBetLevelIndex <= 0) {
            MinusROC.disableSprite();
        }
        else {
            MinusROC.enableSprite();
        }

        // Start reads this value next time to restore the level.
        gdl.LastWageredAmount = newLevel;
        OnSetBetLevel?.Invoke(newLevel);
    }

    public void IncreaseBetLevel() {
        // if currentBetLevelIndex is bad, default back to min wager
        if (gdl.CurrentBetLevelIndex < 0 || gdl.CurrentBetLevelIndex >= m.AllowedWagers.Count) {
            gdl.CurrentBetLevelIndex = 0;
        }

        // current wager is still below the max wager allowed
        if (gdl.CurrentBetLevelIndex < m.AllowedWagers.Count - 1
            && SafeAllowedWagers(gdl.CurrentBetLevelIndex)
            < Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.MaxWagerAllowed) {
            gdl.CurrentBetLevelIndex++;
            this.setBetLevel();
        }

        ReportStat("increase");
    }

    public void DecreaseBetLevel() {
        if (gdl.CurrentBetLevelIndex != 0) {
            gdl.CurrentBetLevelIndex--;
            this.setBetLevel();
        }

        ReportStat("decrease");
    }

    private void ReportStat(string method) {
        // Any method name other than "increase" is reported as decrease_bet.
        string stat = method == "increase" ? "increase_bet" : "decrease_bet";

        // During the first-time user experience, the event carries a flow key built from the FTUE
        // and step keys.
        if (Singleton<ApplicationManager>.Instance.User.IsFTUEAvailable) {
            FTUEData ftueData = Singleton<ApplicationManager>.Instance.User.FTUEUserData;
            string flow = string.Format("{0}_{1}", ftueData.FTUEKey, ftueData.StepKey);
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "ftue", flow, "", flow, stat, stat, "", "", "", "", "");
        }
        else {
            Singleton<ApplicationManager>.Instance.API.TRACKEVENT("events", "general", "", "", "", stat, stat, "", "", "", "", "");
        }
    }
}

[Serializable]
public class BetsWrapper {
    public int value;   //wager amount
    public bool canBet;

    public BetsWrapper() {
    }
}
