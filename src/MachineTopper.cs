/*
 * Shows a topper above the machine and keeps one of four variants visible: portrait or landscape,
 * each in a base and a free-spin form. showTopper instantiates the prefab under the given
 * transform on first use, remembers that transform, and picks the variant from the game mode and
 * screen shape. Slot's free-spin start and end events switch the mode and call showTopper again,
 * once a transform is known. getTopperHeight reports the height for the current mode.
 */
using UnityEngine;
using CommonExtensions;

public class MachineTopper : MonoBehaviour
{
	public GameObject topper, topperPrefab;
	public GameObject portrait, landscape;
	public GameObject freespinPortrait, freespinLandscape;

	enum GameModes
	{
		BaseGame = 0,
		Freespin = 1,
		PickGame = 2,
	};
	/// <summary>
	/// Only BaseGame and Freespin are ever assigned, by the Slot free-spin handlers.
	/// </summary>
	GameModes gameMode = GameModes.BaseGame;

	void Start ()
	{
		Slot.OnFreespinGameStarted += OnFreespinGameStarted;
		Slot.OnFreespinGameEnded += OnFreespinGameEnded;
	}

	void OnDestroy()
	{
		Slot.OnFreespinGameStarted -= OnFreespinGameStarted;
		Slot.OnFreespinGameEnded -= OnFreespinGameEnded;
	}

	/// <summary>
	/// Stays null until showTopper is first called, so free-spin events before that only change the
	/// mode.
	/// </summary>
	Transform arTransform;
	public void showTopper(Transform arTransform)
	{
		this.arTransform = arTransform;
		// The prefab is instantiated only while no topper exists; an assigned topper is reused.
		if (topper == null && topperPrefab != null) {
			topper = Instantiate (topperPrefab, arTransform);
			topper.ReapplyShaders ();
		} 
		if (topper != null) {
			topper.SetActive (true);
			TopperInfo topperInfo = topper.GetComponent<TopperInfo> ();
			if (topperInfo != null) {
				// The variant references are overwritten from TopperInfo on every call.
				portrait = topperInfo.portrait;
				landscape = topperInfo.landscape;
				freespinPortrait = topperInfo.freespinPortrait;
				freespinLandscape = topperInfo.freespinLandscape;

				if (gameMode == GameModes.Freespin) {
                    // Width greater than height counts as landscape; a square screen takes the
                    // portrait branch.
                    if ( Screen.width > Screen.height ) {
						if (freespinPortrait) {
							freespinPortrait.SetActive (false);
						}
						if (landscape) {
							landscape.SetActive (false);
						}
						if (portrait)
							portrait.SetActive (false);
						// Falls back to the normal landscape variant when no free-spin one exists.
						if (freespinLandscape) {
							freespinLandscape.SetActive (true);
						} else {
							if (landscape) {
								landscape.SetActive (true);
							}
						}
					} else {
						if (freespinLandscape) {
							freespinLandscape.SetActive (false);
						}
						if (landscape) {
							landscape.SetActive (false);
						}
                        if ( portrait )
                            portrait.SetActive( false );
						// Same fallback for portrait.
						if (freespinPortrait) {
							freespinPortrait.SetActive (true);
						} else {
							if (portrait) {
								portrait.SetActive (true);
							}
						}
					}
				} else {
					if (Screen.width > Screen.height) {
						if (landscape) {
							landscape.SetActive (true);
						}
						if (portrait) {
							portrait.SetActive (false);
						}
						if (freespinPortrait) {
							freespinPortrait.SetActive (false);
						}
						if (freespinLandscape) {
							freespinLandscape.SetActive (false);
						}
					} else {
						if (portrait) {
							portrait.SetActive (true);
						}
						if (landscape) {
							landscape.SetActive (false);
						}
						if (freespinPortrait) {
							freespinPortrait.SetActive (false);
						}
						if (freespinLandscape) {
							freespinLandscape.SetActive (false);
						}
					}
				}
			} else {
				Debug.Log ("_MachineTopper.showTopper topperInfo was null!");
			}
		} else {
			Debug.Log ("_MachineTopper.showTopper topper is null!");
		}
	}

	/// <summary>
	/// The orientation comes from the caller, not the screen; returns 0 when there is no topper or
	/// TopperInfo.
	/// </summary>
	public float getTopperHeight(Constants.ORIENTATION orientation)
	{
		float topperHeight = 0f;
		if (topper != null) {
			TopperInfo topperInfo = topper.GetComponent<TopperInfo> ();
			if (topperInfo != null) {
				if (gameMode == GameModes.Freespin) {
					topperHeight = (orientation == Constants.ORIENTATION.PORTRAIT ? topperInfo.freespinHeightPortrait
						: topperInfo.freespinHiehgtLandscape );
				} else {
					topperHeight = (orientation == Constants.ORIENTATION.PORTRAIT ? topperInfo.heightPortrait : topperInfo.heightLandscape);
				}
			}
		}

		return topperHeight;
	}

	void OnFreespinGameStarted(int numSpins)
	{
		gameMode = GameModes.Freespin;
		if (arTransform != null) {
			showTopper (arTransform);
		}
	}

	void OnFreespinGameEnded(int numSpins)
	{
		gameMode = GameModes.BaseGame;
		if (arTransform != null) {
			showTopper (arTransform);
		}
	}
}
