/*
 * Holds the paylineColors array, set in the inspector, with no logic of its own.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using EventHandler = System.EventHandler;
using Array = System.Array;
using EventType = Constants.EVENT_TYPE;

public class PaylineColorTable : MonoBehaviour 
{
	public Color[] paylineColors;
}
