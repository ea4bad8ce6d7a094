using CellCards;
using DG.Tweening;
using JaldeVel.SlotMath;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Has no state or behaviour; the constructor does nothing.
/// </summary>
public class CheatManager
{
	public CheatManager()
	{
		
	}
}
