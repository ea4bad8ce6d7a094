/*
 * Shows and hides the child bolt objects as a group. Play can play a sound, stretches each bolt to
 * the camera's top and bottom edges, activates the bolts and may schedule Stop. Stop cancels that
 * schedule and deactivates them. Start collects the children, so Play before Start would throw on
 * the null list.
 */
using System.Collections.Generic;
using CommonExtensions;
using DigitalRuby.LightningBolt;
using UnityEngine;

public class ControlLightningBolts : MonoBehaviour {
	public bool playAtStart = false;
	public bool pinStartYsToTopOfScreen = true;
	public bool pinEndYsToBottomOfScreen = true;
	public AudioClip lightningAudioClip;
	public float lightningAudioClipVol = 1f;
	public float turnOffAfter = 0;
	private Run turnOffRun = null;

	private List<GameObject> bolts;

	// Use this for initialization
	void Start () {
		bolts = gameObject.GetChildren ();

		if (playAtStart) {
			Play ();
		} else {
			Stop ();
		}
	}
	
	void Clear () {
	}

	public void Play() {
		if (lightningAudioClip != null && Singleton<AudioManager>.Instance) {
			Singleton<AudioManager>.Instance.PlaySFX (lightningAudioClip, lightningAudioClipVol, false);
		}
		
		var c = Camera.main;
		Vector3 bottomRight = c.ScreenToWorldPoint(new Vector3(c.pixelWidth/2, 0, c.nearClipPlane));
		Vector3 topRight = c.ScreenToWorldPoint(new Vector3(c.pixelWidth/2, c.pixelHeight, c.nearClipPlane));
	
		foreach (var l in bolts) {
			var ls = l.GetComponent<LightningBoltScript> ();
			
			if (pinStartYsToTopOfScreen) {
				// Converts the screen edge's world y into the bolt's local units relative to this
				// object, e.g. top 5, this object at 1, scale 2 gives 2.
				ls.StartPosition.y = (topRight.y - transform.position.y) / l.transform.lossyScale.y;
			}
			
			if (pinEndYsToBottomOfScreen) {
				ls.EndPosition.y = (bottomRight.y - transform.position.y) / l.transform.lossyScale.y;
			}
		}
		
		foreach (var l in bolts) {
			l.SetActive (true);
		}

		if (turnOffAfter > 0) {
			// A repeat Play aborts the earlier pending Stop so only the latest timer fires.
			if (turnOffRun != null) {
				turnOffRun.Abort ();
			}
			turnOffRun = Run.After (turnOffAfter, Stop);
		}
	}

	public void Stop() {
		if (turnOffRun != null) {
			turnOffRun.Abort ();
		}
		if (bolts != null) {
			foreach (var l in bolts) {
				l.SetActive (false);
			}
		}
	}

	void OnDestroy() {
		Stop();
	}
}
