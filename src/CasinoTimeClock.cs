/*
 * Shows the current time from Constants.GetWhiskyTime in two text fields, the clock digits and the
 * AM/PM marker, and refreshes them from a repeating Run while the component is enabled.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CasinoTimeClock:MonoBehaviour
{
    public GameObject TimerText;
    public GameObject MerdianText;

    Run TimerRun;

    /// <summary>
    /// The Run is created on each enable and aborted on disable, so only an active clock keeps
    /// ticking.
    /// </summary>
    void OnEnable()
    {
        TimerRun = Run.Every(0, 1f, () =>
        {

            var whiskyTime = Constants.GetWhiskyTime();
            var tText = TimerText.GetComponent<TMP_Text>();
            var mText = MerdianText.GetComponent<TMP_Text>();

            if (tText && mText) {
                // The hour is 12-hour and two-digit, and the minute is zero-padded, so 14:07 shows
                // "02:07" with "PM" from the "tt" format below.
                tText.text = string.Format("{0}:{1:D2}", whiskyTime.ToString("hh"), whiskyTime.Minute);
                mText.text = whiskyTime.ToString("tt");
            }

        });
    }

    void OnDisable()
    {
        if (TimerRun != null)
            TimerRun.Abort();
    }
}
