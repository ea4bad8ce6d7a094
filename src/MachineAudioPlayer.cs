/*
 * Turns slot machine gameplay events into sound effects. Awake builds two lookups from inspector
 * lists: a per-key clip map for symbol and dialog animations, and a per-clip volume override.
 * OnEnable and OnDisable attach and detach handlers on static events of the reel, win, dialog,
 * anticipation, spin button and rank-up components. Every handler routes through PlaySFX, which
 * applies the volume override and forwards to the shared AudioManager. The looping clips
 * (anticipation and coin rollup) are stopped by their matching end events.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class MachineAudioPlayer : MonoBehaviour {
	/// <summary>
	/// Indexed by reel number minus one, so five entries cover reels 1 to 5.
	/// </summary>
	public AudioClip[] reelsStoppedClips = new AudioClip[5];

	public AudioClip anticipationClip;
	public AudioClip bigWinClip;
	public AudioClip megaWinClip;
	public AudioClip fiveOfAKindClip;
	public AudioClip introDialogClip;
	public AudioClip lineWinClip;
	public AudioClip outroDialogClip;
	public AudioClip bonusTeaseClip;
	public AudioClip tumblerSymbolDisappearClip;
	public AudioClip spinButtonClip;
	public AudioClip stopButtonClip;
	public AudioClip coinRollupClip;
	public AudioClip coinRollupCompletionClip;
	public AudioClip tumblerSymbolLanded;
	public AudioClip showAllWinsClip;
	public AudioClip RankUpClip;

	[System.Serializable]
	public class winningAnimationClipEntry {
		public string key;
		public AudioClip clip;
	}

	[System.Serializable]
	public class clipVolumeEntry {
		public AudioClip clip;
		public float volume;
	}

	[SerializeField] List<winningAnimationClipEntry> listOfWinningAnimationClips;
	[SerializeField] List<clipVolumeEntry> listOfClipVolumes;

	public Dictionary<string, AudioClip> winningAnimationClips;
	public Dictionary<AudioClip, float> clipVolumes;

	void Awake () {
		winningAnimationClips = new Dictionary<string, AudioClip> ();
		foreach (winningAnimationClipEntry entry in this.listOfWinningAnimationClips) {
			// Dictionary.Add throws on a duplicate or null key, so every key in the list must be
			// unique and set.
			winningAnimationClips.Add (entry.key, entry.clip);
		}

		clipVolumes = new Dictionary<AudioClip, float> ();
		foreach (clipVolumeEntry entry in this.listOfClipVolumes) {
			// The same rule holds here: two entries for one clip, or a null clip, throw.
			clipVolumes.Add (entry.clip, entry.volume);
		}
	}

	void OnEnable() {
		Slot.OnReelLand                    += OnReelLand;
		BigWinEffects.OnShowBigWin         += OnShowBigWin;
		BigWinEffects.OnBigWinLoop         += OnBigWinLoop;
		BigWinEffects.OnBigWinComplete     += OnBigWinComplete;
		IntroOutroDialog.OnIntroOutroDialogView  += OnIntroOutroDialogView;
		SlotWins.OnShowSlotWin             += OnShowSlotWin;
		SlotReel.OnPlayTeaseSymbol         += OnPlayTeaseSymbol;
		ReelAnticipationManager.OnAnticipationAnimationStart += OnAnticipationAnimationStart;
		ReelAnticipationManager.OnAnticipationAnimationEnd   += OnAnticipationAnimationEnd;
		SlotWins.OnSymbolPlayWinningAnim   += OnSymbolPlayWinningAnim;
		SpinButton.OnSpinButtonPressed     += OnSpinButtonPressed;
		SlotWins.OnSymbolPlayDisappearAnim += OnSymbolPlayDisappearAnim;
		SlotReel.OnPlayTumbleSymbolLanded  += OnPlayTumbleSymbolLanded;
		CashMachine.OnRankUp += OnRankUp;
	}

	void OnDisable() {
		Slot.OnReelLand                    -= OnReelLand;
		BigWinEffects.OnShowBigWin         -= OnShowBigWin;
		BigWinEffects.OnBigWinLoop         -= OnBigWinLoop;
		BigWinEffects.OnBigWinComplete     -= OnBigWinComplete;
		IntroOutroDialog.OnIntroOutroDialogView  -= OnIntroOutroDialogView;
		SlotWins.OnShowSlotWin             -= OnShowSlotWin;
		SlotReel.OnPlayTeaseSymbol         -= OnPlayTeaseSymbol;
		ReelAnticipationManager.OnAnticipationAnimationStart -= OnAnticipationAnimationStart;
		ReelAnticipationManager.OnAnticipationAnimationEnd   -= OnAnticipationAnimationEnd;
		SlotWins.OnSymbolPlayWinningAnim   -= OnSymbolPlayWinningAnim;
		SpinButton.OnSpinButtonPressed     -= OnSpinButtonPressed;
		SlotWins.OnSymbolPlayDisappearAnim -= OnSymbolPlayDisappearAnim;
		SlotReel.OnPlayTumbleSymbolLanded  -= OnPlayTumbleSymbolLanded;
		CashMachine.OnRankUp               -= OnRankUp;
	}

	void OnReelLand (int reelIndex) {
		// reelIndex is treated as 1-based, so reel 3 plays element 2.
		PlaySFX (reelsStoppedClips [reelIndex - 1]);
	}

	void OnBigWinLoop() {
		// Loop events can repeat, so the looping rollup starts only when it is not already
		// playing, which avoids stacked copies.
		if (Singleton<AudioManager>.Instance.IsClipPlaying(coinRollupClip) == false) {
			PlaySFX(coinRollupClip, 1, true);
		}
	}

	void OnBigWinComplete() {
		if (Singleton<AudioManager>.Instance) {
			Singleton<AudioManager>.Instance.StopSFX(coinRollupClip);
		}
		// The looping rollup is stopped before the completion sting plays.
		PlaySFX(coinRollupCompletionClip);
	}

	void OnShowBigWin (BigWinEffects.BIG_WIN_TYPE type) {
		switch (type) {
			case BigWinEffects.BIG_WIN_TYPE.BIG_WIN:
				PlaySFX (bigWinClip);
				break;
			case BigWinEffects.BIG_WIN_TYPE.MEGA_WIN:
				PlaySFX (megaWinClip);
				break;
			case BigWinEffects.BIG_WIN_TYPE.FIVE_OF_A_KIND:
				PlaySFX (fiveOfAKindClip);
				break;
		}
	}

	void OnIntroOutroDialogView (string type) {
		// An exact key match in the animation map takes precedence over the substring checks
		// below.
		if (winningAnimationClips.ContainsKey (type)) {
			PlaySFX (winningAnimationClips [type]);
		}
		else if (type.IndexOf ("intro") > 0) {
			PlaySFX (introDialogClip);
		} else if (type.IndexOf ("outro") > 0) {
			PlaySFX (outroDialogClip);
		}
	}

	void OnShowSlotWin (string type) {
		switch (type) {
			case "payline_left":
			case "payline_scatter":
			case "ways_left":
				PlaySFX (lineWinClip);
			break;
			case "showAllWins":
				PlaySFX (showAllWinsClip);
			break;
		}
	}

	void OnPlayTeaseSymbol (string key, GameObject symb) {
		// Keys without a dedicated clip fall back to the generic tease sound.
		if (winningAnimationClips.ContainsKey (key)) {
			PlaySFX (winningAnimationClips [key]);
		} else {
			PlaySFX (bonusTeaseClip);
		}
	}

	void OnAnticipationAnimationStart (string name) {
		// Loops until OnAnticipationAnimationEnd stops the same clip.
		PlaySFX (anticipationClip, 1, true);
	}

	void OnAnticipationAnimationEnd (string name) {
		Singleton<AudioManager>.Instance.StopSFX (anticipationClip);
	}

	void OnSpinButtonPressed (string key) {
		if (key == "spin") {
			PlaySFX (spinButtonClip);
		} else if (key == "stop") {
			PlaySFX (stopButtonClip);
		} else if (key == "autospin") {
			PlaySFX (spinButtonClip);
		}
	}

	void OnSymbolPlayWinningAnim (string key, GameObject symb) {
		if (winningAnimationClips.ContainsKey (key)) {
			PlaySFX (winningAnimationClips [key]);
		} else {
			PlaySFX (bonusTeaseClip);
		}
	}

	void OnSymbolPlayDisappearAnim (string key, GameObject symb) {
		PlaySFX (tumblerSymbolDisappearClip);
	}

	void OnPlayTumbleSymbolLanded (string key) {
		PlaySFX (tumblerSymbolLanded);
	}

	void OnRankUp () {
		PlaySFX (RankUpClip);
	}

	void PlaySFX (AudioClip clip, float vol = 1, bool loop = false) {
		// A configured volume replaces whatever the caller passed, including the 1 used by the
		// looping handlers.
		if (clipVolumes.ContainsKey (clip)) {
			vol = clipVolumes [clip];
		}

		// Playback is skipped when no AudioManager instance exists.
		if (Singleton<AudioManager>.Instance) {
			Singleton<AudioManager>.Instance.PlaySFX (clip, vol, loop);
		}
	}
}
