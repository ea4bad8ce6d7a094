/*
 * Drives a single slot spin button. The pointer callbacks record when a press started and whether
 * it is still held. Update, polled every frame, turns that timing into a short tap or a long hold,
 * acting on the BaseGame found in Start. Each frame it also rewrites the label, the sub-label and
 * the interactable flag from the game's free-spin, tumble and SlotState flags, checked in that
 * order so the first matching case wins. A tap starts a spin, stops spinning reels, cancels
 * autospin or raises the watch-ad event, while a hold past autospinPressTime turns on autospin
 * unless the game's disable mask forbids it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SpinButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	private BaseGame baseGame;

	public TMP_Text buttonText;

	public TMP_Text buttonSubText;

	[Tooltip("How long must pointer be down to trigger autospin (secs)")]
	public float autospinPressTime = 2f;

	/// <summary>
	/// A release counts as a tap only if the elapsed time lies strictly between minPressTime and
	/// autospinPressTime; with the defaults 0.01 and 2, a 0.3 s press is a tap and a 2.5 s hold is
	/// not.
	/// </summary>
	public float minPressTime = .01f;

	public long vibrateMilleseconds;

	private Button button;

	public bool IsTournamentSpin;

	[HideInInspector]
	public bool ShowAd;

	private bool isPointerDown;

	private bool longPressTriggered;

	/// <summary>
	/// Latches once a tap has been handled, so the same release is acted on in one frame only;
	/// OnPointerDown and SpinClick clear it.
	/// </summary>
	private bool shortPressTriggered;

	private float timePressStarted;

	/// <summary>
	/// Listeners receive "spin", "autospin" or "stop" from OnSpinButtonPressed, and "spin" from
	/// OnWatchAdPressed.
	/// </summary>
	public static event Action<string> OnSpinButtonPressed;
	public static event Action<string> OnWatchAdPressed;
	public static event Action<string> OnNumFreespinsChanged;

	private void Start()
	{
		button = GetComponent<Button>();

		GameObject obj = Common.SafeFind("SlotsBaseGame");
		baseGame = Common.SafeComponent(obj, typeof(global::BaseGame)) as global::BaseGame;

		timePressStarted = Time.time;
		isPointerDown = false;
		longPressTriggered = false;
		// Starts latched so the frames before any press cannot be read as a tap.
		shortPressTriggered = true;

		buttonText.text = Localization.GetLocString(global::Localization.STRINGS.SPIN);
		buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.HOLD_FOR_AUTO_SPIN);

		if (IsTournamentSpin && Singleton<ApplicationManager>.Instance.User.Tournament != null &&
		    Singleton<ApplicationManager>.Instance.User.Tournament.isTournamentMachine())
		{
			// The null-conditional makes a missing TournamentInfo count as having no tokens, which
			// leaves the button disabled.
			if (Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo(Singleton<ApplicationManager>.Instance.Globals
				    .TournamentKey)?.HasTokens() != true)
			{
				button.interactable = false;
			}
			else
			{
				button.interactable = true;
			}

		}
	}

	private void Update()
	{
		// Reset each frame because the ALMOST_DONE branches switch the sub-label to bold.
		buttonSubText.fontStyle = FontStyles.UpperCase;

		// Checked before every other case, so a pending free spin locks the button whatever the
		// slot state.
		if (baseGame.freespinPending)
		{
			buttonText.text = "";
			buttonSubText.fontStyle = FontStyles.Bold;
			buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.ALMOST_DONE);
			button.interactable = false;
			return;
		}

		if (baseGame.freeSpinning)
		{
			if (baseGame.wonFreespinSlotWinData != null && baseGame.freespinCurOutcomeIndex >= 0)
			{
				// Remaining spins are the won count minus the current outcome index, so 10 won at
				// index 3 shows 7.
				int numfreespins = baseGame.wonFreespinSlotWinData.count - baseGame.freespinCurOutcomeIndex;
				buttonText.text = numfreespins + "";
				buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.FREE_SPINS_GOOD_LUCK) ;
			}
			else
			{
				buttonText.text = "0";
				buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.FREE_SPINS_GOOD_LUCK);
			}

			// Raised every frame while free spinning, not only when the number changes.
			OnNumFreespinsChanged?.Invoke(buttonText.text);
			return;
		}

		// While tumbling, the state switch is skipped. A tap matters only when autospin is on, and
		// then it cancels autospin and locks the button; without autospin the labels are left as
		// they were.
		if (baseGame.isTumbleGame() && baseGame.isTumbling)
		{
			if (baseGame.autoSpin)
			{
				buttonText.text = Localization.GetLocString(global::Localization.STRINGS.AUTO);
				buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.TAP_TO_CANCEL);

				if (!isPointerDown && !shortPressTriggered && Time.time - timePressStarted > minPressTime && Time.time - timePressStarted < autospinPressTime)
				{
					shortPressTriggered = true;

					baseGame.autoSpin = false;

					buttonText.text = "";
					buttonSubText.fontStyle = FontStyles.Bold;
					buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.ALMOST_DONE);
					button.interactable = false;
				}
			}
		}
		else
		{
			switch (baseGame.state)
			{
				default:
					break;
				case SlotState.playingwins:
				case SlotState.ready:
					// A hold is acted on while the pointer is still down, as soon as the elapsed
					// time passes autospinPressTime, and longPressTriggered limits it to once per
					// press; tournament buttons skip this branch.
					if (!IsTournamentSpin && !baseGame.autoSpin && isPointerDown && !longPressTriggered && Time.time - timePressStarted > autospinPressTime)
					{
						longPressTriggered = true;

						// Autospin turns on only when the AUTO_SPIN bit of DisableBitMask is
						// clear; otherwise the hold does nothing further.
						baseGame.autoSpin = (baseGame.DisableBitMask &
						                     global::BaseGame.DISABLED_OBJECTS.AUTO_SPIN) == 0;
						if (IsTournamentSpin)
						{
							baseGame.autoSpin = false;
						}

						if (baseGame.autoSpin)
						{
							buttonText.text = Localization.GetLocString(global::Localization.STRINGS.AUTO);
							buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.TAP_TO_CANCEL);

							Vibrate.Do(vibrateMilleseconds);

							baseGame.onSpinButton();
							OnSpinButtonPressed?.Invoke("autospin");
						}
					}
					else
						if (!isPointerDown && !shortPressTriggered && Time.time - timePressStarted > minPressTime && Time.time - timePressStarted < autospinPressTime)
						{
							// If autospin is running, a tap here only cancels it. Otherwise the
							// tap raises the ad event when ShowAd is set, or spins when the button
							// is interactable; the spin event is raised either way.
							shortPressTriggered = true;

							if (baseGame.autoSpin)
							{
								baseGame.autoSpin = false;
							}
							else
							{
								if (ShowAd)
								{
									OnWatchAdPressed?.Invoke("spin");
								}
								else
								{
									if (button.interactable)
									{
										baseGame.onSpinButton();
									}
									OnSpinButtonPressed?.Invoke("spin");
								}
							}
						}
						else
						{
							// Idle frames refresh the labels, and ShowAd takes precedence over the
							// autospin and spin texts.
							if (ShowAd)
							{
								buttonText.text = "WATCH\nAD & SPIN";
							}
							else if (baseGame.autoSpin)
							{
								buttonText.text = Localization.GetLocString(global::Localization.STRINGS.AUTO);
								buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.TAP_TO_CANCEL);
							}
							else
							{
								buttonText.text = Localization.GetLocString(global::Localization.STRINGS.SPIN);
								if ((baseGame.DisableBitMask & global::BaseGame.DISABLED_OBJECTS.AUTO_SPIN) == 0)
								{
									buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.HOLD_FOR_AUTO_SPIN);
								}
								else
								{
									buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.AUTO_SPIN_DISABLED);
								}
							}

							// Tournament buttons are enabled only while the current tournament has
							// tokens; a missing tournament or missing info disables them.
							if (IsTournamentSpin)
							{
								TournamentInfo info =
									Singleton<ApplicationManager>.Instance.User.Tournament != null
										? Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo(
											Singleton<ApplicationManager>.Instance.Globals.TournamentKey)
										: null;
								if (info != null && info.HasTokens())
								{
									button.interactable = true;
								}
								else
								{
									button.interactable = false;
								}
							}
							else
							{
								button.interactable = true;
							}
						}

					break;
				// These states show ALMOST_DONE and lock the button until the game is back in
				// ready or playingwins.
				case SlotState.snapping:
				case SlotState.dirty:
				case SlotState.bonusgameprompt:
				case SlotState.bonusgamesummary:
					buttonText.text = "";
					buttonSubText.fontStyle = FontStyles.Bold;
					buttonSubText.text = Localization.GetLocString(global::Localization.STRINGS.ALMOST_DONE);
					button.interactable = false;
					break;
				case SlotState.spinning:
					// Stopping is offered only when the STOP_SPIN bit is clear and the game
					// reports it can snap; otherwise the label is blanked and the button disabled.
					if ((baseGame.DisableBitMask & global::BaseGame.DISABLED_OBJECTS.STOP_SPIN) == 0 && baseGame.canSnap)
					{
						button.interactable = true;
						buttonText.text = Localization.GetLocString(global::Localization.STRINGS.STOP);
						if (IsTournamentSpin)
						{
							TournamentInfo info =
								Singleton<ApplicationManager>.Instance.User.Tournament != null
									? Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo(
										Singleton<ApplicationManager>.Instance.Globals.TournamentKey)
									: null;
							// A tournament with no tokens left clears autoSpin so that no further
							// automatic spin follows; missing info leaves autoSpin unchanged.
							if (info != null && !info.HasTokens())
							{
								baseGame.autoSpin = false;
							}

						}

						// A tap while spinning both cancels autospin and snaps the reels.
						if (!isPointerDown && !shortPressTriggered && Time.time - timePressStarted > minPressTime && Time.time - timePressStarted < autospinPressTime)
						{
							shortPressTriggered = true;
							baseGame.autoSpin = false;
							baseGame.snap();
							OnSpinButtonPressed?.Invoke("stop");
						}
						else if (baseGame.autoSpin)
						{
							buttonText.text = Localization.GetLocString(global::Localization.STRINGS.AUTO);
						}
					}
					else
					{
						buttonText.text = "";
						button.interactable = false;
					}

					break;
			}
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		// Each press restarts the timer and clears both latches so that Update classifies this
		// press afresh.
		timePressStarted = Time.time;
		isPointerDown = true;
		longPressTriggered = false;
		shortPressTriggered = false;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		isPointerDown = false;
	}
	
	public void OnPointerExit(PointerEventData eventData)
	{
		// The timer restarts on exit, so any later tap check measures from the exit rather than
		// from the original press.
		timePressStarted = Time.time;
		isPointerDown = false;
	}

	public void SpinClick()
	{
		isPointerDown = false;
		shortPressTriggered = false;
		// Backdating the start by 0.5 s makes the next Update see about 0.5 s elapsed, which is
		// inside the default tap window of 0.01 to 2, so the click is handled as a tap.
		timePressStarted = Time.time - .5f;
	}
}
