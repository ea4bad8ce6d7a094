/*
 * Shows three jackpot amounts (minor, major, grand) as multiples of the current wager, and plays a
 * flying-coins effect for a trigger symbol. Start sets the amounts from the default wager and
 * subscribes to bet-level and reel-land events; bet-level changes tween the shown numbers toward
 * new targets. When a landed reel shows the trigger symbol in its visible rows, a coin object
 * flies to a first target in front of the pot, then to a second one behind it, where it is
 * destroyed and the pot plays a punch sequence. The effect hands control back by calling
 * resumeWins on SlotWins, either when that pot sequence finishes or at once when a needed object
 * is missing.
 */
using UnityEngine;
using System;
using TMPro;
using DG.Tweening;
using CommonExtensions;

public class JackpotTopper : MonoBehaviour
{
	public TextMeshPro portraitMinorLabel;
	public TextMeshPro portraitMinorScore;
	public TextMeshPro portraitGrandLabel;
	public TextMeshPro portraitGrandScore;
	public TextMeshPro portraitMajorLabel;
	public TextMeshPro portraitMajorScore;
	public TextMeshPro landscapeMinorLabel;
	public TextMeshPro landscapeMinorScore;
	public TextMeshPro landscapeGrandLabel;
	public TextMeshPro landscapeGrandScore;
	public TextMeshPro landscapeMajorLabel;
	public TextMeshPro landscapeMajorScore;
	public GameObject flyingCoinsPrefab;
	public GameObject flyingCoinsTarget1Portrait;
	public GameObject flyingCoinsTarget2Portrait;
	public GameObject flyingCoinsTarget1Landscape;
	public GameObject flyingCoinsTarget2Landscape;
	public GameObject flyingCoinsPotPortrait;
	public GameObject flyingCoinsPotLandscape;
	public Ease flyingCoinsEase;
	public float potPunchScaleElasticity;
	public float potRaysPunchRotationElasticity;

	public AudioClip JackpotFlyingCoinsClip;
	public AudioClip JackpotFlyingCoinsIntoBucketClip;

	private GameObject potRays;

	/// <summary>
	/// Each jackpot amount is its multiplier times the wager; with the default wager of 50000,
	/// grand starts at 500 × 50000 = 25,000,000 and minor at 500,000.
	/// </summary>
	public float grandJackpotMultiplier = 500;
	public float majorJackpotMultiplier = 100;
	public float minorJackpotMultiplier = 10;

	/// <summary>
	/// Only symbols whose GameObject name equals this string start the coin effect.
	/// </summary>
	public string flyingCoinsTriggerSymbolName = "WD";
	
	/// <summary>
	/// Each flight leg lasts distance divided by this speed times the source symbol's x scale, so a
	/// distance of 14 at speed 7 and scale 1 takes 2 seconds.
	/// </summary>
	public float flyingCoinsSpeed = 7;

	public Vector3 potPunchScalePunch = new Vector3(0.5f,0.5f,0.5f);
	public float potPunchScaleDuration = 0.5f;
	public int potPunchScaleVibrato = 5;
	public Vector3 potPunchRotationPunch = new Vector3(0,0,10);
	public float potPunchRotationDuration = 0.5f;
	public int potPunchRotationVibrato = 8;
	public float potPunchRotationElasticity = 1;
	public Vector3 potRaysPunchRotationPunch = new Vector3(0,0,200);
	public float potRaysPunchRotationDuration = 1.25f;
	public int potRaysPunchRotationVibrato = 5;
	
	public Vector3 flyingCoinsBucketScale = new Vector3(0.5f, 0.5f, 1.0f);

	/// <summary>
	/// Coin renderers use the in-front order on the leg to the first target and the behind order on
	/// the leg into the pot.
	/// </summary>
	public int BehindPotSortingOrder = 2;
	public int InFrontOfPotSortingOrder = 11;

	public float JackpotFlyingCoinsClipVol = 1;
	public float JackpotFlyingCoinsIntoBucketClipVol = 1;
	
	/// <summary>
	/// Rich-text tags wrapped around every formatted score, giving the digits fixed-width spacing.
	/// </summary>
	public string richText1 = "<mspace=3.5em>";
	public string richText2 = "</mspace>";

	/// <summary>
	/// These long properties read and write the to* target floats, so reading returns the target
	/// rather than the number on screen; Convert.ToInt64 rounds the float.
	/// </summary>
	public long MinorScore
	{
		get { return Convert.ToInt64(toMinorScore); }
		set { toMinorScore = value; }
	}

	public long MajorScore
	{
		get { return Convert.ToInt64(toMajorScore); }
		set { toMajorScore = value; }
	}

	public long GrandScore
	{
		get { return Convert.ToInt64(toGrandScore); }
		set { toGrandScore = value; }
	}

	/// <summary>
	/// to* holds each target amount and at* the amount the last tween finished on, which is where
	/// the next bet-level tween starts counting from.
	/// </summary>
	public float toMinorScore = 0; public float atMinorScore = 0;
	public float toGrandScore = 0; public float atGrandScore = 0;
	public float toMajorScore = 0; public float atMajorScore = 0;

	/// <summary>
	/// Wager used by Start before any bet-level event arrives.
	/// </summary>
	private long currentWager = 50000;

	private GameObject baseGame;
	private Slot slot;
	private SlotWins slotWins;

	public static event Action<string> OnJackpotFlyingCoins;
	public static event Action<string> OnJackpotFlyingCoinsIntoBucket;

	/// <summary>
	/// Non-null while a pot punch is playing; coins that arrive during it do not start another
	/// sequence.
	/// </summary>
	private Sequence potSequence;

	/// <summary>
	/// Written by each new flight and read again in AtTarget1, so the second leg uses the scale of
	/// the most recently launched symbol.
	/// </summary>
	private float goscale = 1.0f;

	private void Start ()
	{
		// Sets targets and displayed amounts together, so no count-up tween runs at startup.
		Initialize(minorJackpotMultiplier * currentWager, majorJackpotMultiplier * currentWager, grandJackpotMultiplier * currentWager);

		BetLevel.OnSetBetLevel += OnSetBetLevel;

		startFlyingCoins();

		// Width greater than height counts as landscape; the same test is repeated at each step to
		// pick the landscape or portrait object.
		GameObject potGo = Screen.width > Screen.height ? flyingCoinsPotLandscape : flyingCoinsPotPortrait;
		if (potGo != null) {
			Transform t = potGo.transform.Find("rays");
			if (t != null) {
				potRays = t.gameObject;
				if (potRays != null) {
					potRays.SetActive(true);
					// The rays are activated but faded here; AtTarget2 fades them back in while
					// the pot punches and OnPotSequenceEnded fades them again.
					potRays.goFadeTo(0.0f,1.0f);
				}
			}
		}
	}

	/// <summary>
	/// Static events keep their subscribers alive, so both handlers must be removed here or they
	/// would keep calling into a destroyed component.
	/// </summary>
	private void OnDestroy ()
	{
		destroyFlyingCoins();
		BetLevel.OnSetBetLevel -= OnSetBetLevel;
	}

	/// <summary>
	/// Targets change at once, while three one-second tweens count each display from its at* value
	/// to the new amount, e.g. a wager going from 50000 to 100000 counts grand from 25,000,000 to
	/// 50,000,000. at* is updated only on completion, so a bet change mid-tween restarts from the
	/// last completed amount.
	/// </summary>
	private void OnSetBetLevel (long num)
	{
		currentWager = num;
		toMinorScore = minorJackpotMultiplier * currentWager;
		toMajorScore = majorJackpotMultiplier * currentWager;
		toGrandScore = grandJackpotMultiplier * currentWager;

		CommonExtensions.CommonExtensions.To(x => showScore((float)x, portraitGrandScore, landscapeGrandScore), atGrandScore, grandJackpotMultiplier * currentWager, 1f).OnComplete(() => {
			atGrandScore = grandJackpotMultiplier * currentWager;
		});
		CommonExtensions.CommonExtensions.To(x => showScore((float)x, portraitMajorScore, landscapeMajorScore), atMajorScore, majorJackpotMultiplier * currentWager, 1f).OnComplete(() => {
			atMajorScore = majorJackpotMultiplier * currentWager;
		});
		CommonExtensions.CommonExtensions.To(x => showScore((float)x, portraitMinorScore, landscapeMinorScore), atMinorScore, minorJackpotMultiplier * currentWager, 1f).OnComplete(() => {
			atMinorScore = minorJackpotMultiplier * currentWager;
		});
	}

	private void Initialize (float minor, float major, float grand)
	{
		toMinorScore = atMinorScore = minor;
		toMajorScore = atMajorScore = major;
		toGrandScore = atGrandScore = grand;
	}

	/// <summary>
	/// Writes the same formatted text to both orientation labels; a null label is skipped.
	/// </summary>
	private void showScore (float s, TMP_Text pt, TMP_Text lt)
	{
		string txt = richText1 + Localization.GetFormattedNumber(Convert.ToInt64(s)) + richText2;
		if (pt != null)
		{
			pt.text = txt;
		}
		if (lt != null)
		{
			lt.text = txt;
		}
	}

	/// <summary>
	/// slot and slotWins are cached from the SlotsBaseGame object here and used by the later
	/// reel-land and flight handlers, so this must run before any reel lands.
	/// </summary>
	private void startFlyingCoins()
	{
		baseGame = Common.SafeFind("SlotsBaseGame");
		slot = baseGame.GetComponent<Slot>();
		slotWins = baseGame.GetComponent<SlotWins>();

		SlotWins.OnSymbolPlayWinningAnim += OnSymbolPlayWinningAnim;
		Slot.OnReelLand += OnReelLand;
	}

	private void destroyFlyingCoins()
	{
		SlotWins.OnSymbolPlayWinningAnim -= OnSymbolPlayWinningAnim;
		Slot.OnReelLand -= OnReelLand;
	}
	
	/// <summary>
	/// reelIndex is treated as 1-based. Only the first reelHeight entries of reel.symbols are
	/// checked, and only when the reel holds more symbols than that; each match schedules its own
	/// flight after 0.5 seconds, so two trigger symbols on one reel launch two coin objects.
	/// </summary>
	private void OnReelLand(int reelIndex)
	{
		SlotReel reel = slot.reels[reelIndex - 1];
		if(reel != null && reel.symbols.Count > slot.reelHeight)
		{ 
			for(int i = 0; i < slot.reelHeight; i++)
			{
				GameObject symb = reel.symbols[i];
				if(symb != null)
				{
					if(symb.name == flyingCoinsTriggerSymbolName)
					{
						DOVirtual.DelayedCall(0.5f, () => {
							flyCoinsFromSymbol(symb.name, symb);
						});
					}
				}
			}
		}
	}

	private void OnSymbolPlayWinningAnim(string key, GameObject symb)
	{
	}

	/// <summary>
	/// Spawns a coin object at the symbol's world position under this component and tweens it to
	/// the first target, growing toward the pot's scale over the same duration. A tick count is
	/// appended to its name, giving each flight a distinct name for OnJackpotFlyingCoins listeners.
	/// If the key check, the instance or the target fails, resumeWins is called at once instead of
	/// after the pot sequence.
	/// </summary>
	private void flyCoinsFromSymbol(string key, GameObject symb)
	{
		if ((symb != null) && (key == flyingCoinsTriggerSymbolName))
		{
			GameObject flyingCoinsGO = Instantiate(flyingCoinsPrefab, Vector3.zero, Quaternion.identity);
			if (flyingCoinsGO != null)
			{
				flyingCoinsGO.ReapplyShaders();
				flyingCoinsGO.transform.SetParent(gameObject.transform);
				flyingCoinsGO.transform.position = symb.transform.position;
				flyingCoinsGO.transform.localScale = Vector3.one;
				flyingCoinsGO.SetActive(true);
				flyingCoinsGO.name = flyingCoinsGO.name + DateTime.Now.Ticks.ToString();
				goscale = symb.transform.localScale.x;

				GameObject target1 = (Screen.width > Screen.height) ? flyingCoinsTarget1Landscape : flyingCoinsTarget1Portrait;
				if (target1 != null)
				{
					float distance = Vector3.Distance(target1.transform.position, flyingCoinsGO.transform.position);
					float speed = flyingCoinsSpeed * goscale;
					float duration = distance / speed;
					Ease ease = flyingCoinsEase;

					Renderer[] myRenderers = flyingCoinsGO.GetComponentsInChildren<Renderer>(true);
					foreach (Renderer r in myRenderers)
					{
						r.sortingOrder = InFrontOfPotSortingOrder;
					}
					flyingCoinsGO.transform
						.DOMove(target1.transform.position, duration, false)
						.SetRelative(false)
						.SetEase(ease)
						.OnComplete(() =>
						{
							AtTarget1(flyingCoinsGO);
						});
					// This scale tween shares the move's duration, so the coins reach the pot's
					// scale as they arrive at the first target.
					Vector3 potScale = Screen.width > Screen.height ? flyingCoinsPotLandscape.transform.localScale : flyingCoinsPotPortrait.transform.localScale;
					flyingCoinsGO.transform.DOScale(potScale, duration);

					Singleton<AudioManager>.Instance.PlaySFX(JackpotFlyingCoinsClip, JackpotFlyingCoinsClipVol);
					if (OnJackpotFlyingCoins != null) { OnJackpotFlyingCoins(flyingCoinsGO.name); }
				}
				else
				{
					Debug.Log (" _JackpotTopper.flyCoinsFromSymbol flyingCoinsGO was null!");
					slotWins.resumeWins ();
				}
			}
			else
			{
				slotWins.resumeWins ();
			}
		}
		else
		{
			Debug.Log(" _JackpotTopper.flyCoinsFromSymbol mismatch!");
			slotWins.resumeWins();
		}
	}

	/// <summary>
	/// Second leg: renderers drop to the behind-pot order and the object moves to the second target
	/// while shrinking to flyingCoinsBucketScale, with the same speed rule as the first leg;
	/// AtTarget2 runs on completion.
	/// </summary>
	private void AtTarget1(GameObject go)
	{
		GameObject target2 = (Screen.width > Screen.height) ? flyingCoinsTarget2Landscape : flyingCoinsTarget2Portrait;
		if (target2 != null)
		{
			float distance = Vector3.Distance(target2.transform.position, go.transform.position);
			float speed = flyingCoinsSpeed * goscale;
			float duration = distance / speed;
			Ease ease = flyingCoinsEase;

			Renderer[] myRenderers = go.GetComponentsInChildren<Renderer>(true);
			foreach(Renderer r in myRenderers)
			{
				r.sortingOrder = BehindPotSortingOrder;
			}

			go.transform
				.DOMove (target2.transform.position, duration, false)
				.SetRelative (false)
				.SetEase (ease)
				.OnComplete (() => AtTarget2(go));
			go.transform.DOScale(flyingCoinsBucketScale, duration);
		}
		else
		{
			Debug.Log(" _JackpotTopper.AtTarget1 target2 was null!");
			slotWins.resumeWins();
		}
	}

	/// <summary>
	/// Plays the bucket sound, raises OnJackpotFlyingCoinsIntoBucket with the coin object's name,
	/// then destroys it. A punch starts only if none is playing: scale, rotation and rays punches
	/// are all inserted at time 0 so they run together, followed by a 0.1 second interval and
	/// OnPotSequenceEnded.
	/// </summary>
	private void AtTarget2(GameObject go)
	{
		Singleton<AudioManager>.Instance.PlaySFX(JackpotFlyingCoinsIntoBucketClip, JackpotFlyingCoinsIntoBucketClipVol);

		if (OnJackpotFlyingCoinsIntoBucket != null) { OnJackpotFlyingCoinsIntoBucket(go.name); }

		Destroy(go);

		if (potSequence == null) {
			GameObject potGo = Screen.width > Screen.height ? flyingCoinsPotLandscape : flyingCoinsPotPortrait;
			if (potGo != null) {
				potSequence = DOTween.Sequence();
				potSequence.Insert(0, potGo.transform.DOPunchScale(potPunchScalePunch, potPunchScaleDuration, potPunchScaleVibrato, potPunchScaleElasticity));
				potSequence.Insert(0, potGo.transform.DOPunchRotation(potPunchRotationPunch, potPunchRotationDuration, potPunchRotationVibrato, potPunchRotationElasticity));

				Transform raysTransform = (potRays != null) ? potRays.transform : null;
				if (raysTransform != null) {
					potRays.goFadeTo(1.0f, 0.1f);
					potSequence.Insert(0, raysTransform.DOPunchRotation(potRaysPunchRotationPunch, potRaysPunchRotationDuration, potRaysPunchRotationVibrato,
						potRaysPunchRotationElasticity));
				}
				else
				{
					Debug.Log(" _JackpotTopper.AtTarget2 raysTransform was null!");
				}
				potSequence.AppendInterval(0.1f);
				potSequence.AppendCallback(OnPotSequenceEnded);
			}
			else
			{
				Debug.Log(" _JackpotTopper.AtTarget2 pot was null!");
				slotWins.resumeWins ();
			}
		}
	}

	/// <summary>
	/// Clearing potSequence lets the next arriving coins punch the pot again.
	/// </summary>
	private void OnPotSequenceEnded ()
	{
		potSequence = null;
		slotWins.resumeWins();
		if (potRays != null) {
			potRays.goFadeTo(0.0f,1.0f);
		}
	}
}
