using System;
using Pathfinding.Serialization.JsonFx;
using TMPro;
using UnityEngine;

/// <summary>
/// The candy machine screen shown after a quest ticket exchange; it lists what the ticket won
/// until the player collects.
/// </summary>
public class CandyMachineDisplay : MonoBehaviour
{
    public TMP_Text CoinRewardText;
    public TMP_Text HeartRewardText;

    private const string TMPT_CoinSprite = "<sprite=01> ";
    private const string TMPT_HeartSprite = "<sprite=03> + ";

    /// <summary>
    /// Adds up the currency rewards of the exchange; other reward types are logged only.
    /// </summary>
    public void Handle(JSONArray rewards)
    {
        long coinAmount = 0;
        long heartsAmount = 0;

        foreach (JSONNode reward in rewards)
        {
            string currency = reward["currency_name"];
            if ((string)reward["type"] != "currency")
            {
                Logger.Warn("Reward type: " + (string)reward["type"] + " not handled");
            }
            else if (string.Equals(currency, Constants.CURRENCY.CREDITS.ToString(), StringComparison.OrdinalIgnoreCase))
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

        Logger.Info($"Candy Machine Credits: {coinAmount}, Hearts: {heartsAmount}");
        CoinRewardText.text = TMPT_CoinSprite + Localization.GetFormattedNumber(coinAmount);
        HeartRewardText.text = TMPT_HeartSprite + heartsAmount;
        HeartRewardText.gameObject.SetActive(heartsAmount > 0);
    }

    /// <summary>
    /// Collect button: lets the stats bar show the win and closes the screen.
    /// </summary>
    public void Collect()
    {
        UIStatsTrackerEvent ev = new UIStatsTrackerEvent("quest_ticket_redeem", false);
        ApplicationManager.Instance.EvtQueue.Enqueue(ev);
        Destroy(gameObject);
    }
}
