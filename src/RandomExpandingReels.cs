using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// RandomExpandingReels - hide the back ground with an otherwide unseen cage. 
/// 
/// </summary>
public class RandomExpandingReels : MonoBehaviour {
	public GameObject cage;						// cage assigned in editor

	public float rowHeight       = 2.4f;      // accurate enough to look good in fade in preview, make it smaller to move reels apart, larger to close a gap that appears
	public int numStartingRows   = 3;
	public int maxRows           = 6;
	
	private AutoResize ar;
	private GameObject cageBackground;          // fetched in Start from AutoResize calibration object
	private SpriteRenderer cageR;		        // can be fetched in Start
	public static event Action<string> OnExpandReels;
	private Slot slot;
	private int reelHeight;
	private bool autoDemo = false;
	private float nextMoveTime;
	
	void Start()
	{
		reelHeight = numStartingRows;
		slot = GetComponent<Slot>();
		if(slot == null)
		{
			Debug.Log("  RandomExpandingReels Start slot=null!");
		}
	}
	
	// refactored out of Start() because scene does OnDisable/OnEnable (in steps sort of) but never touches Start again!
	void OnEnable()
	{
		if(cage != null)
		{
			ar = cage.GetComponent<AutoResize>();
		}
		else
		{
			Debug.Log(" WARNING! RandomExpandingReels OnEnable cage=null!");
		}
		
		// fetch the cage calibration object which points to the only visible sprite renderer
		if(ar != null)
		{
			cageBackground = ar.calibrationObject;
		}
		else
		{
			Debug.Log(" WARNING! RandomExpandingReels OnEnable ar=null!");
		}
		
		// fetch the SpriteRenderer for this sprite background, cage object has no sprite renderer!
		if(cageBackground != null)
		{
			cageR = cageBackground.GetComponent<SpriteRenderer>();
			if(cageR != null)
			{
				// Tiled mode lets the size change stretch the background rather than scale the
				// sprite.
				cageR.drawMode = SpriteDrawMode.Tiled;
				cageR.tileMode = SpriteTileMode.Continuous;
			}
		}
		else
		{
			Debug.Log(" WARNING! RandomExpandingReels OnEnable cageBackground=null!");
		}

		MachineSpecialEffects.OnExpandReelsMachineSpecialEffectsComplete += OnExpandReelsMachineSpecialEffectsComplete;
	}

	void OnDisable()
	{
		MachineSpecialEffects.OnExpandReelsMachineSpecialEffectsComplete -= OnExpandReelsMachineSpecialEffectsComplete;
	}
	
	void Update()
	{
		// DEBUG - auto demo
		if(autoDemo && enabled)
		{
			if(Time.time > nextMoveTime)
			{
				int rows = reelHeight == numStartingRows ? maxRows : numStartingRows;
				setReelHeight(rows);
				nextMoveTime = Time.time+3;
			}
		}
	}

	/// <summary>
	/// Returns the tween duration in seconds, or 0 when nothing changes, when the renderer is
	/// missing, or when a listener takes over. With a listener present, the resize waits until the
	/// special effects report they are done.
	/// </summary>
	public float setReelHeight(int hgt)
	{
		if(reelHeight == hgt)
		{
			// no change required...
			return 0.0f;
		}
		if(cageR == null)
		{
			Debug.Log(" WARNING! RandomExpandingReels setReelHeight cageR=null!");
			return 0.0f;
		}
		if(cageBackground == null)
		{
			Debug.Log(" WARNING! RandomExpandingReels setReelHeight cageBackground=null!");
			return 0.0f;
		}

		if(OnExpandReels != null)
		{
			OnExpandReels(hgt.ToString());
			return 0.0f;
		}
		
		return doSetReelHeight(hgt);
	}

	private void OnExpandReelsMachineSpecialEffectsComplete(string hgt)
	{
		int reelHeight = int.Parse(hgt);
		doSetReelHeight(reelHeight);
	}
	
	private float doSetReelHeight(int hgt)
	{
		float dh          = rowHeight;
		float iniy        = cageR.sprite.bounds.size.y;
		float iniHeight   = reelHeight; 
		float destHeight  = hgt; 
		// Duration is half a second per row changed, e.g. going from 3 to 6 rows takes 1.5 s.
		float deltaHeight = Mathf.Abs((hgt - reelHeight) * 0.5f);
		float startingPositionY = cage.transform.position.y;		

		// x runs from the current row count to hgt; each row beyond numStartingRows adds rowHeight
		// to the sprite height.
		DOTween.To(x => {
			// reel size in rows, 3 rows is [0.0f] 4 is [0.5f], 5 is [1.0f], 6 is [1.5f], so this offsets the difference from 3 rows
			float rowSizeOffsetY = (dh * (x - numStartingRows));
		
			// resize the cage's background sprite by this exact amount
			cageR.size = new Vector2(cageR.size.x, (iniy + rowSizeOffsetY));

			// move the cage at the half rate to keep the 3rd row from expanding and moving...
			float newPositionY  = (startingPositionY+((rowSizeOffsetY/2)*cage.transform.localScale.y));
			cage.transform.localPosition = new Vector3(cageBackground.transform.localPosition.x, newPositionY, 0.0f);
						
		}, iniHeight, destHeight, deltaHeight).SetEase(Ease.OutExpo).OnComplete(()=>{
			OnReelsDoneExpanding(hgt);
		});


		return deltaHeight;
	}

	/// <summary>
	/// reelHeight changes only when the tween finishes, so setReelHeight's no-change check compares
	/// against the last completed height.
	/// </summary>
	private void OnReelsDoneExpanding(int hgt)
	{
		this.reelHeight = hgt;
	}
}
