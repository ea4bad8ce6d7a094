using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;
using CommonExtensions;

/// <summary>
/// The time of day when a new daily comp is shown
/// </summary>
public class DailyCompManager  {
    /// <summary>
    /// Local-time hour, compared against DateTime.Now.Hour in Handle; 20 means 8 PM on the device
    /// clock, not server time.
    /// </summary>
    public const int SCHEDULE_HOUR = 20;
    public const int SCHEDULE_MINUTE = 0;
    private long nextAvailableTimestamp;
    /// <summary>
    /// Gets the timestamp
    /// </summary>
    /// <value>The timestamp.</value>
    public long Timestamp
        {
            get
            {
                return nextAvailableTimestamp;
            }
        }

    private bool accepted;
    private bool eventFired;
    /// <summary>
    /// Gets a value indicating whether this <see cref="DailyCompManager"/> is accepted
    /// </summary>
    /// <value><c>true</c> if accepted; otherwise, <c>false</c>.</value>
    public bool Accepted
    {
        get
        {
            return accepted;
        }
    }

    /// <summary>
    /// The table of accepted rewards
    /// </summary>
    private Dictionary<REWARD_TYPES, Reward> acceptedRewards = new Dictionary<REWARD_TYPES, Reward>();
    /// <summary>
    /// Gets the accepted rewards.
    /// </summary>
    /// <value>The accepted rewards.</value>
    public Dictionary<REWARD_TYPES, Reward> AcceptedRewards
    {
        get
        {
            return acceptedRewards;
        }
    }
    /// <summary>
    /// The table of pending rewards
    /// </summary>
    private Dictionary<REWARD_TYPES, Reward> pendingRewards = new Dictionary<REWARD_TYPES, Reward>();
    /// <summary>
    /// Gets the pending rewards.
    /// </summary>
    /// <value>The pending rewards.</value>
    public Dictionary<REWARD_TYPES, Reward> PendingRewards
    {
        get
        {
            return pendingRewards;
        }
    }
    /// <summary>
    /// Parses the type of the reward.
    /// </summary>
    /// <returns>The reward type.</returns>
    /// <param name="str">Reward Type as a string</param>
    public static REWARD_TYPES ParseRewardType(string str)
    {
        string typeLower = str;
        switch (typeLower)
        {
            case "currency":
                return REWARD_TYPES.CURRENCY;
            case "gifting_credits":
                return REWARD_TYPES.GIFTING_CREDITS;
            case "free_spins":
                return REWARD_TYPES.FREE_SPINS;
            default:
                return REWARD_TYPES.INVALID;
        }
    }
    /// <summary>
    /// Initializes the daily comp manager with a timestamp two hours from now.
    /// </summary>
    public DailyCompManager()
    {
        // Placeholder until Handle reads next_available from the server; a manager that never
        // receives a response reports now plus two hours as a Unix timestamp.
        nextAvailableTimestamp = DateTime.Now.AddHours(2).ToUnixTime();
    }
    /// <summary>
    /// Parses the action response for the daily comp
    /// </summary>
    /// <param name="o">The sender</param>
    /// <param name="i">The action response</param>
    /// <param name="setOrUpdate">If set to <c>true</c> set or update.</param>
    public void Handle(object o, EventArgs i, bool setOrUpdate = true)
    {     
        // Throws InvalidCastException if the args are not an EventQueueArgs.
        var jsonNode = ((EventQueueArgs)i).Item.data;
        JSONNode actionResponse_dailyComp  = null;
        // True reads the full session payload (data.session.daily_comp); false reads a bare action
        // response where daily_comp sits at the top level.
        if (setOrUpdate)
        {
            actionResponse_dailyComp = jsonNode["data"]["session"]["daily_comp"];
        }
        else
        {
            actionResponse_dailyComp = jsonNode["daily_comp"];
        }
        // A response without daily_comp leaves accepted, the timestamp and both reward tables
        // untouched.
        if (actionResponse_dailyComp != null)
        {
            accepted = actionResponse_dailyComp["accepted"].AsBool;
            nextAvailableTimestamp = actionResponse_dailyComp["next_available"].AsInt64;
            Logger.Info("Daily Comp Next TS: " + nextAvailableTimestamp);
            if (!accepted)
            {
                // These checks only log; nothing is scheduled or cancelled here whether or not the
                // hour has passed. With SCHEDULE_MINUTE at 0, any time from 20:00 on takes one of
                // the two log branches.
                if(DateTime.Now.Hour >= SCHEDULE_HOUR)
                {
                    if (DateTime.Now.Hour == SCHEDULE_HOUR)
                    {
                        if(DateTime.Now.Minute >= SCHEDULE_MINUTE)
                        {
                            Logger.Info("Skipping notif because minute has passed: " + DateTime.Now.Minute + " reqd: " + SCHEDULE_MINUTE);
                        }
                    }
                    else
                    {
                        Logger.Info("Skipping notif because hour has passed: " + DateTime.Now.Hour + " reqd: " + SCHEDULE_HOUR);
                    }
                }
            }
                
            JSONArray daily_accepted_rewards = actionResponse_dailyComp["accepted_rewards"].AsArray;
            // Each table is cleared before reloading, so it mirrors the latest response; an empty
            // or absent array leaves it empty.
            acceptedRewards.Clear();
            loadRewards(daily_accepted_rewards, "accepted");

            JSONArray daily_pending_rewards = actionResponse_dailyComp["pending_rewards"].AsArray;
            pendingRewards.Clear();
            loadRewards(daily_pending_rewards, "pending");
        }            
    }

    /// <summary>
    /// Takes a node and re-reads it as an array; the callers already pass arrays. dictType must be
    /// exactly "pending" or "accepted", otherwise parsed rewards are dropped.
    /// </summary>
    void loadRewards(JSONNode rewards, string dictType)
    {
        JSONArray rewardsArray = rewards.AsArray;
        for (int i = 0; i < rewardsArray.Count; i++)
        {
            var noderewardsArray = rewardsArray[i];
            // A failure on one entry is logged and skipped, so the remaining entries still load.
            try
            {
                REWARD_TYPES rewardType = ParseRewardType((string)noderewardsArray["type"]);
                Constants.CURRENCY c = Constants.CURRENCY.NONE;
                long rewardAmount = noderewardsArray["amount"].AsInt64;
                Reward reward = null;
                // A missing key becomes an empty string, so Reward.RewardKey is never null from
                // this path.
                string rewardKey = (string)(noderewardsArray["key"] ?? "");
                switch (rewardType)
                {
                    case REWARD_TYPES.CURRENCY:
                        {
                            try
                            {
                                // An unknown currency name is caught here; reward stays null and
                                // is still stored under CURRENCY, so readers of the tables must
                                // allow null values.
                                c = Constants.ParseCurrency((string)noderewardsArray["currency_name"]);
                                reward = new Reward(c, rewardAmount, rewardKey);
                            }
                            catch (Exception)
                            {
                                Logger.Error((string)noderewardsArray["currency_name"] + " unknown currency in daily comp");
                            }
                            break;
                        }                    
                    case REWARD_TYPES.GIFTING_CREDITS:
                        {
                             // Gifting credits keep CURRENCY.NONE; the gift kind is not recorded
                             // on the Reward.
                             reward = new Reward(c, rewardAmount, rewardKey);
                            break;
                        }
                    case REWARD_TYPES.FREE_SPINS:
                        {
                            string machineName = (string)noderewardsArray["machine"];
                            reward = new Reward(machineName, rewardAmount, rewardKey);
                            break;
                        }

                }
                if (dictType == "pending")
                {
                    // Keyed by type, so a second reward of the same type in one array overwrites
                    // the first; only the last survives.
                    pendingRewards[rewardType] = reward;
                }
                if (dictType == "accepted")
                {
                    acceptedRewards[rewardType] = reward;
                }
            }
            catch (Exception)
            {
                Logger.Error((string)noderewardsArray["type"] + " reward not handled by daily comp");
            }
        }
            
    }


    /// <summary>
    /// Accepts the daily comp
    /// </summary>
    public void Accept()
    {
        // eventFired blocks repeat taps while a claim request is in flight; dailyCompAccepted
        // clears it when the response arrives.
        if (accepted == false && eventFired == false)
        {
            eventFired = true;
            // Subscribe before sending the request so the response cannot arrive unhandled.
            ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.DAILY_COMP_ACCEPTED, dailyCompAccepted);
            if (ApplicationManager.Instance.User.IsFTUEAvailable)
            {
                NavigationManager.Instance.Hide();
                FTUEData ftueData = ApplicationManager.Instance.User.FTUEUserData;
                // During FTUE on the lobby step, the FTUE step call is sent in place of the accept
                // call.
                if (ftueData.StepScene == "lobby")
                {
                    ApplicationManager.Instance.API.FTUESTEP();
                }
                else
                {
                    ApplicationManager.Instance.API.ACCEPTDAILYCOMP();
                }
            }
            else
            {
                ApplicationManager.Instance.API.ACCEPTDAILYCOMP();
            }
            // Cancels local notification id 0 as soon as the claim is sent, before the server
            // confirms.
            PushNotification.Instance.NotifManager.CancelNotification(0);
        }
    }

    /// <summary>
    /// A helper delegate for the EventQueue
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="i">The event</param>
    public void dailyCompAccepted(object sender, EventArgs i)
    {
        // Unsubscribes first so a later DAILY_COMP_ACCEPTED event does not fire this handler
        // twice.
        eventFired = false;
        ApplicationManager.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.DAILY_COMP_ACCEPTED, dailyCompAccepted);
        EventQueueArgs ar = (EventQueueArgs)i;
        JSONNode dataNode;
        // A direct action response carries the payload at data; other sources wrap it one level
        // deeper under data.data.
        if ((string)sender == EventQueue.EVENT_SOURCE_USER_ACTION_RESPONSE)
        {
            dataNode = ar.Item.data;
        }
        else
        {
            dataNode = ar.Item.data["data"];
        }
        JSONArray rewards = dataNode["accepted_rewards"].AsArray;
        long coins = 0;
        long hearts = 0;
        long grams = 0;
        foreach (JSONNode reward in rewards)
        {
            string rewardType = (string)reward["type"];
            if (rewardType == "currency")
            {
                string cur = (string)reward["currency_name"];
                // Currency names compare case-insensitively with the enum names; currencies other
                // than credits and hearts are ignored.
                if (string.Equals(cur, Constants.CURRENCY.CREDITS.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    coins += reward["amount"].AsInt64;
                }
                else if (string.Equals(cur, Constants.CURRENCY.HEARTS.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    hearts += reward["amount"].AsInt64;
                }
            }
            else if (rewardType == "gifting_credits")
            {
                if ((string)reward["gift_type"] == Constants.CURRENCY.HEARTS.ToString().ToLower())
                {
                    // Assigned rather than summed, unlike coins and hearts, so with two heart
                    // gifts only the last amount counts.
                    grams = reward["amount"].AsInt64;
                }
            }
        }
        Logger.Info(string.Format("Daily Comp Credits: {0}, Hearts: {1} Grams: {2}", coins, hearts, grams));
        // The popup is driven only by this event; it carries totals, not individual Reward
        // objects.
        DailyCompDisplayEvent rewardEvent = new DailyCompDisplayEvent(this);
        rewardEvent.CoinAmount = coins;
        rewardEvent.HeartAmount = hearts;
        rewardEvent.HeartGramAmount = grams;
        ApplicationManager.Instance.EvtQueue.Enqueue(rewardEvent);
    }

    /// <summary>
    /// Recalculates the DailyComp
    /// <b>Should only be used in in debugger</b>
    /// </summary>
    public void ForceDailyComp()
    {
        ApplicationManager.Instance.API.RECALCULATEDAILYCOMP();
    }

    /// <summary>
    /// The types a reward a DailyComp can have
    /// </summary>
    public enum REWARD_TYPES
    {
        CURRENCY,
        GIFTING_CREDITS,
        FREE_SPINS,
        INVALID
    };

    /// <summary>
    /// A daily comp reward.
    /// </summary>
    public class Reward
    {
        /// <summary>
        /// The currency the reward is in
        /// </summary>
        private Constants.CURRENCY currency;
        /// <summary>
        /// Gets the currency the reward is in
        /// </summary>
        /// <value>The currency.</value>
        public Constants.CURRENCY Currency { 
			get
			{
				return currency;
			}
		}
        /// <summary>
        /// The amount of the currency given by the reward
        /// </summary>
		private long amount;
        /// <summary>
        /// Gets the amount.
        /// </summary>
        /// <value>The amount.</value>
        public long Amount
        {
			get
			{
				return amount;
			}
		}
        /// <summary>
        /// The machine the reward is on. Valid only if this is a <see cref="REWARD_TYPES.FREE_SPINS"/> reward.
        /// </summary>
        private string machineName;
        /// <summary>
        /// Gets the machine.
        /// </summary>
        /// <value>The machine.</value>
        public string Machine
        {
			get
			{
			    return machineName;
			}
		}

        /// <summary>
        /// The key of the reward
        /// </summary>
        private string rewardKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="Reward"/> class, which is a 
        /// reward for <see cref="REWARD_TYPES.CURRENCY"/> or <see cref="REWARD_TYPES.GIFTING_CREDITS"/>
        /// </summary>
        /// <param name="cr">Currency</param>
        /// <param name="amt">Amount</param>
        public Reward(Constants.CURRENCY cr, long amt, string key = "")
        {
            currency = cr;
            rewardKey = key;
            amount = amt;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Reward"/> class, which is a 
        /// reward for <see cref="REWARD_TYPES.FREE_SPINS"/>
        /// </summary>
        /// <param name="m">The machine name</param>
        /// <param name="amt">Amount</param>
        public Reward(string m, long amt, string key = "")
        {
            machineName = m;
            amount = amt;
            rewardKey = key;
        }

        /// <summary>
        /// Gets the reward key.
        /// </summary>
        /// <value>The reward key.</value>
        public string RewardKey
        {
            get
            {
                return rewardKey;
            }
        }
    }
}
