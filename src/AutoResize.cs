/*
 * Fits a slot machine's cage (the object carrying this component) and its child machine into the
 * current screen, then keeps the reel layout and symbol clipping in step with that fit. Resize
 * turns orientation-specific margins, given in 2560x1440 reference units, into world units, scales
 * the cage to the space left over, places it, and derives a screen-pixel clip rectangle and the
 * machine's scale and position from the result. LateUpdate runs Resize again whenever the screen
 * size or the cage sprite size changes, then rebuilds reel geometry and pushes the clip to the
 * shaders. It also drives a three-part slide-off and slide-on animation (cage, machine and clip
 * height) requested through public flags. Resize2 computes the same layout into a ResizeOutput
 * without moving any transform.
 */
using System;
using UnityEngine;
using DG.Tweening;
using CommonExtensions;

/// <summary>
/// AutoResize scales and positions the machine cage and the machine so they fit the screen
/// for the current resolution and orientation.
/// </summary>
public class AutoResize : MonoBehaviour {

	/// <summary>
	/// Its SpriteRenderer size is the unscaled cage width and height that every layout calculation
	/// divides by, so a zero size would give infinite scales.
	/// </summary>
	public GameObject calibrationObject;

	// margins are always relative to reference height/width (which are 2560/1440)
	// regardless of platform
	[Tooltip("Margin relative to reference height (2560)")]
	public float topMarginPortrait = 250;
	[Tooltip("Margin relative to reference height (2560)")]
	public float bottomMarginPortrait = 300;
	[Tooltip("Margin relative to reference height (1440)")]
	public float bottomMarginLandscape = 185;
	[Tooltip("Margin relative to reference height (1440)")]
	public float topMarginLandscape;
	[Tooltip("Margin relative to reference width (2560)")]
	public float leftMarginLandscape;
	[Tooltip("Margin relative to reference width (2560)")]
	public float rightMarginLandscape;

	/// <summary>
	/// Frame insets, relative to 1440, trimmed from each side of the clip rectangle; frameHeight
	/// also shrinks the usable cage height in the reel layout by 2*frameHeight/100 world units.
	/// </summary>
	public float frameWidth = 40;
	public float frameHeight = 40;
	/// <summary>
	/// Clip rectangle in screen pixels, written by Resize and Resize2 and copied to Slot.clipRect
	/// and to the clipped shader; clipH alone is tweened during slides.
	/// </summary>
	private float clipX;
	private float clipY;
	private float clipW = Screen.width;
	private float clipH = Screen.height;
	/// <summary>
	/// Shared by Resize and Resize2; when keepAspect is true, x and y are always equal.
	/// </summary>
	private Vector3 reScale = new Vector3(1,1,1);
	/// <summary>
	/// Compared every LateUpdate against Screen to detect a resolution or orientation change.
	/// </summary>
	private int oldScreenWidth = -1;
	private int oldScreenHeight = -1;

	public GameObject machine;
	// all magicXY are calibration factors
	// used as a reference for xy machine position
	public float magicX = 0.07f;
	public float magicY = -1.28f;
	/// <summary>
	/// Cage width in world units at which the machine scale comes out as 1; the tournament top
	/// margin also uses it.
	/// </summary>
	private float calibWidth = 14.592f;
	public float portraitOffsetX;
	public float portraitOffsetY;
	public float landscapeOffsetX;
	public float landscapeOffsetY;
	/// <summary>
	/// Both slides effectively last this long, because slide-off derives its speed from it.
	/// </summary>
	public float slideOnTime = 0.75f;		// in seconds

	private BaseGame _baseGame;
	private Constants.ORIENTATION orientation;
	private SpriteRenderer cageBgSr;
	private float oldCageWidth;
	private float oldCageHeight;

	private GameObject reelOverlay;
	private MachineTopper machineTopper;

	/// <summary>
	/// Requests set from outside; LateUpdate clears each one when it handles it.
	/// </summary>
	public bool requestSlideOff;
	public bool requestSlideOn;
	/// <summary>
	/// Targets for slide-on, saved when a slide-off starts and refreshed by every Resize.
	/// </summary>
	public Vector3 oldTransformPosition;
	public Vector3 oldMachinePosition;

	/// <summary>
	/// One flag per slide tween; IsSlidOff flips only once all three tweens have finished.
	/// </summary>
	private bool transformIsSliding;
	private bool machineTransformIsSliding;
	private bool clipIsSliding;
	public bool IsSlidOff;

	/// <summary>
	/// Layout produced by Resize2 so a caller can apply or animate it instead of having it applied
	/// at once.
	/// </summary>
	public class ResizeOutput
	{
		public Vector3 transformPosition;
		public Vector3 machineLocalPosition;
		public Vector3 transformLocalScale = new Vector3 (1, 1, 1);
		public Vector3 machineLocalScale = new Vector3 (1, 1, 1);
		public Rect clip;
	}

	/// <summary>
	/// Clip height to return to on slide-on, since clipH itself is tweened down while sliding off.
	/// </summary>
	public float oldClipH;

	/// <summary>
	/// Returns a new Rect holding the last computed clip values; it reflects Resize2 calls as well,
	/// since both write the same fields.
	/// </summary>
	public Rect GetClipRect()
	{
		var rect = new Rect ();
		rect.x = clipX;
		rect.y = clipY;
		rect.width = clipW;
		rect.height = clipH;
		return rect;
	}

	/// <summary>
	/// Components are fetched before Resize because it reads cageBgSr; the topper height is still
	/// counted, since getTopperHeight looks up the topper itself rather than using machineTopper.
	/// </summary>
	void Awake() {
		_baseGame = machine.GetComponent<BaseGame>();
		cageBgSr = calibrationObject.GetComponent<SpriteRenderer>();
		Resize(true);
		oldScreenWidth = Screen.width;
		oldScreenHeight = Screen.height;
		oldCageWidth = cageBgSr.size.x;
		oldCageHeight = cageBgSr.size.y;
		machineTopper = _baseGame.GetComponent<MachineTopper>();
	}

	/// <summary>
	/// Runs after Update so a size change seen this frame is laid out before rendering; the screen
	/// check also raises an OrientationChangedEvent and refreshes the topper.
	/// </summary>
	void LateUpdate() {
		if (Screen.width != oldScreenWidth || Screen.height != oldScreenHeight) {
			Resize(true);
			UpdateReelsInverseScale();
			// To get reel symbols clipped properly
			UpdateClipRectOnActiveSlot();
			ResetSlotWins();
			OrientationChangedEvent evt = new OrientationChangedEvent (this, orientation);
			ApplicationManager.Instance.EvtQueue.Enqueue (evt);
			checkTopper();
			oldScreenWidth = Screen.width;
			oldScreenHeight = Screen.height;
		}
		// While slid off, cage size changes are ignored and the size baseline stays unchanged, so
		// a change is picked up after sliding back on.
		if (IsSlidOff == false) {
			if (cageBgSr.size.x != oldCageWidth || cageBgSr.size.y != oldCageHeight) {
				Resize(true);
				UpdateReelsInverseScale();
				UpdateClipRectOnActiveSlot();
				oldCageWidth = cageBgSr.size.x;
				oldCageHeight = cageBgSr.size.y;
			}
		}

		// A slide-off starts only when none of the three tweens is running, so a request made
		// mid-slide stays pending until the last tween finishes.
		if (requestSlideOff == true &&
		    anythingIsSliding == false &&
		    IsSlidOff == false) {
			// about to slide off, set up flags while
			// sliding off needs to be performed
			transformIsSliding = true;
			machineTransformIsSliding = true;
			clipIsSliding = true;

			oldTransformPosition = transform.position;
			oldMachinePosition = machine.transform.position;
			// slide distance is the full orthographic height of the camera
			float orthographicSize = Camera.main.orthographicSize * 2;
			float newY = transform.position.y - orthographicSize;
			float newMachineY = machine.transform.position.y - orthographicSize;
			//move screen off
			float slideOffTime = orthographicSize / slideOnTime;
			float duration = (float)Math.Abs((newY-transform.position.y)/slideOffTime);
			float machineDuration = (float)Math.Abs((newMachineY-machine.transform.position.y)/slideOffTime);
			transform.DOMoveY(newY, duration).OnComplete(OnTransformSlidOff).SetRelative(false).SetEase(Ease.Linear);
			machine.transform.DOMoveY(newMachineY, machineDuration).OnComplete(OnMachineTransformSlidOff).SetRelative(false).SetEase(Ease.Linear);
			//save old clip height, so slide on could be performed
			oldClipH = clipH;
			float tmpClipH = clipH;

			// reCalculate the proper clip from the final new Y value the machine will be in
			Vector3 worldPos = Camera.main.ScreenToWorldPoint (new Vector3 (0, clipH, 0));
			float newWorldY = worldPos.y - orthographicSize;
			float clipDuration = (float) Math.Abs ((newWorldY - worldPos.y) / slideOffTime);
			// Screen y of the clip top after it has moved down by the slide distance; clipH is
			// tweened from its current value to this.
			float newClipYscreenSpace = Camera.main.WorldToScreenPoint (new Vector3 (0, newWorldY, 0)).y;

			// Every tween step pushes the new clip to the shader and resets wins so highlighted
			// symbols are redrawn with it.
			DOTween.To (value => {
				clipH = value;
				UpdateClipRectOnActiveSlot();
				ResetSlotWins();
			}, tmpClipH, newClipYscreenSpace, clipDuration).OnComplete(OnClipSlidOff).SetRelative(false).SetEase(Ease.Linear);
			requestSlideOff = false;
		}
		else if (requestSlideOff == true &&
		           IsSlidOff == true) {
			// A slide-off requested while already slid off is simply dropped.
			requestSlideOff = false;
		} else if (requestSlideOn == true) {
			// Set up flags before invoking tweens
			transformIsSliding = true;
			machineTransformIsSliding = true;
			clipIsSliding = true;

			transform.DOMoveY(oldTransformPosition.y, slideOnTime).OnComplete(OnTransformSlidOn).SetRelative(false).SetEase(Ease.Linear);
			machine.transform.DOMoveY(oldMachinePosition.y, slideOnTime).OnComplete(OnMachineTransformSlidOn).SetRelative(false).SetEase(Ease.Linear);

			float tmpClipH = clipH;
			DOTween.To (value => {
				clipH = value;
				UpdateClipRectOnActiveSlot();
				ResetSlotWins();
			}, tmpClipH, oldClipH, slideOnTime).OnComplete(OnClipSlidOn).SetRelative(false).SetEase(Ease.Linear);
			requestSlideOn = false;
		}
	}

	/// <summary>
	/// True while any of the three slide tweens has not reported completion.
	/// </summary>
	public bool anythingIsSliding {
		get {
			return transformIsSliding || machineTransformIsSliding || clipIsSliding;
		}
	}

	// callback handler to tell when tween finishes
	private void OnTransformSlidOff() {
		// Slide-off callbacks can finish in any order; only the last one finds nothing sliding and
		// sets IsSlidOff to true.
		transformIsSliding = false;
		IsSlidOff = !anythingIsSliding;
	}

	private void OnMachineTransformSlidOff() {
		machineTransformIsSliding = false;
		IsSlidOff = !anythingIsSliding;
	}

	private void OnTransformSlidOn() {
		// Slide-on callbacks set IsSlidOff to false once the last of the three finishes.
		transformIsSliding = false;
		IsSlidOff = anythingIsSliding;
	}

	private void OnMachineTransformSlidOn() {
		machineTransformIsSliding = false;
		IsSlidOff = anythingIsSliding;
	}

	private void OnClipSlidOff() {
		clipIsSliding = false;
		IsSlidOff = !anythingIsSliding;
	}

	private void OnClipSlidOn() {
		clipIsSliding = false;
		IsSlidOff = anythingIsSliding;
	}

	/// <summary>
	/// Public relayout for callers that know the screen changed; besides the LateUpdate steps it
	/// refreshes the topper first and creates the reel overlay.
	/// </summary>
	public void OnScreenChanged() {
		checkTopper ();
		Resize(true);
		UpdateReelsInverseScale();
		UpdateClipRectOnActiveSlot();
		ResetSlotWins();
		OrientationChangedEvent evt = new OrientationChangedEvent (this, orientation);
		ApplicationManager.Instance.EvtQueue.Enqueue (evt);
		// The overlay is created once and kept in reelOverlay, so later calls skip this block.
		if (reelOverlay == null && _baseGame != null && _baseGame.reelOverlayPrefab != null) {
			Debug.Log (" AutoResize OnScreenChanged Instantiating reeloverlay");
			reelOverlay = (GameObject)Instantiate(_baseGame.reelOverlayPrefab, transform);
			reelOverlay.ReapplyShaders ();
			PinkGlowFollow pinkGlow = reelOverlay.gameObject.GetComponent<PinkGlowFollow> ();
			if (pinkGlow != null) {
				pinkGlow.reelBgToFollow = calibrationObject;
			}
			reelOverlay.SetActive (true);
		}
	}

	/// <summary>
	/// Repositions the topper relative to the cage only when a topper exists and is enabled.
	/// </summary>
	private void checkTopper() {
		if (machineTopper != null && machineTopper.enabled) {
			machineTopper.showTopper (transform);
		}
	}

	/// <summary>
	/// Returns the topper height in reference units (1440 landscape, 2560 portrait), or 0 when
	/// there is no enabled topper.
	/// </summary>
	private float getTopperHeight(Constants.ORIENTATION orientation) {
		float height = 0;
		if (_baseGame != null && _baseGame.GetComponent<MachineTopper>() != null) {
			MachineTopper topper = _baseGame.GetComponent<MachineTopper>();
			if (topper.enabled) {
				height = topper.getTopperHeight (orientation);
			}
		}
		return height;
	}

	private void ResetSlotWins() {
		machine.GetComponent<SlotWins>().reset();
	}

	/// <summary>
	/// Gives each reel the inverse of the slot's scale so reels keep their own scale, then
	/// re-measures symbols, re-places the reels and resets each symbol's scale and position.
	/// </summary>
	private void UpdateReelsInverseScale() {
		Slot currSlot = machine.GetComponent<Slot>();

		if (currSlot) {
			Vector3 scale = currSlot.transform.localScale;
			// Example: a slot scale of 0.8 gives reels 1.25, so 0.8 * 1.25 cancels to 1.
			scale.x = 1f/(scale.x);
			scale.y = 1f/(scale.y);

			for (int i = 0; i < currSlot.numberOfReels; i++) {
				if (currSlot.reels.ContainsKey (i)) {
					SlotReel reel = currSlot.reels [i];
					reel.transform.localScale = scale;
					SetReelSymbolHeightWidth (currSlot, reel);
					SlotReelOnEnable (currSlot, reel);

					for (int symb = 0; symb < reel.symbols.Count; symb++) {
						GameObject currSymbol = reel.symbols [symb];
						SlotSymbol ss = currSymbol.SafeComponent(typeof(SlotSymbol)) as SlotSymbol;

						Vector3 origScale = currSlot.symbolPrefabs [ss.symbolIndex].transform.localScale;
						// A symbol's scale is its prefab scale times the slot scale, so symbols
						// track the machine size.
						currSymbol.transform.localScale = Vector3.Scale (origScale, currSlot.transform.localScale);

						// Symbols get slot indexes in reverse order: with reelHeight 3 and
						// numEdgeSymbols 1, symbol 0 gets index 3 and symbol 3 gets index 0.
						SlotReelCreateSymbol(currSlot, reel, currSymbol, currSlot.reelHeight + currSlot.numEdgeSymbols - 1 - symb);
					}
					// while tweens are playing, force the reel to reposition its symbols
					if (DOTween.TotalPlayingTweens() > 0) {
						reel.requestRepositionSymbols = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Measures a temporary copy of the first symbol prefab, scaled by the reel parent's scale, and
	/// stores its size on the reel for spacing.
	/// </summary>
	private void SetReelSymbolHeightWidth (Slot slot, SlotReel reel) {

		// We'll calc the heights and space the reels evenly
		GameObject sym1 = (GameObject)GameObject.Instantiate(slot.symbolPrefabs[0]);
		sym1.transform.localScale = Vector3.Scale(sym1.transform.localScale, reel.transform.parent.transform.localScale);

		if (sym1.GetComponent<SpriteRenderer>()) {
			Vector3 spb = sym1.GetComponent<SpriteRenderer>().sprite.bounds.size;
			reel.symbolHeight = spb.y * sym1.transform.localScale.y;
			reel.symbolWidth = spb.x * sym1.transform.localScale.x;
		}
		else if (sym1.GetComponent<MeshFilter>()) {
			reel.symbolHeight = sym1.GetComponent<MeshFilter>().mesh.bounds.size.y * (float)(slot.transform.localScale.y);
			reel.symbolWidth = sym1.GetComponent<MeshFilter>().mesh.bounds.size.x * (float)(slot.transform.localScale.y);
		}
		else {
			Logger.Error("ERROR: One of your symbol prefabs is missing a SpriteRenderer or MeshFilter.", "SetReelSymbolHeightWidth", "/Users/builduser/workspace/LuckyCashAndroidHD/lucky-cash/Assets/Scripts/Slots/AutoResize.cs");
		}
		// Unity destroys the copy at the end of the frame, after its size has been read.
		UnityEngine.GameObject.Destroy (sym1);
	}

	/// <summary>
	/// Centres the reels horizontally and computes the vertical offset from the cage height left
	/// over after the frame inset and the visible symbols.
	/// </summary>
	private void SlotReelOnEnable(Slot slot, SlotReel reel) {

		reel.reelPadding = reel.symbolWidth*(slot.horizontalReelPaddingPercent/100f);
		reel.symbolPadding = reel.symbolHeight*(slot.verticalSymbolPaddingPercent/100f);
		float hHeight = (float)slot.reelHeight / 2f;
		float wHeight = (float)slot.numberOfReels / 2f;

		float fsPad = (frameHeight+frameHeight)/100f;
		
		// Half the vertical space left in the scaled cage after removing the frame inset and
		// reelHeight symbols.
		float drumSpace = ((this.cageBgSr.size.y-(fsPad))*this.gameObject.transform.localScale.y - ((float)slot.reelHeight * reel.symbolHeight)) / 2f;
		
		reel.heightOffset = drumSpace - reel.transform.parent.transform.position.y - reel.symbolHeight/2 + reel.symbolHeight*hHeight + (reel.symbolPadding * hHeight);
		reel.widthOffset = -reel.transform.parent.transform.position.x - reel.symbolWidth/2 + reel.symbolWidth*wHeight + (reel.reelPadding * wHeight);
		
		// Each reel steps right by one symbol width plus padding; reelIndex 1 sits at
		// -widthOffset.
		reel.transform.position = new Vector3(-reel.widthOffset + reel.symbolWidth*(reel.reelIndex-1) + reel.reelPadding*(reel.reelIndex-1),
		                                      reel.transform.position.y,
		                                      reel.transform.position.z);
	}

	private void SlotReelCreateSymbol(Slot slot, SlotReel reel, GameObject symb, int slotIndex) {
		SlotReel.SetSymbolPosition (symb, reel, slot, slotIndex);
	}


	/// <summary>
	/// Writes the clip values into the first material using the Sprites/Clipped shader found on a
	/// win symbol, then stops; because sharedMaterials is used, every renderer sharing that
	/// material picks up the change.
	/// </summary>
	private void UpdateClipRectOnActiveSlot() {
		bool foundClip = false;
		Slot slot = machine.GetComponent<Slot> ();

		if (slot) {
			for (int i = 0; i < slot.numberOfReels; i++) {
				if (slot.reels.ContainsKey (i)) {
					var reel = slot.reels [i];
					for (int j = 0; j < slot.reelHeight; j++) {
						GameObject sym = slot.slotWins.getWinSymbol (reel, j);

						if (sym && !foundClip) {
							var renderers = sym.GetComponentsInChildren<Renderer> ();
							foreach (Renderer ren in renderers) {
								foreach (Material material in ren.sharedMaterials) {
									if (material.shader.name == "Sprites/Clipped") {
										material.SetFloat ("_ClipX", clipX);
										material.SetFloat ("_ClipY", clipY);
										material.SetFloat ("_Width", clipW);
										material.SetFloat ("_Height", clipH);
										foundClip = true;
										return;
									}
								}
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies the layout directly: scales and positions this transform and the machine, updates
	/// the clip fields and Slot.clipRect, and saves slide-on targets.
	/// </summary>
	private void Resize(bool keepAspect = false) {
		float width = (float)cageBgSr.size.x;
		float height = (float)cageBgSr.size.y;
		float orthographicHeight = Camera.main.orthographicSize * 2;
		float orthographicWidth = orthographicHeight / Screen.height * Screen.width;

		float offsetX = 0f;
		float offsetY = 0f;
		float topMargin = 0f;
		float bottomMargin = 0f;

		float machineHeight = orthographicHeight;
		float machineWidth = orthographicWidth;

		float rightMargin = 0f;
		float leftMargin = 0f;
		float topperHeight = 0f;
		// A square screen counts as portrait.
		if (Screen.width > Screen.height) {
			orientation = Constants.ORIENTATION.LANDSCAPE;
			if (ApplicationManager.Instance.User.Tournament != null && ApplicationManager.Instance.User.Tournament.isTournamentMachine(null)) {
				// Tournament machines get extra top margin on narrow screens: with
				// orthographicWidth 13.33 the gap of 1.262 units adds 1.262*0.6667*100 ≈ 84
				// reference units.
				float calibResizeRatio = 100f;
				float topperSizeRatio = 0.6667f;
				float additionalTop = topMarginLandscape;
				float screenWidthDiff = calibWidth - orthographicWidth;
				if (screenWidthDiff > 0) {
					additionalTop += screenWidthDiff*topperSizeRatio*calibResizeRatio;
				}
				topMargin = (additionalTop/1440f)*(float)orthographicHeight;
			} else {
				topMargin = (topMarginLandscape/1440f)*(float)orthographicHeight;
			}
			var adjustedScale = CanvasInitializer.AdjustedScale; // make landscape machine factor into margin based on canvas adjusted scale
			// Bottom margin scales with the canvas adjusted scale so the machine clears the bottom
			// UI bar at any canvas size.
			bottomMargin = bottomMarginLandscape*(float)adjustedScale/1440f*(float)orthographicHeight;
			topperHeight = getTopperHeight(orientation)/1440f*(float)orthographicHeight;
			machineHeight = orthographicHeight - (topMargin + bottomMargin + topperHeight);
			// Side margins exist only in landscape; portrait keeps the full orthographic width.
			leftMargin = (leftMarginLandscape/2560f)*orthographicWidth;
			rightMargin = (rightMarginLandscape/2560f)*orthographicWidth;
			machineWidth = orthographicWidth - (leftMargin + rightMargin);
			offsetX = landscapeOffsetX;
			offsetY = landscapeOffsetY;
		}
		else {
			var adjustedScale = CanvasInitializer.AdjustedScale;
			orientation = Constants.ORIENTATION.PORTRAIT;
			topMargin = (topMarginPortrait/2560f)*(float)orthographicHeight;
			bottomMargin = bottomMarginPortrait*(float)adjustedScale/2560f*orthographicHeight;
			topperHeight = getTopperHeight(orientation)/2560f*(float)orthographicHeight;
			machineHeight = orthographicHeight - (topMargin + bottomMargin + topperHeight);
			offsetX = portraitOffsetX;
			offsetY = portraitOffsetY;
			// in portrait the width is unchanged
		}

		// Calculate scale
		if (keepAspect) {
			// Keeps the smaller fit: a space of 17.78 x 8.7 for a 14 x 8 cage gives ratios 1.27
			// and 1.09, so both axes use 1.09 and the cage fits the height.
			if ((float)machineWidth/width > (float)machineHeight/height) {
				reScale.y = machineHeight/height;
				reScale.x = reScale.y;
			}
			else {
				reScale.x = machineWidth/width;
				reScale.y = reScale.x;
			}
		}
		else {
			reScale.x = machineWidth/width;
			reScale.y = machineHeight/height;
		}
		// Apply scale
		transform.localScale = reScale;

		// AutoResize the position
		Vector3 t = transform.position;
		// Puts the cage's bottom edge bottomMargin above the screen bottom; for example, height 10
		// with margin 1.285 puts the bottom edge at y = -3.715.
		t.y = (float)((0f - orthographicHeight/2f) + bottomMargin + ((height/2f)*reScale.y));
		t.x = (0f + leftMargin - rightMargin);
		transform.position = t;

		// Converts world units to pixels: orthographicWidth*100/rScreenWidth equals Screen.width,
		// so rX is the screen's horizontal centre and rWidth is the cage width in pixels.
		float rScreenWidth = orthographicWidth*100f/Screen.width;
		float rWidth = width*reScale.x*100f/rScreenWidth;
		float rX = 0 + orthographicWidth*100f/rScreenWidth/2;
		float rScreenHeight = orthographicHeight*100f/Screen.height;
		float rHeight = height*reScale.y*100f/rScreenHeight;
		float rY = t.y*100f/rScreenHeight + orthographicHeight*100f/rScreenHeight/2;

		// Example: frameWidth 40 with a 1440 px wide cage insets the clip by 40 px on each side.
		float fw = frameWidth/1440f*rWidth;
		float fh = frameHeight/1440f*rWidth;

		clipX = rX - rWidth/2f + fw;
		clipY = rY - rHeight/2f + fh;
		clipW = rWidth - fw - fw;
		clipH = rHeight - fh - fh;

		// Resize and machine scaling
		// figure out the X-Y-scale ratio based on the original calibration width
		// maintain the width of the cage, relative to original calibration width
		float ratioC = calibWidth/(float)width;
		float ratio = reScale.x/ratioC;

		Vector3 machineScale = machine.transform.localScale;
		machineScale.x = machineScale.y = ratio;
		machine.transform.localScale = machineScale;

		Vector3 machinePosition = machine.transform.localPosition;
		machinePosition.x = magicX * ratio;
		// Machine local position is the calibration offset scaled by ratio plus half the cage's
		// world position.
		machinePosition.y = magicY * ratio + (t.y/2f);

		machinePosition.x += (offsetX * ratio);
		machinePosition.y += (offsetY * ratio);

		machinePosition.x += (t.x/2f);
		machine.transform.localPosition = machinePosition;

		Slot slot = machine.GetComponent<Slot>();
		if (slot){
			// Slot.clipRect mirrors the clip fields so the slot can clip with the new rectangle.
			slot.clipRect.x = clipX;
			slot.clipRect.y = clipY;
			slot.clipRect.width = clipW;
			slot.clipRect.height = clipH;
		}

		// Refreshing the slide-on targets here makes a later slide-on return to the latest layout,
		// not the one from before the resize.
		oldClipH = clipH;
		oldTransformPosition = transform.position;
		oldMachinePosition = machine.transform.position;
	}

	/// <summary>
	/// Computes the same layout as Resize into a ResizeOutput without moving the transforms, though
	/// it still updates orientation, reScale and the clip fields.
	/// </summary>
	public ResizeOutput Resize2(bool keepAspect = false) {
		ResizeOutput output = new ResizeOutput ();

		float width = (float)cageBgSr.size.x; // background dimensions
		float height = (float)cageBgSr.size.y; // background dimensions
		float orthographicHeight = Camera.main.orthographicSize * 2;
		float orthographicWidth = orthographicHeight / Screen.height * Screen.width;

		float offsetX = 0f;
		float offsetY = 0f;
		float topMargin = 0f;
		float bottomMargin = 0f;

		float machineHeight = orthographicHeight;
		float machineWidth = orthographicWidth;

		float rightMargin = 0f;
		float leftMargin = 0f;
		float topperHeight = 0f;
		if (Screen.width > Screen.height) {
			orientation = Constants.ORIENTATION.LANDSCAPE;
			if (ApplicationManager.Instance.User.Tournament != null && ApplicationManager.Instance.User.Tournament.isTournamentMachine(null)) {
				float calibResizeRatio = 100f;
				float topperSizeRatio = 0.6667f;
				float additionalTop = topMarginLandscape;
				float screenWidthDiff = calibWidth - orthographicWidth;
				if (screenWidthDiff > 0) {
					additionalTop += screenWidthDiff*topperSizeRatio*calibResizeRatio;
				}
				topMargin = (additionalTop/1440f)*(float)orthographicHeight;
			} else {
				topMargin = (topMarginLandscape/1440f)*(float)orthographicHeight;
			}
			var adjustedScale = CanvasInitializer.AdjustedScale; // make landscape machine factor into margin based on canvas adjusted scale
			bottomMargin = bottomMarginLandscape*(float)adjustedScale/1440f*(float)orthographicHeight;
			topperHeight = getTopperHeight(orientation)/1440f*(float)orthographicHeight;
			machineHeight = orthographicHeight - (topMargin + bottomMargin + topperHeight);
			leftMargin = (leftMarginLandscape/2560f)*orthographicWidth;
			rightMargin = (rightMarginLandscape/2560f)*orthographicWidth;
			machineWidth = orthographicWidth - (leftMargin + rightMargin);
			offsetX = landscapeOffsetX;
			offsetY = landscapeOffsetY;
		} else {
			var adjustedScale = CanvasInitializer.AdjustedScale;
			orientation = Constants.ORIENTATION.PORTRAIT;
			topMargin = (topMarginPortrait/2560f)*(float)orthographicHeight;
			bottomMargin = bottomMarginPortrait*(float)adjustedScale/2560f*orthographicHeight;
			topperHeight = getTopperHeight(orientation)/2560f*(float)orthographicHeight;
			machineHeight = orthographicHeight - (topMargin + bottomMargin + topperHeight);
			offsetX = portraitOffsetX;
			offsetY = portraitOffsetY;
			// in portrait the width is unchanged
		}

		// Calculate scale
		if (keepAspect) {
			if ((float)machineWidth/width > (float)machineHeight/height) {
				reScale.y = machineHeight/height;
				reScale.x = reScale.y;
			} else {
				reScale.x = machineWidth/width;
				reScale.y = reScale.x;
			}
		} else {
			reScale.x = machineWidth/width;
			reScale.y = machineHeight/height;
		}
		// reScale is a Vector3 struct, so the output holds a copy.
		output.transformLocalScale = reScale;

		// AutoResize the position
		Vector3 t = transform.position;
		t.y = (float)((0f - orthographicHeight/2f) + bottomMargin + ((height/2f)*reScale.y));
		t.x = (0f + leftMargin - rightMargin);
		output.transformPosition = t;

		float rScreenWidth = orthographicWidth*100f/Screen.width;
		float rWidth = width*reScale.x*100f/rScreenWidth;
		float rX = 0 + orthographicWidth*100f/rScreenWidth/2;
		float rScreenHeight = orthographicHeight*100f/Screen.height;
		float rHeight = height*reScale.y*100f/rScreenHeight;
		float rY = t.y*100f/rScreenHeight + orthographicHeight*100f/rScreenHeight/2;

		float fw = frameWidth/1440f*rWidth;
		float fh = frameHeight/1440f*rWidth;

		clipX = rX - rWidth/2f + fw;
		clipY = rY - rHeight/2f + fh;
		clipW = rWidth - fw - fw;
		clipH = rHeight - fh - fh;

		// Resize and machine scaling
		// figure out the X-Y-scale ratio based on the original calibration width
		// maintain the width of the cage, relative to original calibration width
		float ratioC = calibWidth/(float)width;
		float ratio = reScale.x/ratioC;

		Vector3 machineScale = machine.transform.localScale;
		machineScale.x = machineScale.y = ratio;
		output.machineLocalScale = machineScale;

		Vector3 machinePosition = machine.transform.localPosition;
		machinePosition.x = magicX * ratio;
		machinePosition.y = magicY * ratio + (t.y/2f);

		machinePosition.x += (offsetX * ratio);
		machinePosition.y += (offsetY * ratio);

		machinePosition.x += (t.x/2f);
		output.machineLocalPosition = machinePosition;

		// The clip goes into the output only; unlike Resize, Slot.clipRect and the slide-on
		// targets are left unchanged.
		output.clip.x = clipX;
		output.clip.y = clipY;
		output.clip.width = clipW;
		output.clip.height = clipH;

		return output;
	}

}
