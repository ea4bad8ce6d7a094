using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Class to control the animations.
/// Named Tween to avoid confusion with Unity's Animation
/// </summary>
public class TweenAnimation: MonoBehaviour
{
    /// <summary>
    /// Rich-text sprite tag that prefixes count-up text. It is stripped before parsing and added
    /// back on every tween update.
    /// </summary>
    private const string TMPT_CoinSprite = "<sprite=01>";
    
    public bool PlayOnEnable = true;

    [Header("Grouped Tween Settings")]
    public int GroupedLoopCount = 1;
    public string GroupsToPlayAtStart = "";

    public List<TweenInfo> Tweens = new List<TweenInfo>(1);
    private List<Tweener> IndependentTweens = new List<Tweener>();
    private List<Sequence> IndependentSequences = new List<Sequence>();
    private List<Sequence> Sequences = new List<Sequence>();
    
    public List<Tweener> TweenList = new List<Tweener>();

    // Unity methods ------------------------------------------------------------------------------
    private void Start()
    {

    }
    private void OnEnable()
    {
        // Tweens left over from an earlier enable are killed first, so re-enabling does not stack
        // duplicate animations.
        KillAllTweens();
        if (PlayOnEnable) StartCoroutine(StartAnimation());
    }

    public void OnDisable()
    {
        // Stops both the sequenced and the independent tweens, so nothing keeps animating the
        // hidden objects.
        KillAll();
    }

    /// <summary>
    /// Kill all current tweens. Includes both sequenced tweens and independently running tweens.
    /// Call directly from other scripts when needed.
    /// </summary>
    public void KillAll()
    {
        KillAllIndependentTweens();
        KillAllTweens();
    }

    /// <summary>
    /// Plays a sequence of tweens on start
    /// </summary>
    public IEnumerator StartAnimation()
    {
        // run sequence of events which should start at start
        Sequence seq = GenerateSequenceOfType(TweenInfo.PLAY_AT.PLAY_AT_START);

        // Alpha is reset to 1 because an earlier fade may have left the group invisible.
        CanvasGroup cg = GetComponent<CanvasGroup>();
        if (cg)
        {
            cg.alpha = 1;
        }

        seq.Play();

        //play grouped animations
        if (GroupsToPlayAtStart != null && GroupsToPlayAtStart != string.Empty)
        {
            // GroupsToPlayAtStart is one group number or a comma-separated list. For example "1,3"
            // builds and plays separate sequences for groups 1 and 3. Convert.ToInt32 throws on an
            // entry that is not a number.
            if (GroupsToPlayAtStart.IndexOf(",") == -1)
            {
                Logger.Dev("ui_dev", "Groups to play: " + GroupsToPlayAtStart);
                GenerateSequenceOfType(TweenInfo.PLAY_AT.PLAY_GROUP_AT_START, System.Convert.ToInt32(GroupsToPlayAtStart)).Play();
            }
            else
            {
                string[] parts = GroupsToPlayAtStart.Split(',');

                for(int i = 0; i < parts.Length; i++)
                {
                    Logger.Dev("ui_dev", "Groups to play: " + parts[i]);
                    GenerateSequenceOfType(TweenInfo.PLAY_AT.PLAY_GROUP_AT_START, System.Convert.ToInt32(parts[i])).Play();
                }
            }
        }

        yield return null;
    }

    /// <summary>
    /// Plays the tween at specified index.
    /// Index for sequenced events is the array position of the Tweens list.
    /// Index for other events (i.e. playing on prefab start) does not mean anything and
    /// should not be used.
    /// </summary>
    public void PlayTweenAtIdx(int tweenIdx)
    {
        GenerateSequenceOfType(TweenInfo.PLAY_AT.PLAY_AS_EVENT, tweenIdx).Play();
    }
    public IEnumerator PlayTweenAtIdxCoroutine(int tweenIdx)
    {
        Sequence seq = GenerateSequenceOfType(TweenInfo.PLAY_AT.PLAY_AS_EVENT, tweenIdx);
        seq.Play();
        yield return seq.WaitForCompletion();
    }

    public IEnumerator PlayTweenAtIdxCoroutineAndDisable(int tweenIdx)
    {
        yield return StartCoroutine(PlayTweenAtIdxCoroutine(tweenIdx));
        // After the event completes, every object it animated is deactivated.
        List<TweenInfo> s = Tweens.FindAll(match => match.PlayOrder == TweenInfo.PLAY_AT.PLAY_AS_EVENT && match.Enabled && match.EventIndex == tweenIdx);
        foreach (TweenInfo t in s)
        {
            t.TweenObject.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Plays the independent tween.
    /// Handles one-time tweens that run in parallel.
    /// Examples:
    /// Title logo.
    /// Monster eyeballs.
    /// </summary>
    public IEnumerator StartIndependentTween(TweenInfo item, Tweener ob)
    {
        // The id is built from the object name, so objects with the same name share an id.
        ob.SetId("Independent_Tween_" + item.TweenObject.name);
        IndependentTweens.Add(ob);
        
        if (item.PlayOrder == TweenInfo.PLAY_AT.PLAY_AT_START)
        {
            // Tweens outside a sequence get no timeline offset, so the wait here stands in for
            // PositionInTimeline.
            yield return new WaitForSeconds(item.PositionInTimeline);
        }

        ob.Play();        

        yield return null;
    }

    /// <summary>
    /// Kills all independent tweens.
    /// Called when new sequence of events is to be played.
    /// </summary>
    public void KillAllIndependentTweens()
    {
        foreach(Tweener tw in IndependentTweens)
        {
            DOTween.Kill(tw);
        }

        foreach(Sequence seq in IndependentSequences)
        {
            seq.Kill();
        }

        IndependentSequences.Clear();
        IndependentTweens.Clear();
    }

    /// <summary>
    /// Helper method to kill all tweens.
    /// Can be called even after the prefabs level is changed.
    /// Kills only those indepenedent tweens set to run through the whole level.
    /// </summary>
    public void KillAllTweens()
    {
        foreach (TweenInfo item in Tweens)
        {
            // Kills the tweens that use the GameObject itself as id or target. Tweens on its
            // components are covered by TweenList below.
            DOTween.Kill(item.TweenObject);
        }

        foreach(Sequence seq in Sequences)
        {
            seq.Kill();
        }
        
        //localized text fields can overlap, so kill all tweeners manually        
        foreach (Tweener tw in TweenList)
        {
            // Already-killed tweeners stay in the list, so only active ones are killed again.
            if (tw != null && tw.IsActive())
            {
                tw.Kill(false);
            }
        }        
    }
    /// <summary>
    /// Helper method to insert a tween into a sequence based od the trigger.
    /// </summary>
    public void InsertInSequence(Sequence s, TweenInfo item, Tweener ob)
    {
        // Start the independent tweens - infinite looping inside a sequence means no OnComplete gets fired
        if (item.Loops == -1 && item.PlayOrder != TweenInfo.PLAY_AT.PLAY_GROUP_AT_START)
        {
            StartCoroutine(StartIndependentTween(item, ob));
            return;
        }

        ob.SetId("Sequence_Tween_" + item.TweenObject.name);
        switch (item.PlayOrder)
        {
            case (TweenInfo.PLAY_AT.PLAY_AT_START):
                
                s.Insert(item.PositionInTimeline, ob);
                break;
            case (TweenInfo.PLAY_AT.PLAY_AS_EVENT):
                // Every tween of an event starts together at time 0, and PositionInTimeline is
                // ignored. Each tween's own Delay still applies.
                s.Insert(0, ob);
                break;
            case (TweenInfo.PLAY_AT.PLAY_GROUP_AT_START):
                s.Insert(item.PositionInTimeline, ob);
                break;
            default:
                break;
        }        
    }    

    /// <summary>
    /// Starts the sequence of the specified type.
    /// </summary>
    public Sequence GenerateSequenceOfType(TweenInfo.PLAY_AT pa, int tweenIdx = -1)
    {
        Sequence s = DOTween.Sequence();

        List<TweenInfo> tweens;
        // A negative index selects every enabled tween of the given play type. Zero or more
        // selects only that event number.
        if (tweenIdx >= 0)
        {
            tweens = Tweens.FindAll(match => match.PlayOrder == pa && match.Enabled && match.EventIndex == tweenIdx);
        }
        else
        {            
            tweens = Tweens.FindAll(match => match.PlayOrder == pa && match.Enabled);
        }


        foreach (TweenInfo item in tweens)
        {
            // Entries with no object assigned are skipped without building a tween.
            if (item.TweenObject == null) continue;

            // NONE entries produce no tween, so they can stay in the list as placeholders.
            if (item.TweenType != TweenInfo.TWEEN_TYPE.NONE)
            {
                Tweener t = GenerateTweener(item);
                InsertInSequence(s, item, t);
            }
        }

        // if this is a sequenced tween, store it to be played on click
        if (tweenIdx == -1)
        {
            s.SetId("Sequence_Auto");
        }
        else
        {   
            s.SetId("Sequence_" + tweenIdx);            
        }

        // A group sequence repeats GroupedLoopCount times and starts at once. It is kept in
        // IndependentSequences, so KillAllIndependentTweens stops it and KillAllTweens does not.
        if (pa == TweenInfo.PLAY_AT.PLAY_GROUP_AT_START)
        {
            s.SetLoops(GroupedLoopCount, LoopType.Restart);
            IndependentSequences.Add(s);
            s.Play();
        }
        else
        {
            // Start and event sequences are kept so that KillAllTweens can stop them.
            Sequences.Add(s);
        }

        return s;
    }

    /// <summary>
    /// Generates the tweeners based on info specified in the inspector.
    /// Based on the tween type.
    /// </summary>
    public Tweener GenerateTweener(TweenInfo item)
    {
        Tweener tweenObj = null;
        switch (item.TweenType)
        {
            case TweenInfo.TWEEN_TYPE.TO:
                TMP_Text tmpt = item.TweenObject.GetComponent<TMP_Text>();

                Logger.Info($"Trying to parse int from TMP: {tmpt.text}");

                // The sprite tag must go before parsing, because long.TryParse fails on the
                // markup.
                if (tmpt.text.Contains(TMPT_CoinSprite))
                {
                    tmpt.text = tmpt.text.Replace(TMPT_CoinSprite, "");
                }                

                long endValue = 0L;
                
                if (long.TryParse(tmpt.text, NumberStyles.Any, CultureInfo.InvariantCulture, out endValue))
                {
                    Logger.Info("Successfully parsed as: " + endValue);
                }
                else
                {
                    endValue = 0L;
                    Logger.Info("Failed to parse, using default value: 0");
                }

                // Counts from 0 up to the parsed value, rewriting the text each step as the sprite
                // tag plus the formatted number. Example: "<sprite=01>1,250" is stripped to
                // "1,250", which NumberStyles.Any with the invariant culture parses as 1250. Text
                // that fails to parse gives an end value of 0, so the tween counts from 0 to 0.
                tweenObj = CommonExtensions.CommonExtensions.To(delegate (double x) { tmpt.text = TMPT_CoinSprite + Localization.GetFormattedNumber(System.Convert.ToInt64(x)); }, 0d, endValue, item.Duration).SetLoops(item.PlayOrder == TweenInfo.PLAY_AT.PLAY_GROUP_AT_START ? 1 : item.Loops, item.LoopType).SetDelay(item.Delay).SetEase(item.Ease).Pause().OnStart(() => {
                    item.TweenObject.SetActive(true);
                });
                break;
            case TweenInfo.TWEEN_TYPE.FADE:
                CanvasGroup g = item.TweenObject.GetComponent<CanvasGroup>();
                if (g == null)
                {
                    // A CanvasGroup is added when it is missing, so a fade can be applied to any
                    // UI object.
                    g = item.TweenObject.AddComponent<CanvasGroup>();
                }
                // Unless current values are used, the start value is applied at build time, before
                // any delay or timeline wait.
                if (item.UseCurrentValue != true)
                {
                    g.alpha = item.StartFade;
                }
                tweenObj = g.DOFade(item.EndFade, item.Duration).SetLoops(item.PlayOrder == TweenInfo.PLAY_AT.PLAY_GROUP_AT_START ? 0 : item.Loops, item.LoopType).SetDelay(item.Delay).SetEase(item.Ease).Pause().OnStart(() => {
                    item.TweenObject.SetActive(true);
                });
                break;
            case TweenInfo.TWEEN_TYPE.MOVE:
                if (item.UseCurrentValue != true)
                {
                    item.TweenObject.GetComponent<RectTransform>().anchoredPosition = item.StartPosition;
                }

                // if we need to move it to object, override the end position with it
                Vector2 posToMove;
                if (item.EndGameObject)
                {
                    Vector3 v = item.EndGameObject.transform.localPosition;
                    // The end object takes the tweened object's anchors while its localPosition is
                    // kept. Its anchoredPosition is then in the same anchor frame that DOAnchorPos
                    // uses for the tweened object.
                    item.EndGameObject.GetComponent<RectTransform>().anchorMin = item.TweenObject.GetComponent<RectTransform>().anchorMin;
                    item.EndGameObject.GetComponent<RectTransform>().anchorMax = item.TweenObject.GetComponent<RectTransform>().anchorMax;
                    // Changing the anchors moves the object, so the saved local position is put
                    // back.
                    item.EndGameObject.transform.localPosition = v;
                                        
                    Vector2 pos = item.EndGameObject.GetComponent<RectTransform>().anchoredPosition;
                    
                    posToMove = new Vector3(pos.x, pos.y, 0);
                    tweenObj = item.TweenObject.GetComponent<RectTransform>().DOAnchorPos(posToMove, item.Duration, false).SetLoops(item.PlayOrder == TweenInfo.PLAY_AT.PLAY_GROUP_AT_START ? 0 : item.Loops, item.LoopType).SetDelay(item.Delay).SetEase(item.Ease).Pause().OnStart(() => {
                        item.TweenObject.SetActive(true);
                    });
                }
                else
                {
                    posToMove = item.EndPosition;
                    tweenObj = item.TweenObject.GetComponent<RectTransform>().DOAnchorPos(posToMove, item.Duration, false).SetLoops(item.PlayOrder == TweenInfo.PLAY_AT.PLAY_GROUP_AT_START ? 0 : item.Loops, item.LoopType).SetDelay(item.Delay).SetEase(item.Ease).Pause().OnStart(() => {
                        item.TweenObject.SetActive(true);
                    });
                }

                break;
            case TweenInfo.TWEEN_TYPE.SCALE:

                if (item.UseCurrentValue != true)
                {
                    item.TweenObject.transform.localScale = new Vector3(item.StartScale, item.StartScale, item.StartScale);
                }
                tweenObj = item.TweenObject.transform.DOScale(item.EndScale, item.Duration).SetLoops(item.PlayOrder == TweenInfo.PLAY_AT.PLAY_GROUP_AT_START ? 0 : item.Loops, item.LoopType).SetDelay(item.Delay).SetEase(item.Ease).Pause().OnStart(() => {
                    item.TweenObject.SetActive(true);
                });
                break;
            case TweenInfo.TWEEN_TYPE.ROTATE:
                if (item.UseCurrentValue != true)
                {
                    // This resets world rotation, while the tween itself works in local rotation.
                    item.TweenObject.transform.rotation = Quaternion.identity; //identity = rotation = zero
                }
                tweenObj = item.TweenObject.transform.DOLocalRotate(item.EndRotation, item.Duration, RotateMode.Fast).SetLoops(item.PlayOrder == TweenInfo.PLAY_AT.PLAY_GROUP_AT_START ? 0 : item.Loops, item.LoopType).SetDelay(item.Delay).SetEase(item.Ease).Pause().OnStart(() =>

                        {
                            
                            item.TweenObject.SetActive(true);
                        }
                    
                ).OnStepComplete(() =>
                {
                    // After each loop the end value flips between EndRotation and zero, so a
                    // looping rotation swings back and forth instead of restarting from the same
                    // start.
                    tweenObj.ChangeEndValue(item.TweenObject.transform.rotation.eulerAngles == item.EndRotation ? Vector3.zero : item.EndRotation, -1, false);
                });
                break;
        }
        // Every generated tweener is recorded so that KillAllTweens can reach the ones on
        // components, such as the CanvasGroup or RectTransform.
        TweenList.Add(tweenObj);
        return tweenObj;
    }

    #region Public methods ---------------------------------------------------------------------------------
    /// <summary>
    /// Adds new tween.
    /// For easier use in the custom editor
    /// </summary>
    public void AddNew()
    {
        Tweens.Add(new TweenInfo());
    }

    /// <summary>
    /// Adds the specified new tween.
    /// For easier use in the custom editor
    /// </summary>
    public void Add(TweenInfo t)
    {
        Tweens.Add(t);
    }

    /// <summary>
    /// Removes tween at index.
    /// For easier use in the custom editor
    /// </summary>
    public void RemoveAt(int index)
    {
        Tweens.RemoveAt(index);
    }

    /// <summary>
    /// Gets item at index.
    /// For easier use in the custom editor
    /// </summary>
    public TweenInfo GetItem(int index)
    {
        return Tweens[index];
    }

    /// <summary>
    /// Sorts by name.
    /// For easier use in the custom editor
    /// </summary>
    public void SortByName()
    {
        Tweens.Sort((x, y) => x.TweenObject.name.CompareTo(y.TweenObject.name));
    }

    /// <summary>
    /// Sorts by type.
    /// For easier use in the custom editor
    /// </summary>
    public void SortByType()
    {
        Tweens.Sort((x, y) => x.TweenType.CompareTo(y.TweenType));
    }

    /// <summary>
    /// Sorts by time.
    /// For easier use in the custom editor
    /// </summary>
    public void SortByTime()
    {
        Tweens.Sort((x, y) =>
        {
            // Event tweens are placed after timeline tweens by an offset of 9999 plus the event
            // index. For example, event 2 sorts at 10001, after any timeline position below 9999.
            float xPlayOrderPos = (x.PlayOrder == TweenInfo.PLAY_AT.PLAY_AS_EVENT ? 9999 + x.EventIndex : x.PositionInTimeline);
            float yPlayOrderPos = (y.PlayOrder == TweenInfo.PLAY_AT.PLAY_AS_EVENT ? 9999 + y.EventIndex : y.PositionInTimeline);
            return (xPlayOrderPos).CompareTo(yPlayOrderPos);
        });
    }
    #endregion

    // Potential methods to run show/hide
    public IEnumerator RunSHI(List<ShowHideInfo> shi)
    {
        foreach(ShowHideInfo si in shi)
        {
            // When true, the next entry waits for this event to finish. Otherwise the event starts
            // and the loop moves on at once.
            if (si.shouldWait)
            {
                yield return StartCoroutine(PlayTweenAtIdxCoroutine(si.EventIdx));
            }
            else
            {
                StartCoroutine(PlayTweenAtIdxCoroutine(si.EventIdx));
            }
        }
        yield return null;
    }

    /// <summary>
    /// Shows the specific event, performs the exit tween, then hides the objects
    /// Used for reward splash screen coins
    /// E.g. water effect shows up, then the splash and fish out of the water; then water
    /// hides with diving effect.
    /// </summary>
    /// <param name="shi"></param>
    /// <returns></returns>
    public IEnumerator RunSHIAndDisable(List<ShowHideInfo> shi)
    {
        foreach (ShowHideInfo si in shi)
        {
            if (si.shouldWait)
            {
                yield return StartCoroutine(PlayTweenAtIdxCoroutine(si.EventIdx));
                // Deactivating this object stops its coroutines, including this one. OnDisable
                // also runs KillAll.
                KillAllIndependentTweens();
                KillAllTweens();
                this.gameObject.SetActive(false);
            }
            else
            {
                StartCoroutine(PlayTweenAtIdxCoroutine(si.EventIdx));
            }
        }
        KillAllIndependentTweens();
        KillAllTweens();
        this.gameObject.SetActive(false);
        yield return null;
    }
}

/// <summary>
/// A class to hold the info about tweens.
/// Defines the tween properties and playing sequence.
/// </summary>
[System.Serializable]
public class TweenInfo: System.ICloneable
{
    public bool Enabled = true;
    public GameObject TweenObject; // the gameObject of the tweened UI element
    public TWEEN_TYPE TweenType = TWEEN_TYPE.NONE; // the tween type, for example move, scale, fade

    /// <summary>
    /// Tween properties.
    /// Depending on the tween type, different are used.
    /// For example, fade only uses fade values.
    /// </summary>
    [Space(2)]
    public Vector3 StartPosition;
    public Vector3 EndPosition;
    public GameObject EndGameObject;
    public float StartFade = 0;
    public float EndFade;
    public float StartScale = 1;
    public float EndScale = 1;
    public float Duration = 1;
    public Vector3 EndRotation;
    public float Delay = 0;
    public Ease Ease = Ease.OutExpo;
    public int Loops = 1;
    public LoopType LoopType = LoopType.Incremental;
    public float PositionInTimeline = 0; // the position on the timeline, used for tweens that play at start
    public PLAY_AT PlayOrder = PLAY_AT.PLAY_AT_START; // defines when the playing happens - at start, by event or as a group at start
    /// <summary>
    /// When true, the tween starts from the object's present state instead of the start values set
    /// in the inspector.
    /// </summary>
    public bool UseCurrentValue = false; // uses the current values instead of the ones in the inspector, used only in the animation editor at runtime
    /// <summary>
    /// Matched against the index passed to PlayTweenAtIdx and the ShowHideInfo entries.
    /// </summary>
    public int EventIndex = 0; // only used for events - defines which event calls this

    /// <summary>
    /// Defines the animation type.
    /// Right now there are move, fade, scale, rotate and counting up to a value.
    /// </summary>
    public enum TWEEN_TYPE
    {
        MOVE,
        FADE,
        SCALE,
        ROTATE,
        NONE,
        TO
    }

    /// <summary>
    /// Defines when the tween is to play.
    /// </summary>
    public enum PLAY_AT
    {
        PLAY_AT_START,
        PLAY_AS_EVENT,
        PLAY_GROUP_AT_START
    }

    /// <summary>
    /// Copies the fields by value. The GameObject references stay shared with the source.
    /// </summary>
    public object Clone()
    {
        return new TweenInfo()
        {
            Enabled = this.Enabled,
            TweenObject = this.TweenObject,
            TweenType = this.TweenType,
            StartPosition = this.StartPosition,
            EndPosition = this.EndPosition,
            StartFade = this.StartFade,
            EndFade = this.EndFade,
            StartScale = this.StartScale,
            EndScale = this.EndScale,
            Duration = this.Duration,
            EndRotation = this.EndRotation,
            Delay = this.Delay,
            PositionInTimeline = this.PositionInTimeline,
            Ease = this.Ease,
            Loops = this.Loops,
            LoopType = this.LoopType,
            PlayOrder = this.PlayOrder,
            EventIndex = this.EventIndex,
            UseCurrentValue = this.UseCurrentValue
    };
    }
}

/// <summary>
/// One step for RunSHI: the event number to play and whether to wait for it to finish.
/// </summary>
[System.Serializable]
public class ShowHideInfo
{
    public int EventIdx;
    public bool shouldWait;

    public ShowHideInfo(int a, bool b)
    {
        EventIdx = a;
        shouldWait = b;
    }
}
