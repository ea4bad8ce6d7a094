/*
 * Plays a special-effects animation over the machine when RandomExpandingReels raises
 * OnExpandReels, but only for games listed in activeGameNames. The effect object is built once
 * from the prefab under the machine canvas. Each event shows the expand animation, then the
 * completed animation, then hides the object and raises OnExpandReelsMachineSpecialEffectsComplete
 * with the received name. While this runs, a repeating run keeps calling spinToStops on the
 * BaseGame. Each of the three shared Run handles is aborted before it is reassigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonExtensions;

public class MachineSpecialEffects : MonoBehaviour
{
	public GameObject machineSpecialEffectsPrefab;
	public string onExpandReelsAnimationName;
	public string onExpandedReelsCompletedAnimationName;
	public AudioClip onExpandReelsAudioClip;
	public AudioClip onExpandedReelsCompletedAudioClip;
	/// <summary>
	/// These are compared with slotsBaseGame.receivedGameName; a null list matches nothing, so
	/// every event goes straight to the completion path.
	/// </summary>
	public List<string> activeGameNames;
	/// <summary>
	/// Raised after both animations finish, or at once when the current game is not in
	/// activeGameNames.
	/// </summary>
	public static event Action<string> OnExpandReelsMachineSpecialEffectsComplete;

	BaseGame slotsBaseGame;
	/// <summary>
	/// Created lazily by prepareSpecialEffectsVisual and kept for later events; at the end of an
	/// effect it is deactivated, not destroyed.
	/// </summary>
	GameObject machineSpecialEffectsGO = null;

	/// <summary>
	/// hideRun waits out the expand clip, surpriseRun waits out the completed clip, and respinRun
	/// repeats spinToStops; abortRuns stops all three.
	/// </summary>
	Run hideRun;
	Run respinRun;
	Run surpriseRun;
	void Start ()
	{
		slotsBaseGame = gameObject.SafeComponent (typeof(BaseGame)) as BaseGame;
		machineSpecialEffectsGO = null;
	}

	void OnEnable ()
	{
		RandomExpandingReels.OnExpandReels += OnExpandReels;
	}

	void OnDisable ()
	{
		RandomExpandingReels.OnExpandReels -= OnExpandReels;
	}

	void OnDestroy ()
	{
		abortRuns ();
	}

	void  abortRuns()
	{
		if (hideRun != null) {
			hideRun.Abort ();
		}

		if (respinRun != null) {
			respinRun.Abort ();
		}

		if (surpriseRun != null) {
			surpriseRun.Abort ();
		}
	}

	/// <summary>
	/// Instantiates the prefab only while no effect object exists, parented under "Machine
	/// Canvas/Root" with worldPositionStays false so it keeps its prefab-local transform; a missing
	/// prefab or canvas only logs, and OnExpandReels then finds the object still null.
	/// </summary>
	void prepareSpecialEffectsVisual()
	{
		if (machineSpecialEffectsGO == null) {
			if (machineSpecialEffectsPrefab != null) {
				GameObject mainCanvas = GameObject.Find ("Machine Canvas/Root");
				if (mainCanvas != null) {
					machineSpecialEffectsGO = Instantiate (machineSpecialEffectsPrefab, new Vector3 (0, 0, 0), Quaternion.identity);
					if (machineSpecialEffectsGO != null) { 
						machineSpecialEffectsGO.ReapplyShaders ();
						machineSpecialEffectsGO.transform.SetParent (mainCanvas.transform, false);
						machineSpecialEffectsGO.SetActive (true);
					}
				} else {
					Debug.Log (" MachineSpecialEffects.prepareSpecialEffectsVisual mainCanvas was null!");
				}
			} else {
				Debug.Log (" MachineSpecialEffects.prepareSpecialEffectsVisual machineSpecialEffectsPrefab was null!");
			}
		} else {
			Debug.Log (" MachineSpecialEffects.prepareSpecialEffects machineSpecialEffectsPrefab was NOT null!");
		}
	}

	/// <summary>
	/// Searches the controller's clips by name and returns that clip's length in seconds, e.g. a
	/// matching 2.5 s clip gives 2.5; a null animator, an empty name or no match gives 1.
	/// </summary>
	float getAnimationClipLengthInAnimator(Animator animator, string animationName)
	{
		float animationClipLength = 1f;
		if (animator != null) {
			if (animationName != null && animationName != string.Empty) { 
				RuntimeAnimatorController rc = animator.runtimeAnimatorController;
				for (int i = 0; i < rc.animationClips.Length; i++) {
					if (rc.animationClips [i].name == animationName) {
						animationClipLength = rc.animationClips [i].length;
						break;
					}
				}
			}
		}

		return animationClipLength;
	}

	/// <summary>
	/// Only the direct child named exactly like the animation stays active; if no child matches,
	/// all children are hidden.
	/// </summary>
	void enableGameObjectForAnimation(string animationName)
	{
		if (machineSpecialEffectsGO != null) {
			int numChildren = machineSpecialEffectsGO.transform.childCount;
			for (int i = 0; i < numChildren; i++) {
				GameObject child = machineSpecialEffectsGO.transform.GetChild (i).gameObject;
				child.SetActive (child.name == animationName);
			}
		}else {
			Debug.Log (" MachineSpecialEffects enableGameObjectForAnimation machineSpecialEffectsGO was NULL!");
		}
	}

	void OnExpandReels(string name)
	{
		if (activeGameNames != null && activeGameNames.Contains (slotsBaseGame.receivedGameName)) {
			prepareSpecialEffectsVisual ();
			if (machineSpecialEffectsGO != null) {
				if (onExpandReelsAnimationName != null && onExpandReelsAnimationName != string.Empty) {
					Animator animator = machineSpecialEffectsGO.GetComponent<Animator> ();
					if (animator != null) {
						// Reactivated here because the previous effect deactivated it when it
						// finished.
						machineSpecialEffectsGO.SetActive (true);
						enableGameObjectForAnimation (onExpandReelsAnimationName);

						animator.Play (onExpandReelsAnimationName);
						if (onExpandReelsAudioClip != null) {
							AudioManager.Instance.PlaySFX (onExpandReelsAudioClip);
						}

						float clipLength = getAnimationClipLengthInAnimator (animator, onExpandReelsAnimationName);
						// A second event during the expand clip restarts the sequence instead of
						// running two in parallel.
						if (hideRun != null) {
							hideRun.Abort ();
						}

						hideRun = Run.After(clipLength, () => { 
							enableGameObjectForAnimation (onExpandedReelsCompletedAnimationName);
							animator.Play (onExpandedReelsCompletedAnimationName);
							if (onExpandedReelsCompletedAudioClip != null) {
								AudioManager.Instance.PlaySFX (onExpandedReelsCompletedAudioClip);
							}

							// The captured clipLength is reused for the completed clip, so the two
							// animations play back to back.
							clipLength = getAnimationClipLengthInAnimator (animator, onExpandedReelsCompletedAnimationName);
							if (surpriseRun != null) {
								surpriseRun.Abort ();
							}

							surpriseRun = Run.After(clipLength, () => {
								// Stops the respin loop before the object is hidden.
								abortRuns ();
								machineSpecialEffectsGO.SetActive (false);
								if (MachineSpecialEffects.OnExpandReelsMachineSpecialEffectsComplete != null) {
									MachineSpecialEffects.OnExpandReelsMachineSpecialEffectsComplete (name);
								}
							});
						});

						// beginning of respin loops
						if (respinRun != null) {
							respinRun.Abort ();
						}

						// Both arguments are half the spin time, e.g. spinTime 2 gives 1 second;
						// the loop only ends through abortRuns.
						respinRun = Run.Every(slotsBaseGame.spinTime / 2f, slotsBaseGame.spinTime / 2f, () => {
							slotsBaseGame.spinToStops (slotsBaseGame.spinDataStops, slotsBaseGame.freeSpinning);
						});
					} else {
						Debug.Log (" MachineSpecialEffects OnExpandReels animator was NULL");
					}
				} else {
					Debug.Log (" MachineSpecialEffects OnExpandReels onExpandReelsAnimationName was NULL or Empty!");
				}
			} else {
				Debug.Log (" MachineSpecialEffects OnExpandReels machineSpecialEffectsGO was NULL!");
			}
		} else {
			// Stops any effect still running and reports completion right away.
			abortRuns ();
			if (MachineSpecialEffects.OnExpandReelsMachineSpecialEffectsComplete != null) {
				MachineSpecialEffects.OnExpandReelsMachineSpecialEffectsComplete (name);
			}
		}
	}
}
