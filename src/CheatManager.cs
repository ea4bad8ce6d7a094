/*
 * An empty class with only a parameterless constructor and no state.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CheatManager
{
	public CheatManager()
	{
		
	}
}
