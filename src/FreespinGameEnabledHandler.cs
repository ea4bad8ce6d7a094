/*
 * Keeps its game object visible only while a free-spin game runs: it subscribes to the Slot start
 * and end events, hides itself at Start, and unsubscribes when destroyed.
 */
using UnityEngine;
using DG.Tweening;

public class FreespinGameEnabledHandler : MonoBehaviour
{
	private void Start ()
	{
		Slot.OnFreespinGameStarted += OnFreespinGameStarted;
		Slot.OnFreespinGameEnded += OnFreespinGameEnded;
		gameObject.SetActive (false);
	}

	private void OnDestroy ()
	{
		Slot.OnFreespinGameStarted -= OnFreespinGameStarted;
		Slot.OnFreespinGameEnded -= OnFreespinGameEnded;
	}

	private void OnFreespinGameStarted (int numSpins)
	{
		gameObject.SetActive (true);
	}

	private void OnFreespinGameEnded (int numSpins)
	{
		gameObject.SetActive (false);
	}
}
