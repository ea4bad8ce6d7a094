/*
 * Animates a slot-machine handle being pulled whenever the spin button reports the key "spin" or
 * "autospin". OnEnable and OnDisable add and remove the handler on the static
 * SpinButton.OnSpinButtonPressed event, so only an enabled handle reacts. Each press builds a
 * DOTween sequence that moves and squashes the shaft and the knob toward their end values over
 * pullTime. The same sequence then returns them to their start values over releaseTime.
 */
using UnityEngine;
using DG.Tweening;
public class HandlePullAnimation : MonoBehaviour
{

    public GameObject handleBase;

    public GameObject handleShaft;

    public GameObject redKnob;

    /// <summary>
    /// With the defaults, the pull takes 0.3 s and the release 0.3 s, 0.6 s in all.
    /// </summary>
    public float pullTime = .3f;
    public float releaseTime = .3f;

    public Ease pullEase = Ease.InOutSine;
    /// <summary>
    /// The start values are written back on release rather than read from the transforms, so they
    /// must match the handle's resting layout in the scene.
    /// </summary>
    public float handleShaftStartY = 1.96f;
    public float handleShaftEndY = 1f;

    public float handleShaftStartScaleY = 1.0f;
    public float handleShaftEndScaleY = 0.5f;
    public float redKnobStartY = 3.72f;
    public float redKnobEndY = 1.59f;

    public float redKnobStartScale = 1.0f;
    public float redKnobEndScale  = 1.2f;

    void Start()
    {

    }

    void OnEnable()
    {
        SpinButton.OnSpinButtonPressed += OnSpinButtonPressed;
    }

    void OnDisable()
    {
        SpinButton.OnSpinButtonPressed -= OnSpinButtonPressed;
    }

    void OnSpinButtonPressed( string key )
    {
        if( key == "spin" || key =="autospin" )
        {
            var seq = DOTween.Sequence();
            seq.Insert( 0f, handleShaft.transform.DOLocalMoveY( handleShaftEndY, pullTime ).SetEase( pullEase ) );

            seq.Insert( 0f, handleShaft.transform.DOScaleY( handleShaftEndScaleY, pullTime ).SetEase( pullEase ) );
           
            seq.Insert( 0f, redKnob.transform.DOLocalMoveY( redKnobEndY, pullTime ).SetEase( pullEase ) );
           
            seq.Insert( 0f, redKnob.transform.DOScale( redKnobEndScale, pullTime ).SetEase( pullEase ) );

            // Inserted at pullTime, so the release begins exactly as the pull ends; both halves
            // use pullEase.
            seq.Insert( pullTime, handleShaft.transform.DOLocalMoveY( handleShaftStartY, releaseTime ).SetEase( pullEase ) );

            seq.Insert( pullTime, handleShaft.transform.DOScaleY( handleShaftStartScaleY, releaseTime ).SetEase( pullEase ) );

            seq.Insert( pullTime, redKnob.transform.DOLocalMoveY( redKnobStartY, releaseTime ).SetEase( pullEase ) );
                                 
            seq.Insert( pullTime, redKnob.transform.DOScale( redKnobStartScale, releaseTime ).SetEase( pullEase ) );
        }
    }

}
