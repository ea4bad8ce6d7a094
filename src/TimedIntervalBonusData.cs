/*
 * Keeps the player's timed interval bonuses up to date from server event payloads and runs the
 * accept and redeem flows that show reward screens in the lobby. Handle fills the Bonuses map and
 * caches mini-game prefabs from the MiniGames scriptable object. Accept, RedeemQuestTicket and
 * HandleWheelRewards each start a coroutine on DialogManager.Instance that calls the API, waits on
 * a SubscribeAsync for the reply event and then puts a prefab under the "Main Canvas" object. The
 * wheel and two-hour screens use prefab fields that only Handle sets, so Handle must have run with
 * a non-null bonus node before those screens can appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonExtensions;
using DG.Tweening;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Parses bonus state and drives the reward display coroutines; all coroutines run on
/// DialogManager.Instance, so they depend on that object staying alive.
/// </summary>
public class TimedIntervalBonusManager
{
    /// <summary>
    /// Keyed by the JSON object keys under the bonus node; entries are added or updated but never
    /// removed here.
    /// </summary>
    public Dictionary<string, TimedIntervalBonusData> Bonuses = new Dictionary<string, TimedIntervalBonusData>();

    /// <summary>
    /// These three are set only in Handle and stay null until a payload with a bonus node has been
    /// handled.
    /// </summary>
    private GameObject WheelPrefab;
    private GameObject TwoHourPrefab;
    private GameObject TwoHourPrefabWithMultiplier;
    private GameObject CandyMachinePrefab;

    /// <summary>
    /// The sender is not used; i must be an EventQueueArgs or the cast throws, and a missing bonus
    /// node leaves both Bonuses and the cached prefabs unchanged.
    /// </summary>
    public void Handle(object o, EventArgs i, bool setOrUpdate = true)
    {
        JSONNode data = ((EventQueueArgs)i).Item.data;
        JSONNode timedBonusesNode = null;
        // true reads the full session snapshot at data.session.timed_interval_bonuses, false reads
        // a single update under timed_interval_bonus; both are walked as an object of key to
        // bonus.
        if(setOrUpdate)
        {
            timedBonusesNode = data["data"]["session"]["timed_interval_bonuses"];
        }
        else
        {
            timedBonusesNode = data["timed_interval_bonus"];
        }
        if(timedBonusesNode != null)
        {
            foreach(KeyValuePair<string, JSONNode> kvp in timedBonusesNode.AsObject)
            {
                TimedIntervalBonusData tibd;
                string key = kvp.Key;
                // An existing entry is updated in place, so any code still holding that
                // TimedIntervalBonusData instance sees the new values.
                Bonuses.TryGetValue(key, out tibd);
                if(tibd == null)
                {
                    tibd = new TimedIntervalBonusData();
                }
                tibd.Name = kvp.Value["name"];
                // The server sends next_available as a Unix timestamp, converted here to a
                // DateTime for the comparisons in GetShortestBonus and HasCompBonus.
                tibd.NextAvailable = kvp.Value["next_available"].AsInt64.FromUnixTime();
                tibd.AcceptsLeft = kvp.Value["accepts_left"].AsInt;
                tibd.AcceptedInterval = kvp.Value["accepted_interval"].AsBool;

                Bonuses[key] = tibd;
                Logger.Warn($@"TimedBonus: Name: {tibd.Name} NextAvailable: {tibd.NextAvailable}");
            }
            
            // Reloaded on every handled payload; if the asset is missing, the fields keep whatever
            // an earlier call stored.
            MiniGamesScriptable mgsso = (MiniGamesScriptable)Resources.Load("ScriptableObjects/Asset/MiniGames");
            if(mgsso) {
                WheelPrefab = mgsso.WheelMiniGamePrefab;
                TwoHourPrefab = mgsso.TwoHourMiniGamePrefab;
                TwoHourPrefabWithMultiplier = mgsso.TwoHourPrefabWithMultiplier;
            }
            else {
                Logger.Warn("MiniGames Scriptable Object not found!");
            }
        }
    }

    /// <summary>
    /// Fire-and-forget: the result is shown through UI coroutines, not returned to the caller.
    /// </summary>
    public void Accept(string bonusName)
    {
        Logger.Warn("Accepting bonus " + bonusName);
        DialogManager.Instance.StopCoroutine("_accept");
        DialogManager.Instance.StartCoroutine(_accept(bonusName));
    }

    /// <summary>
    /// Flow: log a stats event, send the accept request to get a client key, wait for the matching
    /// reply event, then route its data by bonusName.
    /// </summary>
    private IEnumerator _accept(string bonusName)
    {
        UIStatsTrackerEvent ev = new UIStatsTrackerEvent(bonusName, true);
        ApplicationManager.Instance.EvtQueue.Enqueue(ev);

        string clientKey = string.Empty;
        // While IsFTUEAvailable is set the request goes through KEYEDFTUESTEP instead, and
        // bonusName does not reach the API call.
        if(ApplicationManager.Instance.User.IsFTUEAvailable)
        {
            clientKey = ApplicationManager.Instance.API.KEYEDFTUESTEP();
        }
        else
        {
            clientKey = ApplicationManager.Instance.API.ACCEPTTIMEDINTERVALBONUS(bonusName);
        }

        // An empty key means no request went out, so nothing is awaited and no screen is shown.
        if (!string.IsNullOrEmpty(clientKey))
        {
            Constants.EVENT_TYPE eventType = Constants.EVENT_TYPE.TIMED_INTERVAL_BONUS_ACCEPT;

            // Only daily_comp waits for a different reply; it gets a WHEEL_SPIN_OUTCOME, and every
            // other name waits for TIMED_INTERVAL_BONUS_ACCEPT.
            switch (bonusName)
            {
                case "starter_pack_drip":
                case "two_hour_bonus":
                    break;
                case "daily_comp":
                    eventType = Constants.EVENT_TYPE.WHEEL_SPIN_OUTCOME;
                    break;
                default:
                    break;
            }

            SubscribeAsync result = new SubscribeAsync(eventType, clientKey);
            yield return result.Fire(true);

            if (result != null)
            {
                if (result.Data != null)
                {
                    // A null reply data ends the flow silently; any bonus name not listed here is
                    // accepted with no screen.
                    switch (bonusName)
                    {
                        case "two_hour_bonus":
                            JSONArray rewards = result.Data["accepted_rewards"].AsArray;
                            // Other events queued under the same client key are passed on so a
                            // spin_wheel reward can be matched to its outcome event.
                            List<Event> allEvents = ApplicationManager.Instance.EvtQueue.GetEventsForKey(clientKey);

                            handleTwoHourBonusRewards(rewards, allEvents);
                            break;
                        case "daily_comp":
                            HandleWheelRewards(result.Data);
                            break;
                        case "starter_pack_drip":
                            ev = new UIStatsTrackerEvent("starter_pack_drip", false);
                            ApplicationManager.Instance.EvtQueue.Enqueue(ev);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Sums the accepted rewards by kind into one DailyCompDisplayEvent, then picks the multiplier
    /// screen if a wheel reward came with them, or the plain two-hour screen if not.
    /// </summary>
    private void handleTwoHourBonusRewards(JSONArray accepted, List<Event> allEvents)
    {
        long coinAmount = 0;
        long heartsAmount = 0;
        long heartsGramAmount = 0;

        JSONNode spinData = null;
        bool hasWheelOutcome = false;

        foreach (JSONNode reward in accepted)
        {
            string rewardType = reward["type"];
            if (rewardType == "currency")
            {
                string currency = reward["currency_name"];
                // Matching ignores case, so "credits" and "CREDITS" both count; two credit rewards
                // of 500 and 250 give coinAmount 750.
                if (string.Equals(currency, Constants.CURRENCY.CREDITS.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    coinAmount += reward["amount"].AsInt64;
                }
                else if (string.Equals(currency, Constants.CURRENCY.HEARTS.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    heartsAmount += reward["amount"].AsInt64;
                }
                else
                {
                    Logger.Warn("currency " + currency + " not handled");
                }
            }
            else if(rewardType == "gifting_credits")
            {
                string giftType = reward["gift_type"];
                // The gift type must equal the enum name in lower case exactly; the amount is
                // assigned, not summed.
                if(giftType == Constants.CURRENCY.HEARTS.ToString().ToLower())
                {
                    heartsGramAmount = reward["amount"].AsInt64;
                }
                else
                {
                    Logger.Warn("giftType: " + giftType + " not handled");
                }
            }
            else if (rewardType == "spin_wheel")
            {
                hasWheelOutcome = true;
                //wheelData need to be associated
                string rewardKey = reward["wheel_key"].sanitizeJSON();
                foreach (var data in allEvents) {
                    if(data.type == Constants.EVENT_TYPE.WHEEL_SPIN_OUTCOME) {
                        string outcomeKey = data.data["key"].sanitizeJSON();
                        if(rewardKey == outcomeKey) {
                            spinData = data.data;
                            break;
                        }
                    }
                }
            }
            else
            {
                Logger.Warn("Reward type: " + rewardType + " not handled");
            }
        }

        Logger.Info($"Daily Comp Credits: {coinAmount}, Hearts: {heartsAmount} Grams: {heartsGramAmount}");

        var dailyCompDisplayEvent = new DailyCompDisplayEvent(ApplicationManager.Instance.User.TimedBonuses);
        dailyCompDisplayEvent.CoinAmount = coinAmount;
        dailyCompDisplayEvent.HeartAmount = heartsAmount;
        dailyCompDisplayEvent.HeartGramAmount = heartsGramAmount;

        if(hasWheelOutcome) {
            // A wheel reward with no matching outcome event ends here, so no screen is shown for
            // any of the rewards.
            if(spinData == null) {
                Logger.Warn("Wheel in accept_timed outcome but no wheel_spin_outcome event found");
                return;
            }
            dailyCompDisplayEvent.WheelData = spinData;
            DialogManager.Instance.StopCoroutine("_handleTwoHourBonusWithMultiplier");
            DialogManager.Instance.StartCoroutine(_handleTwoHourBonusWithMultiplier(dailyCompDisplayEvent));
        } else {
            DialogManager.Instance.StopCoroutine("_handleTwoHourBonus");
            DialogManager.Instance.StartCoroutine(_handleTwoHourBonus(dailyCompDisplayEvent));
        }
        
    }

    /// <summary>
    /// Wheel type reward_multiplier replaces the summed coin amount with base_multiplier and reads
    /// the multiplier from the selected slice's client_data; any other type keeps the sum and a
    /// multiplier of 1.
    /// </summary>
    IEnumerator _handleTwoHourBonusWithMultiplier(DailyCompDisplayEvent e) {
        var slice_info = e.WheelData;
        string wheelType = slice_info["type"];
        var allSlices = slice_info["slices"].AsArray;
        int selectedSlice = slice_info["selected_slice"].AsInt;
        int selectedMultiplier = 1;

        if(wheelType == "reward_multiplier") {
            //set base amount
            long baseCredits = slice_info["base_multiplier"].AsInt64;
            Logger.Info("Wheel baseCredits: " + baseCredits);
            e.CoinAmount = baseCredits;
            selectedMultiplier = slice_info["slices"][selectedSlice]["client_data"]["multiplier"].AsInt;
        }

        // Checked after the JSON reads, so a missing prefab still needs well-formed wheel data
        // before it can exit here.
        if(TwoHourPrefabWithMultiplier == null) {
            Logger.Warn("MingamesSO TwoHour Bonus missing!");
            yield break;
        }
        
        var lobby = GameObject.Find("Main Canvas");
        var go = GameObject.Instantiate(TwoHourPrefabWithMultiplier, Vector3.zero, Quaternion.identity);
        if(go && lobby)
        {
            // Passing false for worldPositionStays keeps the prefab's local layout under the
            // canvas, and the scale is reset to one after parenting.
            go.transform.SetParent(lobby.transform, false);
            go.transform.localScale = Vector3.one;

            var dcd = go.GetComponent<DailyCompDisplay>();
            if (dcd)
            {
                var cg = go.GetComponent<CanvasGroup>();
                cg.alpha = 0;
                // DOTween fades the CanvasGroup from the alpha of 0 set just above to fully
                // visible over one second.
                cg.DOFade(1, 1);
                dcd.isBonusMultiplierWheel = true;
                dcd.selectedMultiplier = selectedMultiplier;
                dcd.selectedSlice = selectedSlice;
                dcd.baseCredits = e.CoinAmount;
                // For example, base 1000 with a slice multiplier of 3 gives endCredits 3000; with
                // a non-multiplier wheel it equals the summed credits.
                dcd.endCredits = dcd.baseCredits * dcd.selectedMultiplier;
                Logger.Info($"selected slice: {selectedSlice} Multiplier: {selectedMultiplier} EndCredits: {dcd.endCredits}");
                dcd.HandleDailyCompDisplay(e);
            }
            else
            {
                // A prefab without DailyCompDisplay cannot show the rewards, so the game is
                // reloaded with this reason string.
                Logger.Warn("No dailycompdisplay found, reloading");
                Logger.ReloadGame("daily_comp_display_not_found");
            }
        }
        else
        {
            Logger.Warn("Instantiate failed or lobby canvas not found");
        }

        yield return null;
        yield return null;
    }

    /// <summary>
    /// Same instantiate, parent and fade steps as the multiplier screen, but the display event is
    /// passed on unchanged.
    /// </summary>
    IEnumerator _handleTwoHourBonus(DailyCompDisplayEvent e)
    {
        if (TwoHourPrefab == null)
        {
            Logger.Warn("MingamesSO TwoHour Bonus missing!");
            yield break;
        }

        var lobby = GameObject.Find("Main Canvas");
        var go = GameObject.Instantiate(TwoHourPrefab, Vector3.zero, Quaternion.identity);
        if (go && lobby)
        {
            go.transform.SetParent(lobby.transform, false);
            go.transform.localScale = Vector3.one;

            var dcd = go.GetComponent<DailyCompDisplay>();
            if (dcd)
            {
                var cg = go.GetComponent<CanvasGroup>();
                cg.alpha = 0;
                cg.DOFade(1, 1);
                dcd.HandleDailyCompDisplay(e);
            }
            else
            {
                Logger.Warn("No dailycompdisplay found, reloading");
                Logger.ReloadGame("daily_comp_display_not_found");
            }
        }
        else
        {
            Logger.Warn("Instantiate failed or lobby canvas not found");
        }

        yield return null;
    }

    /// <summary>
    /// cb runs once the candy machine screen step is reached; it is not called on a failed exchange
    /// or a missing prefab.
    /// </summary>
    public void RedeemQuestTicket(string exchangeKey, Action cb)
    {
        DialogManager.Instance.StopCoroutine("_redeemQuestTicket");
        DialogManager.Instance.StartCoroutine(_redeemQuestTicket(exchangeKey, cb));
    }

    /// <summary>
    /// Unlike the bonus accept flow, the request here returns no client key, so the wait is on any
    /// QUEST_EXCHANGE event.
    /// </summary>
    IEnumerator _redeemQuestTicket(string exchangeKey, Action cb)
    {
        UIStatsTrackerEvent ev = new UIStatsTrackerEvent("quest_ticket_redeem", true);
        ApplicationManager.Instance.EvtQueue.Enqueue(ev);

        //call exchange candy machine
        ApplicationManager.Instance.API.USEQUESTEXCHANGE(exchangeKey);
        //wait for response because we need rewards
        SubscribeAsync result = new SubscribeAsync(Constants.EVENT_TYPE.QUEST_EXCHANGE);
        yield return result.Fire(false);
        JSONNode quest_exchange = result.Data;

        JSONArray rewards;
        // A false success shows a one-button error dialog and stops, so the caller's cb never
        // runs.
        if (quest_exchange["success"].AsBool)
        {
            rewards = quest_exchange["rewards"].AsArray;
        }
        else
        {
            Dictionary<string, string> error_config = new Dictionary<string, string>()
            {
                {"title", "Candy Machine Error, Please try again later!"}
            };
            DialogManager.Instance.Show(DialogData.DIALOG.ONE_BUTTON, error_config);
            yield break;
        }

        //null check on minigames
        MiniGamesScriptable mgsso = (MiniGamesScriptable) Resources.Load("ScriptableObjects/Asset/MiniGames");
        if (mgsso)
        {
            CandyMachinePrefab = mgsso.CandyMachinePrefab;
        }
        // The prefab is loaded here rather than in Handle, so candy machine redemption does not
        // depend on a bonus payload having arrived.
        if (CandyMachinePrefab == null)
        {
            Logger.Warn("MinigamesSO CandyMachine Bonus missing!");
            yield break;
        }

        var lobby = GameObject.Find("Main Canvas");
        var go = GameObject.Instantiate(CandyMachinePrefab, Vector3.zero, Quaternion.identity);
        if (go && lobby)
        {
            go.transform.SetParent(lobby.transform, false);
            go.transform.localScale = Vector3.one;

            var cmD = go.GetComponent<CandyMachineDisplay>();
            if (cmD)
            {
                var cg = go.GetComponent<CanvasGroup>();
                cg.alpha = 0;
                cg.DOFade(1, 1);
                cmD.Handle(rewards);
            }
            else
            {
                Logger.Warn("No CandyMachineDisplay found, reloading");
                Logger.ReloadGame("candy_machine_display_not_found");
            }
        }
        else
        {
            Logger.Warn("Instantiate failed or lobby canvas not found");
        }

        // Also reached when the instance or the lobby canvas is missing, so cb can run even though
        // no screen was shown.
        if (cb != null)
        {
            cb();
        }

        yield return null;
    }

    #region Wheel
    /// <summary>
    /// Called from the accept flow with the WHEEL_SPIN_OUTCOME data for the daily_comp bonus.
    /// </summary>
    public void HandleWheelRewards(JSONNode data)
    {
        DialogManager.Instance.StopCoroutine("_handleWheel");
        DialogManager.Instance.StartCoroutine(_handleWheel(data));
    }

    /// <summary>
    /// Only the daily_comp wheel type is shown; for any other type the coroutine just yields once
    /// and ends.
    /// </summary>
    IEnumerator _handleWheel(JSONNode data)
    {
        string wheelType = data["type"];
        var allSlices = data["slices"].AsArray;
        int selectedSlice = data["selected_slice"].AsInt;
        
        //grab all the slices, the winning one will be flagged selected
        if(wheelType == "daily_comp")
        {
            // selected_slice indexes into slices, and that slice's rewards supply the amount shown
            // on the wheel.
            var slice_info = allSlices[selectedSlice];
            var rewards = slice_info["rewards"];
            if(slice_info != null && WheelPrefab != null)
            {
                Logger.Warn("slice_info: " + slice_info);
                var lobby = GameObject.Find("Main Canvas");
                var go = GameObject.Instantiate(WheelPrefab, Vector3.zero, Quaternion.identity);
                if(go && lobby)
                {
                    go.transform.SetParent(lobby.transform, false);
                    go.transform.localScale = Vector3.one;

                    var wheelManager = go.GetComponent<WheelManager>();
                    if (wheelManager)
                    {
                        wheelManager.Slice = selectedSlice;
                        // Only the first reward of the winning slice is shown, formatted through
                        // Localization; wheelManager.Slice tells the wheel which slice it lands
                        // on.
                        wheelManager.CoinAmount.text = Localization.GetFormattedNumber(rewards[0]["amount"].AsInt64);
                        var cg = go.GetComponent<CanvasGroup>();
                        cg.alpha = 0;
                        cg.DOFade(1, 1);
                    }
                    else
                    {
                        Logger.Warn("No wheel manager found, reloading");
                        Logger.ReloadGame("wheel_manager_not_found");
                    }
                }
                else
                {
                    Logger.Warn("Instantiate failed or lobby canvas not found");
                }
            }
            else
            {
                Logger.Warn("Winning slice is invalid or minigamesso wheel prefab is invalid");
            }
        }

        yield return null;
    }
    #endregion

    /// <summary>
    /// Returns the key of the non-starter bonus that becomes available soonest after
    /// Constants.GetWhiskyTime(), or an empty string if none is still waiting.
    /// </summary>
    public string GetShortestBonus()
    {
        DateTime shortest = DateTime.MinValue;
        string retstr = string.Empty;
        foreach (KeyValuePair<string, TimedIntervalBonusData> kvp in Bonuses)
        {
            if (!kvp.Value.Name.Contains("starter") && kvp.Value.NextAvailable > Constants.GetWhiskyTime())
            {
                // DateTime.MinValue marks "not set yet", so the first future bonus always seeds
                // the search.
                if (shortest == DateTime.MinValue)
                {
                    shortest = kvp.Value.NextAvailable;    //initialize shortest for the first time
                }
                // Using <= means a later key with the same time wins; with now 8:00, a at 10:00
                // then b at 9:00 gives b.
                if (kvp.Value.NextAvailable <= shortest)
                {
                    retstr = kvp.Key;
                    shortest = kvp.Value.NextAvailable;
                }
            }
        }
        return retstr;
    }

    /// <summary>
    /// True as soon as any bonus whose Name does not contain "starter" has a NextAvailable at or
    /// before Constants.GetWhiskyTime().
    /// </summary>
    public bool HasCompBonus()
    {
        foreach (KeyValuePair<string, TimedIntervalBonusData> kvp in Bonuses)
        {
            if (!kvp.Value.Name.Contains("starter") && kvp.Value.NextAvailable <= Constants.GetWhiskyTime())
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// Plain state for one bonus, filled by Handle from the server payload; NextAvailable is already
/// converted from Unix time.
/// </summary>
public class TimedIntervalBonusData
{
    public string Name;
    public DateTime NextAvailable;
    public int AcceptsLeft;
    public bool AcceptedInterval;
}
