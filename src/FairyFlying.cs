/*
 * Moves a fairy object through a cycle: hidden and idle, then hovering with a small wobble, then
 * flying to a target and raising an event on arrival. Callers and Update itself only set request
 * flags. Update consumes one of them each frame and then runs the motion for the current state.
 * While idle, an AnimateImages "almost finished" event starts the cycle. Hovering requests flight
 * after hoverTime. Arrival within 0.1 units raises OnReachTarget and requests disappearing.
 * Visibility comes from activating a "render" child and three named particle children.
 */
using UnityEngine;
using System;

public class FairyFlying : MonoBehaviour
{
    public enum FairyFlyingStates {Nada, Hovering, Flying};
    public FairyFlyingStates state;

    public float hoverTime = 1f;
    public Vector3 hoverPosition;
    float startHoveringTime;
    public GameObject targetGO;
    public Vector3 targetPosition;
    public bool requestFlyToTarget, requestHover, requestDisappear;

    public bool leanIntoDirection = true;
    public float leanSmoothTime = 0.3f;

    public float flySpeed = 4.0f;
    public float posSmoothTime = 0.3f;

    /// <summary>
    /// Static, so every subscriber hears every fairy. The arguments are this fairy's GameObject and
    /// targetGO, which is null if setTargetObject was never given an object.
    /// </summary>
    public static event Action<GameObject,GameObject> OnReachTarget;

    float rotVelocity = 0.0f;
    float xVelocity = 0.0f, yVelocity = 0.0f;
    /// <summary>
    /// Holds the z from Start. Hovering writes only x and y into it, so each hover frame puts z
    /// back to that starting value.
    /// </summary>
    Vector3 tpos;

    GameObject renderGO;
    AnimateImages renderAnimateImages;

    // Start is called before the first frame update
    void Start()
    {
        state = FairyFlyingStates.Nada;
        requestFlyToTarget = requestHover = requestDisappear = false;

        tpos = new Vector3(transform.position.x,transform.position.y,transform.position.z);
        hoverPosition = new Vector3(transform.position.x,transform.position.y,transform.position.z);

        renderGO = gameObject.transform.Find("render") != null ? gameObject.transform.Find("render").gameObject : null;
        if (renderGO) {
            renderAnimateImages = renderGO.GetComponent<AnimateImages>();
            if (renderAnimateImages == null) { Debug.Log(" FairyFlying.Start renderGO renderAnimateImages AnimateImages component is null!"); }
        }
        else { Debug.Log(" FairyFlying.Start renderGO is null!"); }

        // The fairy starts hidden, with its render and particle children deactivated.
        renderActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // At most one request is handled per frame, in the order hover, fly, disappear. For
        // example, if requestHover and requestDisappear are both set, this frame hovers and the
        // next frame disappears.
        if (requestHover) {
            state = FairyFlyingStates.Hovering;
            // Hovering centres on wherever the fairy is when this request is consumed.
            hoverPosition = new Vector3(transform.position.x,transform.position.y,transform.position.z);
            renderActive();
            requestHover = false;
            startHoveringTime = Time.time;
        }
        else if (requestFlyToTarget) {
            state = FairyFlyingStates.Flying;
            renderActive();

            requestFlyToTarget = false;
        }
        else if (requestDisappear) {
            state = FairyFlyingStates.Nada;
            renderActive(false);

            requestDisappear = false;
        }

        switch (state) {
            case FairyFlyingStates.Hovering:
                float mytime = Time.time;
                // The x wobble has amplitude 0.12 and a period of about 3.14 s. The y wobble has
                // amplitude 0.1 and a period of about 2.09 s, so the path loops without simply
                // repeating a line.
                float xoffset = 0.12f*Mathf.Sin(mytime*2.0f);
                float yoffset = 0.1f*Mathf.Sin(mytime*3.0f);

                float xpos = Mathf.SmoothDamp(transform.position.x, hoverPosition.x+xoffset, ref xVelocity, posSmoothTime);
                float ypos = Mathf.SmoothDamp(transform.position.y, hoverPosition.y+yoffset, ref yVelocity, posSmoothTime);

                tpos.x = xpos;
                tpos.y = ypos;
                transform.position = tpos;

                if (leanIntoDirection) {
                    float angle = 0.0f;
                    float rot = Mathf.SmoothDampAngle (transform.rotation.z, angle, ref rotVelocity, leanSmoothTime);
                    transform.rotation = Quaternion.Euler (0.0f, 0.0f, rot);
                }

                // With the default hoverTime of 1, flight is requested one second after hovering
                // began and starts on the next frame.
                if (mytime > (startHoveringTime+hoverTime)) {
                    requestFlyToTarget = true;
                }

                break;
            case FairyFlyingStates.Flying:
                // A frame-rate-independent exponential approach. With flySpeed 4 at 60 fps, each
                // frame covers about 6.4% of the remaining distance, and after one second about
                // 1.8% of the distance remains.
                Vector3 newflypos = Vector3.Lerp(transform.position, targetPosition, 1.0f-Mathf.Exp(-flySpeed*Time.deltaTime));
                // The distance is measured before this frame's move is applied.
                Vector3 deltapos = targetPosition-transform.position;
                float deltaMagnitude = deltapos.magnitude;

                if (deltaMagnitude < 0.1f) {
                    if (OnReachTarget != null) {
                        OnReachTarget(gameObject,targetGO);
                    }
                    // Update consumes this at the start of the next frame, so unless a
                    // higher-priority request is pending the event fires once per arrival.
                    requestDisappear = true;
                }

                if (leanIntoDirection) {
                    // Near the target the fairy eases back upright with ten times the smoothing
                    // time, 3 s by default, so the lean fades slowly.
                    if (deltaMagnitude < 0.5f) {
                        float angle = 0.0f;
                        float rot = Mathf.SmoothDampAngle (transform.eulerAngles.z, angle, ref rotVelocity, leanSmoothTime*10.0f);
                        transform.rotation = Quaternion.Euler (0.0f, 0.0f, rot);
                    }
                    else {
                        deltapos.Normalize();
                        // Atan2 measures the heading from +x. Subtracting 90 makes 0° mean facing
                        // +y. For example, moving right gives 0 − 90 = −90.
                        float angle = (Mathf.Atan2(deltapos.y,deltapos.x)*Mathf.Rad2Deg-90.0f);
                        float rot = Mathf.SmoothDampAngle (transform.eulerAngles.z, angle, ref rotVelocity, leanSmoothTime);
                        transform.rotation = Quaternion.Euler (0.0f, 0.0f, rot);
                    }
                }

                transform.position = newflypos;
                break;

            case FairyFlyingStates.Nada:
                break;
            default:
                Debug.Log("FairyFlying Update unexpected state="+state);
                // Resets any enum value outside the three known states.
                state = FairyFlyingStates.Nada;
                break;
        }
    }

    void OnEnable() {
        AnimateImages.OnAnimateImagesAnimationAlmostFinished += OnAnimateImagesAnimationAlmostFinished;
    }

    void OnDisable() {
        AnimateImages.OnAnimateImagesAnimationAlmostFinished -= OnAnimateImagesAnimationAlmostFinished;
    }

    /// <summary>
    /// The name is ignored, so any AnimateImages instance can start the cycle, but only while this
    /// fairy is idle.
    /// </summary>
    void OnAnimateImagesAnimationAlmostFinished(string name) {
        if (state == FairyFlyingStates.Nada) {
            requestHover = true;
        }
    }

    //  Mailbox

    //  flyToTarget sets a target position then requests flying to it

    void flyToTarget(Vector3 target) {
        targetPosition = target;
        requestFlyToTarget = true;
    }

    /// <summary>
    /// The target's position is copied once, so later moves of the target object are not followed.
    /// </summary>
    public void setTargetObject(GameObject targetgo) {
        targetGO = targetgo;
        if (targetGO != null) {
            targetPosition = targetGO.transform.position;
        }
    }

    //  hoverAtPosition sets a hover position then requests hovering

    void hoverAtPosition(Vector3 hover) {
        hoverPosition = hover;
        hoverAtPosition();
    }

    //  hoverAtPosition requests hovering at current position

    void hoverAtPosition() {
        requestHover = true;
    }

    void disappear() {
        requestDisappear = true;
    }

    //  render methods

    void renderActive(bool isActive = true) {
        // A missing render child is tolerated, and only the particle children are toggled.
        if (renderGO) { renderGO.SetActive(isActive); }

        if (isActive) {
            if (renderAnimateImages) {
                renderAnimateImages.animatem = true;
            }
            restartParticleSystemChildByName("bubbles");
            restartParticleSystemChildByName("glowballs");
            restartParticleSystemChildByName("glowstars");
        }
        else {
            stopParticleSystemChildByName("bubbles");
            stopParticleSystemChildByName("glowballs");
            stopParticleSystemChildByName("glowstars");
        }
    }

    void restartParticleSystemChildByName(string name) {
        // Transform.Find with a plain name searches only direct children, and a child that isn't
        // found is skipped without a message.
        GameObject go = gameObject.transform.Find(name) != null ? gameObject.transform.Find(name).gameObject : null;
        if (go != null) {
            go.SetActive(true);
        }
    }

    void stopParticleSystemChildByName(string name) {
        GameObject go = gameObject.transform.Find(name) != null ? gameObject.transform.Find(name).gameObject : null;
        if (go != null) {
            go.SetActive(false);
        }
    }
}
