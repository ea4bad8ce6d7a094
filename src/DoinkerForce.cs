/*
 * Plays a hit sound on every 2D collision and offers ways to push the object, either by a rotation
 * tween or by a physics force. ChooseForce checks useAnimation first, so with the defaults it
 * picks the physics push. togglePhysics switches between a live hinged body and one that stays
 * simulated but frozen.
 */
using DG.Tweening;
using UnityEngine;

public class DoinkerForce : MonoBehaviour
{
    bool usePhysics = true;
    bool useAnimation = false;

    public AudioClip DoinkerHit;
    public int Force = 3;
    public Ease InEase = Ease.Linear;
    public Ease OutEase = Ease.Linear;
    public int AnimationAngle = 30;
    public float TimeUp = 0.2f;
    public float TimeDown = 0.3f;

	// Use this for initialization
	void Start ()
    {
		
	}

    void OnCollisionEnter2D(Collision2D col)
    {        
        Singleton<AudioManager>.Instance.PlaySFX(DoinkerHit);
    }

    void AnimateForce()
    {
        RectTransform rt = GetComponent<RectTransform>();
        // Rotates to AnimationAngle on z, then back to zero. With the defaults that is 30° over
        // 0.2 s, then 0.3 s back, 0.5 s in all.
        rt.DORotate(new Vector3(0, 0, AnimationAngle), TimeUp).SetEase(InEase).OnComplete(() =>
        {
            rt.DORotate(Vector3.zero, TimeDown).SetEase(OutEase);
        });
    }

    void PhysicsForce()
    {
        // The default Force of 3 gives a push of (3, 0) along +x.
        GetComponent<Rigidbody2D>().AddForce(Vector3.right * Force);
    }

    void ChooseForce()
    {
        if (useAnimation)
        {
            Logger.Warn("Force via animate");
            AnimateForce();
        }
        else if(usePhysics)
        {
            Logger.Warn("Force via physics");
            PhysicsForce();
        }
    }

	// Update is called once per frame
	void Update ()
    {
        
	}

    void togglePhysics(bool val)
    {
        if (val)
        {
            GetComponent<Rigidbody2D>().simulated = val;
            GetComponent<BoxCollider2D>().enabled = val;
            GetComponent<HingeJoint2D>().enabled = val;
        }
        else
        {
            // With false, the body stays simulated and the collider stays on, but FreezeAll stops
            // all movement and rotation, and the hinge is turned off.
            GetComponent<Rigidbody2D>().simulated = true;
            GetComponent<HingeJoint2D>().enabled = false;
            GetComponent<BoxCollider2D>().enabled = true;
            GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.FreezeAll;
        }
    }
}
