/*
 * Holds the heart-gifting state taken from event-queue payloads: exchanges, current and previous
 * senders, and lock times for each exchange. HandleExchanges and HandleSenders only append, so
 * callers clear with ClearExchanges or ClearSenders before reloading to avoid duplicates.
 * HandleExchangeState fills LockedExchangeStates, which FindFirstAvailableHeartExchange reads and
 * prunes as locks expire.
 */
using System;
using System.Collections.Generic;
using CommonExtensions;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class HeartData : Singleton<HeartData>
{
	private List<HeartExchange> ExchangeList = new List<HeartExchange>();
	public List<FriendInfo> CurrentSenders = new List<FriendInfo>();
	public List<FriendInfo> PreviousSenders = new List<FriendInfo>();
	/// <summary>
	/// Lock end time for each exchange key, as read from "locked_until". An entry is dropped once
	/// that time has passed.
	/// </summary>
	public Dictionary<String, long> LockedExchangeStates = new Dictionary<String, long>();
	public bool IsLayoutComplete = false;

	public bool IsDataAvailable()
	{
		if(ExchangeList.Count == 0)
		{
			return false;
		}

		return true;
	}

	public void ClearExchanges()
	{
		ExchangeList.Clear();
	}

	public List<HeartExchange> GetAllExchanges()
	{
		return ExchangeList;
	}

	public void HandleExchanges(System.Object o, System.EventArgs i, bool update = false)
	{
		JSONNode data = ((EventQueueArgs)i).Item.data;
		JSONArray results = data["exchanges"].AsArray;
		if (results != null)
		{
			foreach (JSONNode item in results)
			{
				ExchangeList.Add(new HeartExchange(item));
			}
		}
		// Raised even when the payload has no "exchanges" array, so listeners learn that loading
		// finished either way.
		Singleton<ApplicationManager>.Instance.EvtQueue.Enqueue(new Event(this, Constants.EVENT_TYPE.GIFTING_LOBBY_DATA_LOADED));
	}

	public void ClearSenders()
	{
		CurrentSenders.Clear();
		PreviousSenders.Clear();
	}

	public void HandleSenders(System.Object o, System.EventArgs i, bool update = false)
	{
		JSONNode data = ((EventQueueArgs)i).Item.data;
		JSONArray currentSenders = data["current_interval_senders"].AsArray;
		if (currentSenders != null)
		{
			foreach (JSONNode sender in currentSenders)
			{
				CurrentSenders.Add(new FriendInfo(sender));
			}
		}
		
		JSONArray previousSenders = data["previous_interval_senders"].AsArray;
		if (previousSenders != null)
		{
			foreach (JSONNode sender in previousSenders)
			{
				PreviousSenders.Add(new FriendInfo(sender));
			}
		}
	}

	/// <summary>
	/// Returns the first exchange in list order that is unlocked, has no active lock and costs no
	/// more hearts than the wallet holds, or null if none qualifies. For example, an exchange with
	/// a hearts input of 5 is skipped when the wallet holds 3.
	/// </summary>
	public HeartExchange FindFirstAvailableHeartExchange()
	{
		foreach (HeartExchange heartExchange in ExchangeList)
		{
			long lockedTime = 0;
			TimeSpan ts = new TimeSpan(0);
			if (!heartExchange.Unlocked)
			{
				continue;
			}

			if (Singleton<HeartData>.Instance.LockedExchangeStates.ContainsKey(heartExchange.ExchangeKey))
			{
				lockedTime = Singleton<HeartData>.Instance.LockedExchangeStates[heartExchange.ExchangeKey];
				ts = lockedTime.FromUnixTime() - Constants.GetWhiskyTime();
				// A negative span means the lock time is already behind GetWhiskyTime. The lock
				// has expired, so the entry is removed and the exchange is treated as free.
				if (ts.TotalSeconds < 0)
				{
					lockedTime = 0;
					Singleton<HeartData>.Instance.LockedExchangeStates.Remove(heartExchange.ExchangeKey);
				}
			}
			if (heartExchange.CurrencyInput.ContainsKey(Constants.CURRENCY.HEARTS) && lockedTime == 0 && heartExchange.CurrencyInput[Constants.CURRENCY.HEARTS] <= Singleton<ApplicationManager>.Instance.User.Wallet[Constants.CURRENCY.HEARTS])
			{
				return heartExchange;
			}
		}

		return null;
	}

	public void HandleExchangeState(JSONArray exchangeState)
	{
		if (exchangeState != null)
		{
			foreach (JSONNode t in exchangeState)
			{
				// Remove followed by Add acts as an upsert, so a repeated key keeps the last value
				// in the array.
				LockedExchangeStates.Remove(t["exchange_key"]);
				LockedExchangeStates.Add(t["exchange_key"], t["locked_until"].AsInt64);
			}
		}
	}
}
