using UnityEngine;

/// <summary>
/// Runs in edit mode too, so the glow follows reel background resizes in the editor as well.
/// </summary>
[ExecuteInEditMode]
public class PinkGlowFollow : MonoBehaviour
{
	public GameObject reelBgToFollow;				// this is the reelbg that we want to follow along the size
	private SpriteRenderer followSr;				// reelbg gets decoded into spriteRenderer in Start
	public Vector2 delta = new Vector2(0.42f, 0.42f);
	private SpriteRenderer glowSr;					// also decoded in Start
	/// <summary>
	/// State machine: 0 = idle and watching for a size change, 1 = fade in over 0.4 s, 2 = fade out
	/// over 0.6 s.
	/// </summary>
	private int step;
	private float alpha;
	private float startFadeTime;
	private float lastAlpha = 1.0f;
	private float oldFollowSrSizeY;

	void Start()
	{
		followSr = null;
		if(reelBgToFollow != null)
		{
			// HACK - assume it has a sprite renderer...
			followSr = reelBgToFollow.GetComponent<SpriteRenderer>();
		}

		glowSr = gameObject.GetComponent<SpriteRenderer>();

		step = 0;
	}

	void Update()
	{
		// some (the MachnineBackground) will get realized late thanks to the old method of loading up the cage...
		if(followSr == null && reelBgToFollow != null)
		{
			// HACK - assume it has a sprite renderer...
			followSr = reelBgToFollow.GetComponent<SpriteRenderer>();
		}
		
		if(isActiveAndEnabled && followSr != null && glowSr != null)
		{
			switch(step)
			{
			case 0:
				// initial state, fully transparent
				alpha = 0.0f;
				// A change in height alone starts a pulse; a change in width only resizes the glow
				// while a pulse is already running.
				if(followSr.size.y != oldFollowSrSizeY)
				{
					// if the parent has changed, we need to start the transition
					startFadeTime = Time.time;
					step = 1;

					// immediately go to that size
					glowSr.size = followSr.size + delta;
				}
				break;
			case 1:
				// keep the glow in sync with its parent
				glowSr.size = followSr.size + delta;

				// fade in ...
				float fadeInTime          = 0.4f;
				float fadeInElapsedTime   = Time.time - startFadeTime;
				float fadeInPercentage    = fadeInElapsedTime / fadeInTime;

				alpha = Mathf.SmoothStep(0.0f, 1.0f, fadeInPercentage);
				
				// if it has finished...                
				if(fadeInPercentage > 1.0f)
				{
					startFadeTime = Time.time;
					step          = 2;
				}
				break;
			// fade out
			case 2:
				// keep the glow in sync with its parent
				glowSr.size = followSr.size + delta;
				
				float fadeOutTime         = 0.6f;
				float fadeOutElapsedTime  = Time.time - startFadeTime;
				float fadeOutPercentage   = fadeOutElapsedTime / fadeOutTime;

				alpha = Mathf.SmoothStep(1.0f, 0.0f, fadeOutPercentage);

				// if it has finished...                
				if(fadeOutPercentage > 1.0f)
				{
					alpha = 0.0f;
					
					// if everything has settled...
					if(followSr.size.y == oldFollowSrSizeY)
					{
						step          = 0;
					}
					oldFollowSrSizeY = followSr.size.y;
				}
				break;
			default:
				Debug.Log(" PinkGlowFollow.Update unexpected! step="+step);
				break;
			}
			
			
			// did somebody change it?  this pretty much controls the turn off of it normally.  
			if(alpha != lastAlpha && glowSr != null)
			{		
				Color newColor = glowSr.color;
				newColor.a = alpha;
				glowSr.color = newColor; 
				lastAlpha = alpha;
			}
		}
	}
}
