using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Keeps the user's balances (User.Wallet) in step with the server. The wallet is an object of
/// currency name to amount, e.g. {"credits": 25000, "hearts": 3}.
/// </summary>
public static class Wallet
{
    /// <summary>
    /// Handles INIT_SESSION (setOrUpdate true: data.session.wallet) and GAME_USER_CHANGES (false:
    /// a top-level wallet holding only the currencies that changed). Currencies not sent keep
    /// their balance.
    /// </summary>
    public static void Handle(object o, EventArgs i, bool setOrUpdate = false)
    {
        JSONNode data = ((EventQueueArgs)i).Item.data;
        JSONNode wallet = setOrUpdate ? data["data"]["session"]["wallet"] : data["wallet"];
        if (wallet == null || wallet.AsObject == null)
        {
            return;
        }

        Dictionary<Constants.CURRENCY, long> userWallet = ApplicationManager.Instance.User.Wallet;
        foreach (KeyValuePair<string, JSONNode> item in wallet.AsObject)
        {
            Constants.CURRENCY currency = Constants.ParseCurrency(item.Key);
            if (currency == Constants.CURRENCY.NONE)
            {
                Logger.Warn("Wallet: unknown currency " + item.Key);
                continue;
            }
            userWallet[currency] = item.Value.AsInt64;
            Logger.Info(string.Format("Wallet: {0} = {1}", currency, userWallet[currency]));
        }
    }
}
