/*
 * Holds per-user data as plain fields, with only the referral key raising a change notification
 * through INotifyPropertyChanged so that bound listeners can react.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class NavUserData : INotifyPropertyChanged
{
	public event PropertyChangedEventHandler PropertyChanged;

	protected void OnPropertyChanged(string name)
	{
		// Copying the handler to a local first means a subscriber removed after the null check
		// cannot cause a null invocation.
		PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
		if (propertyChanged != null)
		{
			propertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}

	public string ReferralKey
	{
		get
		{
			return this._ReferralKey;
		}
		set
		{
			// Listeners are notified on every assignment, even when the new value equals the old
			// one.
			this._ReferralKey = value;
			this.OnPropertyChanged("ReferralCode");
		}
	}

	public string AccessCodePrefix = string.Empty;

	public Stack<long> ViewProfileUserIdStack = new Stack<long>();

	public string FBFirstName = string.Empty;

	private string _ReferralKey = string.Empty;

	public JSONNode lastServerResponse;

	public bool MigrationPending;
}
