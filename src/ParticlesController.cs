/*
 * Sizes a particle system's box shape to the orthographic camera's visible width, refreshing it
 * when the screen size changes. It offers play and stop calls, and sets
 * Application.targetFrameRate to -1 whenever the particle count reaches zero.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using CommonExtensions;

public class ParticlesController : MonoBehaviour {

	#region constants
	#endregion

	#region private variables
	int oldScreenWidth;
	int oldScreenHeight;

	Vector3 shapeBox;

	ParticleSystem ps;
	#endregion

	#region public variables
	#endregion

	#region protected variables
	#endregion

	#region public functions
	//// use this for initialization for this class
	void Start()
	{
		setBoxShape ();
		oldScreenWidth = Screen.width;
		oldScreenHeight = Screen.height;
		ps = gameObject.SafeComponent (typeof(ParticleSystem)) as ParticleSystem;
		ps.ObserveEveryValueChanged (x => x.particleCount).Subscribe (x => {
			if(x<=0) Application.targetFrameRate = -1;
		});
	}

	void setBoxShape()
	{
		// Visible width, e.g. size 5 at 1080x1920 gives 10/1920*1080 = 5.625; only X changes.
		float width = Camera.main.orthographicSize * 2 / Screen.height * Screen.width; 

		ParticleSystem.ShapeModule shape = gameObject.GetComponent<ParticleSystem> ().shape;
		shapeBox = shape.scale;
		shapeBox.x = width;
		shape.scale = shapeBox;
	}

	void LateUpdate ()
	{
		if (oldScreenWidth != Screen.width || oldScreenHeight != Screen.height) {
			setBoxShape ();
			oldScreenWidth = Screen.width;
			oldScreenHeight = Screen.height;
		}
	}

	public void play(float rate = 200)
	{
		if (ps != null) {
			if (!ps.isPlaying) {
				var emission = ps.emission;
				emission.rateOverTime = rate;
				ps.Play ();
			} else {
				// A running system is cleared and advanced by one main duration, so it restarts at
				// the new rate.
				ps.Clear ();
				var emission = ps.emission;
				emission.rateOverTime = rate;
				ps.Simulate (ps.main.duration);
				ps.Play ();
			}
		}
	}

	public void stop()
	{
		if (ps != null) {
			if (ps.isPlaying) {
				// Already emitted particles live out their lifetime.
				ps.Stop (true, ParticleSystemStopBehavior.StopEmitting);
			}
		}
	}

	#endregion
}
