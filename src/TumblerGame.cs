/*
 * Places a multiplier display on the reel area and refits it whenever the screen orientation
 * changes. Start subscribes OrientationChanged to the application event queue, and OnDestroy
 * removes that subscription. On each event, the multiplier prefab is instantiated once under the
 * sender's calibration object, positioned against that object's sprite bounds, and shown with top
 * or side panels to suit portrait or landscape. Update can cycle the multiplier value for display
 * testing.
 */
using System;
using CommonExtensions;
using DG.Tweening;
using UnityEngine;

public class TumblerGame : MonoBehaviour
{
	public TumblerMultiplier multiplierPanel;
	public GameObject disappearPrefab;
	public GameObject mutationMultiplierPrefab;
	public GameObject instantiatedMutationMultiplierGameObject;
	private bool demo = false;

	private float nextChangeTime = 0f;
	private float demoChangeInterval = 2f;

	private void Start()
	{
		Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.ORIENTATION_CHANGED, OrientationChanged, "Start");
	}

	private void OnDestroy()
	{
		// Checks that the singleton still exists, since it may already be destroyed during
		// teardown.
		if (Singleton<global::ApplicationManager>.Instance)
		{
			Singleton<global::ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.ORIENTATION_CHANGED, OrientationChanged, "OnDestroy");
		}
	}


	private void Update()
	{
		if (multiplierPanel != null && demo)
		{
			// With demo set, the value steps 1, 2, 3, 4 and wraps back to 1, one step every
			// demoChangeInterval seconds.
			if (Time.time > nextChangeTime)
			{
				multiplierPanel.Multiplier++;
				if (multiplierPanel.Multiplier > 4)
				{
					multiplierPanel.Multiplier = 1;
				}
				nextChangeTime = Time.time + demoChangeInterval;
			}
		}
	}

	public void OrientationChanged(System.Object sender, EventArgs i)
	{
		// The casts assume the queue delivers EventQueueArgs carrying an OrientationChangedEvent;
		// a sender that is not an AutoResize makes the handler do nothing.
		var evt = ((EventQueueArgs)i).Item;
		var orientation = ((OrientationChangedEvent)evt).Orientation;
		var calibration = sender as AutoResize;

		if (mutationMultiplierPrefab != null && calibration != null && calibration.calibrationObject != null)
		{
			GameObject spriteHolder = calibration.calibrationObject;

			// Created on the first event only; later events reuse and reposition the same
			// instance.
			if (instantiatedMutationMultiplierGameObject == null)
			{
				instantiatedMutationMultiplierGameObject = GameObject.Instantiate(mutationMultiplierPrefab, spriteHolder.transform);
			}

			if (instantiatedMutationMultiplierGameObject != null)
			{
				instantiatedMutationMultiplierGameObject.ReapplyShaders();

				var spriteRenderer = spriteHolder.GetComponent<SpriteRenderer>();
				// Extents are half the sprite's size, so a holder at y 1 with extents y 4 puts the
				// top panel at y 5 and centred at x 0. The side panels sit on the left and right
				// edges, level with the holder's centre.
				var top = spriteHolder.transform.position.y + spriteRenderer.bounds.extents.y;
				var left = spriteHolder.transform.position.x - spriteRenderer.bounds.extents.x;
				var right = spriteHolder.transform.position.x + spriteRenderer.bounds.extents.x;
				var y = spriteHolder.transform.position.y;

				multiplierPanel = instantiatedMutationMultiplierGameObject.GetComponent<TumblerMultiplier>();
				multiplierPanel.topPanel.transform.position = new Vector3(0, top, 0);
				multiplierPanel.leftPanel.transform.position = new Vector3(left, y, 0);
				multiplierPanel.rightPanel.transform.position = new Vector3(right, y, 0);
				multiplierPanel.topPanel.SetActive(orientation == Constants.ORIENTATION.PORTRAIT);
				multiplierPanel.leftPanel.SetActive(orientation == Constants.ORIENTATION.LANDSCAPE);
				multiplierPanel.rightPanel.SetActive(orientation == Constants.ORIENTATION.LANDSCAPE);
			}
		}
	}
}
