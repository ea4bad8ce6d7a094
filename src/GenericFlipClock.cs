/*
 * Runs a six-digit flip clock showing the hours, minutes and seconds left until a tournament's
 * ContestEnd, or all zeros when trackTournamentEnd is off. setTimeQuantum turns the remaining
 * TimeSpan into one digit per face, chosen by the HANDS value at the same index in clockFaces, and
 * both Start and UpdateTicker call it first. Start writes those digits straight into the time
 * texts. StartTicker then schedules UpdateTicker through Run.Every and keeps the handle in
 * TickerRun, which OnEnable, OnDisable and OnDestroy abort. On each tick, only faces whose shown
 * text differs from the new digit play the flip animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class GenericFlipClock : MonoBehaviour
{

    public Image[] segment = new Image[6];
    public TMP_Text[] time = new TMP_Text[6];

    public enum HANDS
    {
        SECOND_UNIT,
        SECOND_TENS,
        MINUTE_UNIT,
        MINUTE_TENS,
        HOUR_UNIT,
        HOUR_TENS
    }
    /// <summary>
    /// Index i here decides which digit time[i] and segment[i] show, so all these arrays have to
    /// line up and be the same length.
    /// </summary>
    public HANDS[] clockFaces = new HANDS[6];
    /// <summary>
    /// Latest digit per face, each 0 to 9; the tens faces reach at most 5 for minutes and seconds
    /// and 2 for hours.
    /// </summary>
    private int[] timeQuantum = new int[6];

    private Vector3 ninetyDegrees = new Vector3(90f, 0f, 0f);
    private Vector3 oneEightyDegrees = new Vector3(180f, 0f, 0f);
    private const float ANIMATION_DURATION = 0.5f;

    private Run TickerRun = null;
    public bool trackTournamentEnd = false;
    public string TournamentKey;

    private void setTimeQuantum()
    {
        // Stays zero when trackTournamentEnd is false, so every face then reads 0.
        TimeSpan ts = new TimeSpan();
        if( trackTournamentEnd )
        {
            TournamentInfo tInfo = (Singleton<ApplicationManager>.Instance.User.Tournament != null) ? Singleton<ApplicationManager>.Instance.User.Tournament.GetTournamentInfo( TournamentKey ) : null;
            if( tInfo == null )
            {
                // With no tournament data or no info for TournamentKey, timeQuantum keeps its
                // previous digits.
                return;
            }
            ts = tInfo.ContestEnd - Constants.GetWhiskyTime();
        }
        // Once the contest has ended the span is clamped to zero; otherwise the negative
        // components would produce negative digits.
        if( ts.TotalSeconds < 0 )
        {
            ts = new TimeSpan( 0 );
        }
        for( int i = 0; i < clockFaces.Length; i++ )
        {
            switch( clockFaces[i] )
            {
                // Example: 1h 23m 45s gives seconds 5 and 4, minutes 3 and 2, hours 1 and 0.
                // TimeSpan.Hours is the 0 to 23 part, so whole days are not counted.
                case HANDS.SECOND_UNIT:     timeQuantum[i] = ts.Seconds             % 10;     break;
                case HANDS.SECOND_TENS:     timeQuantum[i] = ts.Seconds             / 10;     break;
                case HANDS.MINUTE_UNIT:     timeQuantum[i] = ts.Minutes             % 10;     break;
                case HANDS.MINUTE_TENS:     timeQuantum[i] = ts.Minutes             / 10;     break;
                case HANDS.HOUR_UNIT:       timeQuantum[i] = ts.Hours               % 10;     break;
                case HANDS.HOUR_TENS:       timeQuantum[i] = ts.Hours               / 10;     break;
            }
        }
    }

    // Use this for initialization
    void Start()
    {
        setTimeQuantum();
        for (int i = 0; i < time.Length; i++)
        {
            time[i].text = timeQuantum[i].ToString();
        }

        StartTicker();
    }

    private void OnEnable()
    {
        if (TickerRun != null)
        {
            TickerRun.Abort( );
        }
        TickerRun = null;

        StartTicker();
    }

    private void StartTicker()
    {
        if (TickerRun != null)
        {
            TickerRun.Abort();
        }
        TickerRun = Run.Every(0f, 1f, new Action( ( ) => { UpdateTicker(); } ));    
    }

    public void OnDestroy()
    {
        if (TickerRun != null)
        {
            TickerRun.Abort();
        }
    }

    public void OnDisable()
    {
        if (TickerRun != null)
        {
            TickerRun.Abort();
        }
    }

    public void UpdateTicker()
    {
        setTimeQuantum();

        for (int i = 0; i < timeQuantum.Length; i++)
        {
            // Comparing against the shown text means faces whose digit did not change are left
            // alone rather than flipping every second.
            if (time[i].text != timeQuantum[i].ToString())
            {
                Image seg = segment[i];
                int timeq = timeQuantum[i];
                TMP_Text timeObj = time[i];
                // The background is the Image on the segment's parent, so each segment must sit
                // under an Image.
                Image bg = segment[i].transform.parent.GetComponent<Image>();

                // White out the bg
                bg.DOColor(Color.white, 0.25f).SetEase(Ease.Flash).OnPlay(() =>
                {
                    // spin the card
                    seg.rectTransform.DORotate(ninetyDegrees, ANIMATION_DURATION / 3).OnComplete(() =>
                    {
                        // update current text
                        timeObj.text = timeq.ToString();

                        // The text is swapped while the card is edge-on at 90 degrees, after
                        // 0.5/3, about 0.167 s. The card then turns on to 180 degrees over 0.5/4,
                        // 0.125 s.
                        seg.rectTransform.DORotate(oneEightyDegrees, ANIMATION_DURATION / 4);
                    });
                });

                // Reset for next time
                seg.color = new Color(seg.color.r, seg.color.g, seg.color.b, 0);
                // These resets run right away, while the tweens above play later over the
                // following frames.
                seg.rectTransform.rotation = Quaternion.identity;
                seg.color = new Color(seg.color.r, seg.color.g, seg.color.b, 1);

                // unwhite the bg
                Color myColor = Constants.hexToColor("#C2C4C6");
                // The background is set directly to the fixed grey; the white tween queued above
                // starts from this color.
                bg.color = myColor;
            }
        }
    }
}
