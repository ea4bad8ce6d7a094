using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using System;
using DG.Tweening;

/// <summary>
/// Counts down to the next timed bonus, one digit per clock face, and swaps the digits for a
/// collect prompt once every digit reaches zero.
/// </summary>
public class FlipClock : MonoBehaviour
{
  private const float ANIMATION_DURATION = 0.5f;

  public Image[] segment = new Image[6];
  public TMP_Text[] time = new TMP_Text[6];

  public enum HANDS
  {
    SECOND_UNIT,
    SECOND_TENS,
    MINUTE_UNIT,
    MINUTE_TENS,
    HOUR_UNIT,
    HOUR_TENS,
    DAY_UNIT,
    DAY_TENS
  }

  /// <summary>
  /// Each entry picks which digit of the remaining time fills timeQuantum at the same index;
  /// timeQuantum, time and segment hold 6 entries, so an entry past index 5 would write out of
  /// range.
  /// </summary>
  public HANDS[] clockFaces = new HANDS[8];

  [HideInInspector]
  public int[] timeQuantum = new int[6];

  [HideInInspector]
  public DateTime lastTime;

  public GameObject UntilNextBonusGB;
  public GameObject CollectImage;
  public GameObject Hour, Minute, Seconds;
  public GameObject WaitingForRequestGB;
  public GameObject WheelBonusSprite;
  public GameObject GiftBonusSprite;

  [HideInInspector]
  public Run TickerRun;

  public string BonusKey = string.Empty;

  private UnityEngine.Events.UnityAction<Scene, Scene> ascDelegate;

  private bool waitingForRequest;

  /// <summary>
  /// Sets the time quantum
  /// </summary>
  public virtual void setTimeQuantum()
  {
    lastTime = Constants.GetWhiskyTime();

    DateTime nextAvailable = new DateTime();

    // A pending comp bonus clears the key, so the lookup below fails and the countdown shows zero,
    // which brings up the collect prompt.
    if (ApplicationManager.Instance.User.TimedBonuses.HasCompBonus())
    {
      BonusKey = string.Empty;
    }
    else if (string.IsNullOrEmpty(BonusKey))
    {
      BonusKey = ApplicationManager.Instance.User.TimedBonuses.GetShortestBonus();
    }

    // With no matching key nextAvailable stays at DateTime's default, far in the past, so the
    // negative span is clamped to zero.
    if (ApplicationManager.Instance.User.TimedBonuses.Bonuses.ContainsKey(BonusKey))
    {
      nextAvailable = ApplicationManager.Instance.User.TimedBonuses.Bonuses[BonusKey].NextAvailable;
    }

    // Determine the time between NextAvailable and right now
    TimeSpan duration = nextAvailable - lastTime;

    setFaces(duration);
  }

  /// <summary>
  /// Splits the span into decimal digits, e.g. 1h 23m 45s gives SECOND_UNIT 5, SECOND_TENS 4,
  /// MINUTE_UNIT 3, MINUTE_TENS 2, HOUR_UNIT 1.
  /// </summary>
  public void setFaces(TimeSpan t)
  {
    // Timespan can be negative so just set it to 0 here
    if (t.TotalSeconds < 0)
    {
      // A past due time would give negative digits; clamping to zero makes every face read 0 and
      // triggers collect.
      t = new TimeSpan(0);
    }
    for (int i = 0; i < clockFaces.Length; i++)
    {
      switch (clockFaces[i])
      {
        case FlipClock.HANDS.SECOND_UNIT:
          timeQuantum[i] = t.Seconds % 10;
          break;
        case FlipClock.HANDS.SECOND_TENS:
          timeQuantum[i] = t.Seconds / 10;
          break;
        case FlipClock.HANDS.MINUTE_UNIT:
          timeQuantum[i] = t.Minutes % 10;
          break;
        case FlipClock.HANDS.MINUTE_TENS:
          timeQuantum[i] = t.Minutes / 10;
          break;
        case FlipClock.HANDS.HOUR_UNIT:
          timeQuantum[i] = t.Hours % 10;
          break;
        case FlipClock.HANDS.HOUR_TENS:
          timeQuantum[i] = t.Hours / 10;
          break;
        case FlipClock.HANDS.DAY_UNIT:
          // Days above 99 give DAY_TENS a value of 10 or more, shown as two characters on one
          // face.
          timeQuantum[i] = t.Days % 10;
          break;
        case FlipClock.HANDS.DAY_TENS:
          timeQuantum[i] = t.Days / 10;
          break;
      }
    }
  }

  public void Start()
  {
    setTimeQuantum();   // Grab time quantum

    for (int i = 0; i < time.Length; i++)   // For each clocky, set the time
    {
      // Writes digits straight away, with no flip, so the first tick only animates faces that
      // change.
      time[i].text = timeQuantum[i].ToString();
    }

    StartCoroutine(StartTicker());

    // Listen for scene loads and if the room is the lobby
    // restart the clock
    ascDelegate = delegate (Scene s, Scene m)
    {
      string lobby = Constants.GetEnumDescription(Constants.SCENES.LOBBY);
      if (m.name == lobby)
      {
        Logger.Info("Room changed to lobby, starting flipclock");
        if (TickerRun != null)
        {
          TickerRun.Abort();
        }
        TickerRun = null;
        StartCoroutine(StartTicker());
      }
      else
      {
        if (TickerRun != null)
        {
          TickerRun.Abort();
        }
        return;
      }
    };
    SceneManager.activeSceneChanged += ascDelegate;

    // After a bonus is accepted the key is cleared so the next tick picks the shortest bonus
    // again.
    ApplicationManager.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.TIMED_INTERVAL_BONUS_ACCEPT, ResetBonusTracking);
  }

  private void ResetBonusTracking(object sender, EventArgs e)
  {
    BonusKey = string.Empty;
  }

  /// <summary>
  /// On enable, ensure our ticker is running
  /// </summary>
  private void OnEnable()
  {
    if (TickerRun != null)
    {
      TickerRun.Abort();
    }
    TickerRun = null;
    StartCoroutine(StartTicker());
  }

  /// <summary>
  /// Starts the clock
  /// </summary>
  /// <returns>The ticker.</returns>
  private IEnumerator StartTicker()
  {
    // Wait for the end of the frame so that we always have 
    // a valid set of data that we're working with
    yield return new WaitForEndOfFrame();

    if (TickerRun != null)
    {
      TickerRun.Abort();
    }

    // Ticks once a second from now on; aborting any earlier run first keeps a single ticker alive.
    TickerRun = Run.Every(0f, 1f, delegate
    {
      // Update face and compare
      UpdateTicker();
    });
    // This also stops any other coroutine on this object, including other pending StartTicker
    // calls.
    StopAllCoroutines();
  }

  private void ShowHideTimer(bool show)
  {
    // Deactivate the game objects which hold the timer numbers. 
    // Leaving the parent timer object active to preserve the creation anim
    if (Hour)
    {
      Hour.SetActive(show);
    }
    if (Minute)
    {
      Minute.SetActive(show);
    }
    if (Seconds)
    {
      Seconds.SetActive(show);
    }
  }

  public void OnDestroy()
  {
    if (TickerRun != null)
    {
      TickerRun.Abort();
    }
    SceneManager.activeSceneChanged -= ascDelegate;
  }

  public void OnDisable()
  {
    if (TickerRun != null)
    {
      TickerRun.Abort();
    }
    // Removing the scene listener here means it is not added back when the object is re-enabled,
    // since only Start adds it.
    SceneManager.activeSceneChanged -= ascDelegate;
  }

  public void SetWaitingForRequest()
  {
  }

  IEnumerator WaitForDailyComp()
  {
    yield return new SubscribeAsync(Constants.EVENT_TYPE.TIMED_INTERVAL_BONUS_ACCEPT).Fire(false);

    yield return new WaitForEndOfFrame();

    BonusKey = string.Empty;
  }

  /// <summary>
  /// Determines whether timer is at zero
  /// </summary>
  public virtual void checkForCollect()
  {
    int numZeroes = 0;

    if (timeQuantum == null)
    {
      return;
    }

    // Iterate through our time quantum, checking to see if we are at zero
    for (int tI = 0; tI < timeQuantum.Length; tI++)
    {
      if (timeQuantum[tI] == 0)
      {
        numZeroes++;
      }
    }

    // All digits at zero means the bonus is due: hide the digits and show either the waiting state
    // or the collect prompt.
    if (numZeroes == timeQuantum.Length)
    {
      ShowHideTimer(false);
      if (UntilNextBonusGB) { UntilNextBonusGB.SetActive(false); }

      // The waitingForRequest variable determines what to show
      if (waitingForRequest)
      {
        if (WaitingForRequestGB) { WaitingForRequestGB.SetActive(true); }
        if (CollectImage) { CollectImage.SetActive(false); }
      }
      else
      {
        if (WaitingForRequestGB) { WaitingForRequestGB.SetActive(false); }
        if (CollectImage) { CollectImage.SetActive(true); }

        // There are two bonuses currently supported-- daily_comp and the 24 hour bonuses. Depending on what is
        // currently up, we'll show one or the other.
        if (WheelBonusSprite && GiftBonusSprite)
        {
          var timedBonuses = ApplicationManager.Instance.User.TimedBonuses.Bonuses;

          // if there is a daily_comp waiting
          if (timedBonuses.ContainsKey("daily_comp") &&
            timedBonuses["daily_comp"].NextAvailable <= Constants.GetWhiskyTime())
          {
            WheelBonusSprite.SetActive(true);
            GiftBonusSprite.SetActive(false);
          }
          else // no comp waiting, must be a "24 hour" bonus
          {
            WheelBonusSprite.SetActive(false);
            GiftBonusSprite.SetActive(true);
          }
        }
      }
    }
    else
    {
      ShowHideTimer(true);
      if (UntilNextBonusGB) { UntilNextBonusGB.SetActive(true); }
      if (CollectImage) { CollectImage.SetActive(false); }
      if (WaitingForRequestGB) { WaitingForRequestGB.SetActive(false); }
    }
  }

  // Vectors for rotation of timed bonus tickers.
  private Vector3 ninetyDegrees = new Vector3(90, 0, 0);
  private Vector3 oneEightyDegrees = new Vector3(180, 0, 0);

  /// <summary>
  /// Updaes the clock
  /// </summary>
  public void UpdateTicker()
  {
    setTimeQuantum();
    checkForCollect();

    // Iterate through our ticker time quantums
    for (int r = 0; r < timeQuantum.Length; r++)
    {
      // Compare our ticker hands
      if (time[r].text != timeQuantum[r].ToString())
      {
        Image seg = segment[r];
        int timeq = timeQuantum[r];
        TMP_Text timeObj = time[r];
        Image outline = segment[r].transform.parent.GetComponent<Image>();

        // The flash tween's OnPlay turns the segment to 90 degrees, swaps the digit text while
        // edge-on, then turns on to 180.
        outline.DOColor(Color.white, 0.25f)
        .SetEase(Ease.Flash)
        .OnPlay(() =>
        {
          // Rotate ticker seg back
          seg.rectTransform.DORotate(ninetyDegrees, ANIMATION_DURATION / 3)
            // and switch out the time
            .OnComplete(() =>
            {
              timeObj.text = timeq.ToString();
              // then go forward again
              seg.rectTransform.DORotate(oneEightyDegrees, ANIMATION_DURATION / 4);
            });
        });

        // Hide the seg so we don't see it on return
        seg.color = new Color(seg.color.r, seg.color.g, seg.color.b, 0);

        // Reset the rotation
        seg.rectTransform.rotation = Quaternion.identity;

        // Reshow the seg
        seg.color = new Color(seg.color.r, seg.color.g, seg.color.b, 1);

        // The outline colour is reset at once, before the white flash tween starts.
        Color c = Constants.hexToColor("#C2C4C6");
        outline.color = c;
      }
    }
  }
}
