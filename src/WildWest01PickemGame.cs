/*
 * Runs a three-round pick'em bonus driven by a string data dictionary. layoutPickemGame collects
 * the round objects, fills text templates with prizes scaled by the bet multiplier, and fades in
 * the intro panel. Closing the intro starts round 0. Tapping a round's board enables its picks,
 * and a pick builds a DOTween sequence that reveals the chosen item, plays a sound, staggers
 * reveals of the other items, then calls OnRoundWon or OnRoundLost. Wins advance currentRound up
 * to the outro, and OnCloseOutro restores the base game and destroys this object.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using CommonExtensions;

public class WildWest01PickemGame : PickemGame
{
    /// <summary>
    /// Seconds into a pick sequence at which the right or wrong sound plays.
    /// </summary>
    public float revealAudioClipDelay = 0.1f;
    /// <summary>
    /// Sequence time of the first unpicked item's reveal; each later reveal adds
    /// revealDelayPerPick.
    /// </summary>
    public float revealDelay = 1.5f;
    public float revealDelayPerPick = 0.5f;
    /// <summary>
    /// Parent whose direct children are the rounds, in order; each is searched for Picks, board and
    /// End children.
    /// </summary>
    public GameObject roundsGO;

    public GameObject blackPanel;
    public AudioClip rightPickAudioClip;
    public AudioClip wrongPickAudioClip;

    /// <summary>
    /// When true, items show prize text from data; when false, their reward objects are hidden.
    /// </summary>
    public bool useShowReward = false;

    private RoundInfo[] roundInfos;
    /// <summary>
    /// Zero-based index into roundInfos, unlike the one-based round numbers in button params.
    /// </summary>
    private int currentRound;

    void Start()
    {
        SetCanvasScale();
    }

    public override void SetCanvasScale()
    {
        // d is the inverse of AdjustedScale capped at 1: AdjustedScale 2 gives 0.5, and 0.8 gives
        // 1.25, capped to 1.
        float ff = 1.0f / CanvasInitializer.AdjustedScale;
        float d = ((ff < 1.0f) ? ff : 1.0f);
        base.SetCanvasScale();
        if (roundsGO != null)
        {
            roundsGO.transform.localScale = new Vector3(d, d, 1.0f);
            Image[] imgA = roundsGO.transform.GetComponentsInChildren<UnityEngine.UI.Image>(true);
            // Images named bg get the reciprocal scale, cancelling roundsGO's shrink; with d 0.5
            // they get 2.
            foreach (Image im in imgA) if (im.name == "bg") im.transform.localScale = new Vector3(1.0f / d, 1.0f / d, 1.0f);
        }
    }

    /// <summary>
    /// Reapplied on layout changes so the scale tracks the current canvas.
    /// </summary>
    void OnRectTransformDimensionsChange()
    {
        SetCanvasScale();
    }

    private void OnCanvasHierarchyChanged()
    {
        SetCanvasScale();
    }


    // RoundPack //
    // RoundGO //
    // Picks //
    // hide1...

    void InitializeRounds(System.Collections.Generic.Dictionary<string, string> data = null)
    {
        if (roundsGO != null)
        {
            // One RoundInfo per direct child of roundsGO, in child order.
            int rPC = roundsGO.transform.childCount; // RoundCount
            roundInfos = new RoundInfo[rPC];
            for (int ri = 0; ri < rPC; ri++)
            {
                GameObject rpGO = roundsGO.transform.GetChild(ri).gameObject;
                roundInfos[ri].roundGO = rpGO;
                // Every round starts hidden; startNextRound fades in the current one.
                rpGO.SetActive(false);
                Transform rpPicksT = rpGO.transform.Find("Picks");
                if (rpPicksT != null)
                {
                    GameObject rpPicksGO = rpPicksT.gameObject;
                    int pc = rpPicksGO.transform.childCount;
                    roundInfos[ri].picks = new List<GameObject>();
                    for (int px = 0; px < pc; px++)
                    {
                        int pxx = px + 1;
                        // Picks are found by the names hide1, hide2 and so on, so list index i
                        // holds hide(i+1), matching pick number minus one in OnPickItem.
                        GameObject p = rpPicksGO.transform.Find("hide" + pxx).gameObject;
                        roundInfos[ri].picks.Add(p);
                    }
                }
                else Debug.Log("_WildWest01PickemGame.InitializeRounds round i=" + ri + " had no Picks!");

                Transform brdT = rpGO.transform.Find("board");
                if (brdT != null)
                {
                    GameObject brd = brdT.gameObject;
                    roundInfos[ri].board = brd;
                }
                else Debug.Log("_WildWest01PickemGame.InitializeRounds round i=" + ri + " had no board!");

                Transform eT = rpGO.transform.Find("End");
                if (eT != null)
                {
                    GameObject eP = eT.gameObject;
              
                    roundInfos[ri].end = eP;
                }
                else Debug.Log("_WildWest01PickemGame.InitializeRounds round i=" + ri + " had no End!");
            }
        }
    }

    public override bool layoutPickemGame(BaseGame bg, System.Collections.Generic.Dictionary<string, string> data)
    {
        bool ret = true;
    
        // pickOrder is left at 0 and later read by OnPickItem for the chosen item's prize key, so
        // that key ends in .prize0.
        pickOrder = 0;

        // Indexes 0 to 2 are used below, so roundsGO needs at least three rounds with board and
        // End objects.
        InitializeRounds(data);

        // Texts hold String.Format templates; {0} receives round1.prize0 times the bet multiplier,
        // and tmpt_amt1 shows the same amount plainly.
        TMPFormat(roundInfos[0].end.transform.Find("tmpt_main1").gameObject, multiplyDataAtKeyByBetMultiplier("round1.prize0"));
        roundInfos[0].end.transform.Find("tmpt_amt1").gameObject.GetComponent<TextMeshProUGUI>().text = multiplyDataAtKeyByBetMultiplier("round1.prize0");

        // Each later round's board announces the previous round's reward: round 2's board gets
        // round1.reward.
        TMPFormat(roundInfos[1].board.transform.Find("tmpt_main2").gameObject, multiplyDataAtKeyByBetMultiplier("round1.reward"));

        TMPFormat(roundInfos[1].end.transform.Find("tmpt_main1").gameObject, multiplyDataAtKeyByBetMultiplier("round2.prize0"));

        // Raw prizes are summed before scaling, so End panels show running totals: prizes 100 and
        // 50 with multiplier 3 read 450.
        int prize1x = getDataAtKeyOrZero("round1.prize0");
        int prize2x = getDataAtKeyOrZero("round2.prize0");
        int prize1and2 = prize1x + prize2x;

        roundInfos[1].end.transform.Find("tmpt_amt1").gameObject.GetComponent<TextMeshProUGUI>().text = multiplyIntByBetMultiplier(prize1and2);

        TMPFormat(roundInfos[2].board.transform.Find("tmpt_main2").gameObject, multiplyDataAtKeyByBetMultiplier("round2.reward"));

        TMPFormat(roundInfos[2].end.transform.Find("tmpt_main1").gameObject, multiplyDataAtKeyByBetMultiplier("round3.prize0"));

        int prize3x = getDataAtKeyOrZero("round3.prize0");
        int totalPrizeWon = prize1x + prize2x + prize3x;
        roundInfos[2].end.transform.Find("tmpt_amt1").gameObject.GetComponent<TextMeshProUGUI>().text = multiplyIntByBetMultiplier(totalPrizeWon);

        // OUTRO

        TMPTFormat(outroTmptSub, multiplyDataAtKeyByBetMultiplier("round3.reward"));
        // The outro amount is the total of all three round prizes.
        outroTmptAmt.text = multiplyIntByBetMultiplier(totalPrizeWon);

        // SHOW
        gameObject.SetActive(true);
        // The outro stays hidden until layoutOutro fades it in.
        outroPanel.SetActive(false);
        pickemPanel.FadeIn(0.5f);

        return ret;
    }

    /// <summary>
    /// Closes the intro and starts play from the first round.
    /// </summary>
    public void OnClosePickemIntro()
    {
        pickemPanel.SetActive(false);
        currentRound = 0;
        startNextRound();
    }

    /// <summary>
    /// Shows only the round at currentRound, with its picks disabled; every other round and its End
    /// panel are hidden.
    /// </summary>
    void startNextRound()
    {
        pickemPanel.SetActive(false);
        outroPanel.SetActive(false);

        roundsGO.SetActive(true);
        roundsGO.FadeIn(1.0f);
         
        for (int i = 0; i < roundInfos.Length; i++)
        {
            if (i == currentRound)
            {
                if (roundInfos[i].roundGO != null) roundInfos[i].roundGO.FadeIn(0.5f);
                else Debug.Log("_WildWest01PickemGame.OnShowRoundIntro roundGO was null!");
                // Picks stay non-interactive until OnPlayRound enables them after the board is
                // tapped.
                enableRoundPicks(roundInfos[i], false);
            }
            else
            {
                roundInfos[i].roundGO.SetActive(false);
                roundInfos[i].end.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sets interactable on each pick's Button, enabling by default; missing objects or buttons are
    /// logged and skipped.
    /// </summary>
    void enableRoundPicks(RoundInfo roundInfo, bool inter = true)
    {
        int vc = roundInfo.picks.Count;
        if (vc > 0)
        {
            for(int vi = 0; vi < vc; vi++)
            {
                GameObject pickGameObject = roundInfo.picks[vi];
                if (pickGameObject)
                {
                    Button pickButton = Common.SafeComponent(pickGameObject, typeof(Button)) as Button;
                    if (pickButton) pickButton.interactable = inter;
                    else Debug.Log("_WildWest01PickemGame.enableRoundPicks inter=" + inter + " pickButton was null!");
                }
                else Debug.Log("_WildWest01PickemGame.enableRoundPicks inter=" + inter + " pickGameObject was null!");
            }
        }
    }

    // Round_#_Tapped_Reaction
    public void OnPlayRound(string param)
    {
        // param is the one-based round number; int.Parse throws on non-numeric text.
        int rn = int.Parse(param);
        if (rn >= 0 && rn <= roundInfos.Length && roundInfos.Length > 0)
        {
            // Round 1 maps to roundInfos[0].
            RoundInfo roundInfo = roundInfos[rn - 1];
            // Hides the round's board and makes its picks tappable.
            roundInfo.board.FadeOut(0.5f);
            enableRoundPicks(roundInfo);
        }
        else Debug.Log("_WildWestPickemGame.OnPlayRound ! param=" + param);
    }

    // Round_#_Pick_#
    public override void OnPickItem(string param) // rn.pn
    {
        // param has the form round.pick, both one-based: "2.3" selects hide3 of roundInfos[1].
        string[] sv = param.Split('.');
        string sr = sv[0]; // round number
        string sp = sv[1]; // pick number
        int roundNumber = int.Parse(sr);
        if (roundInfos.Length >= roundNumber)
        {
            RoundInfo roundInfo = roundInfos[roundNumber - 1];
            // Disables every pick at once, so another tap cannot start a second sequence.
            enableRoundPicks(roundInfo, false);
            int pickNumber = int.Parse(sp);
            GameObject pgo = roundInfo.picks[pickNumber - 1];
            GameObject reward = pgo.transform.Find("reward").gameObject;
            GameObject outlaw = pgo.transform.Find("outlaw").gameObject;
            GameObject prop = pgo.transform.Find("prop").gameObject;

            // The outcome comes from data, not from which item was tapped: roundN.winner equal to
            // "true" is a right pick, and any other value or a missing key is a wrong one.
            bool rightPick = (data.ContainsKey("round" + roundNumber + ".winner") && data["round" + roundNumber + ".winner"] == "true");

            // Effects are placed on one sequence at absolute times; the won or lost callback is
            // appended after the last of them.
            Sequence mySequence = DOTween.Sequence();
            if (prop != null)
            {
                UnityEngine.UI.Image propImage = prop.GetComponent< UnityEngine.UI.Image>();
                if (propImage != null)
                {
                    // The chosen prop fades out over one second, starting at once.
                    mySequence.Insert(0, propImage.DOFade(0, 1)); 
                }
            }

            if (outlaw != null)
            {
                // The chosen item shows its outlaw only for a right pick.
                outlaw.SetActive(rightPick);
            }

            if (reward != null)
            {
                if (useShowReward)
                {
               
                     TextMeshProUGUI tgm = reward.GetComponent<TextMeshProUGUI>();
                     if (tgm != null)
                     {
                         // With pickOrder at 0, the chosen item shows roundN.prize0.
                         string rewardKey = "round" + roundNumber + ".prize" + pickOrder;
                         string rewardValue = multiplyDataAtKeyByBetMultiplier(rewardKey);
                 
                         tgm.text = rewardValue;
                         reward.SetActive(false);
                         // The text is hidden and faded to 0 over 0.1 s, then shown; at 1 s it
                         // fades in while scaling to 2 with a bounce.
                         mySequence.Insert(0, tgm.DOFade(0, 0.1f).OnComplete(() => reward.SetActive(true)));
                         mySequence.Insert(1, tgm.DOFade(1, 0.5f));
                         mySequence.Insert(1, tgm.DOScale(2, 0.5f).SetEase(Ease.OutBounce));
                     }     
                }
                else
                {
                    reward.SetActive(false);
                }
            
            }

            // The sound fires at revealAudioClipDelay seconds, 0.1 by default.
            mySequence.InsertCallback(revealAudioClipDelay, () =>
            {
                if (rightPick)
                {
                    AudioManager.Instance.PlaySFX(rightPickAudioClip);
                }
                else
                {
                    AudioManager.Instance.PlaySFX(wrongPickAudioClip);
                }
            });

            // reveal numbers the unpicked items from 1 for their data keys; delay staggers them,
            // so with defaults three other picks reveal at 1.5, 2.0 and 2.5 s.
            int reveal = 1;
            float delay = revealDelay;
            for (int i = 0; i < roundInfo.picks.Count; i++)
            {
                GameObject p = roundInfo.picks[i];
                if (p != pgo)
                {
                    GameObject yoProp = p.transform.Find("prop").gameObject;
                    if (yoProp != null)
                    {
                        UnityEngine.UI.Image propImage = yoProp.GetComponent<UnityEngine.UI.Image>();
                        if (propImage != null)
                        {
                            mySequence.Insert(delay, propImage.DOFade(0, 1)); 
                        }        
                    }

                    GameObject yoReward = p.transform.Find("reward").gameObject;
                    if (yoReward != null)
                    {
                        if (useShowReward)
                        {
                           
                            TextMeshProUGUI tgm = yoReward.GetComponent<TextMeshProUGUI>();
                            if (tgm != null)
                            {
                                // Each unpicked item shows roundN.revealK, where K counts items in
                                // pick order, skipping the chosen one.
                                string rewardKey = "round" + roundNumber + ".reveal" + reveal;
                                string rewardValue = multiplyDataAtKeyByBetMultiplier(rewardKey);
                     
                                tgm.text = rewardValue;
                                yoReward.SetActive(true);
                                // Alpha starts at 0, so the text stays invisible until its delayed
                                // fade begins.
                                tgm.alpha = 0f;
                                mySequence.Insert(delay, tgm.DOFade(1, 0.5f));
                                mySequence.Insert(delay, tgm.DOScale(2, 0.5f).SetEase(Ease.OutBounce));
                            }     
                        }
                        else
                        {
                            yoReward.SetActive(false);
                        }
                      
                    }

                    GameObject revealedOutlaw = p.transform.Find("outlaw").gameObject;
                    if (revealedOutlaw != null)
                    {
                        string outlawKey = "round" + roundNumber + ".reveal" + reveal + ".outlaw";
                        // An unpicked item's outlaw appears at its reveal time only when
                        // roundN.revealK.outlaw is "true".
                        if (data.ContainsKey(outlawKey) && data[outlawKey] == "true")
                        {
                            mySequence.InsertCallback(delay, () => revealedOutlaw.SetActive(true));
                        }
                    }
                    delay += revealDelayPerPick;
                    reveal++;
                } // not the one we picked prop and reward
            }
            if (rightPick)
            {             
                // AppendCallback runs after the sequence's current end, so the round resolves once
                // every reveal has finished.
                mySequence.AppendCallback(delegate { OnRoundWon(roundNumber); });
            }
            else
            {
                mySequence.AppendCallback(delegate { OnRoundLost(roundNumber); });
            }
          
        }
        else Debug.Log("_WildWest01PickemGame.OnPickItem out of range! roundNumber=" + roundNumber + " param=" + param);
    }

    private string multiplyDataAtKeyByBetMultiplier(string key)
    {
        // A null, empty or missing key yields an empty string instead of throwing; a present value
        // must still parse as an integer.
        if (key == null || key == "" || key == String.Empty || !data.ContainsKey(key)) {
            return ""; 
        }

        return multiplyStringByBetMultiplier(data[key]);
    }

    private string multiplyStringByBetMultiplier(string v)
    {
        if (v == null || v == "" || v == String.Empty)
        {
            return "";
        }
        int vi = int.Parse(v);

        return multiplyIntByBetMultiplier(vi);
    }

    private string multiplyIntByBetMultiplier(int vi)
    {
        // The multiplier is lastWager divided by the base bet in integer division: a wager of 250
        // on a bet of 100 gives 2. Without a game, or with a bet of 0, it is 1.
        long betMultiplier = (bg == null || bg.basicInfo.bet == 0) ? 1 : bg.lastWager / bg.basicInfo.bet;
        // Multiplying an int by a long gives a long, so large prizes do not overflow int.
        string formatted = Localization.GetFormattedNumber(vi * betMultiplier);
        return formatted;
    }

    private int getDataAtKeyOrZero(string key)
    {
        // Missing or empty keys count as 0, so prize sums tolerate absent rounds.
        if (key == null || key == "" || key == String.Empty || !data.ContainsKey(key)) return 0;
        int v = int.Parse(data[key]);
        return v;
    }

    /// <summary>
    /// After a wrong pick, all picks fade out and the round's End panel is shown; currentRound does
    /// not advance.
    /// </summary>
    void OnRoundLost(int roundNumber)
    {
        if (roundInfos.Length >= roundNumber)
        {
            RoundInfo roundInfo = roundInfos[roundNumber - 1];
            enableRoundPicks(roundInfo, false);
            for (int i = 0; i < roundInfo.picks.Count; i++) {
                roundInfo.picks[i].FadeOut(0.5f);
            }
            
            GameObject end = roundInfo.end;
            if (end != null)
            {
                end.SetActive(false);
                // With no wait, the end action runs after the 0.1 s fade and its deactivation,
                // then reactivates end and fades it in.
                fadeOutAfter(end, 0.0f, 0.1f, () => {
                    end.SetActive(true);
                    end.FadeIn(0.5f);
                });
            }
            else
            {
                Debug.Log("_WildWest01PickemGame.OnRoundLost no end for roundNumber=" + roundNumber + "!");
                // Without an End panel, the game goes straight to the outro.
                layoutOutro();
            }
        } else Debug.Log("_WildWest01PickemGame.OnRoundLost out of range roundNumber=" + roundNumber);
    }

    /// <summary>
    /// Formats a TextMeshProUGUI found on go, via TMPTFormat.
    /// </summary>
    void TMPFormat(GameObject go, params string[] args)
    {
        TextMeshProUGUI t = go.GetComponent<TextMeshProUGUI>();
        TMPTFormat(t, args);
    }

    /// <summary>
    /// The component's current text serves as the format template, so a second call would format
    /// already-filled text. Literal \n sequences in the result become newlines.
    /// </summary>
    void TMPTFormat(TextMeshProUGUI t, params string[] args)
    {
        string s = t.text;
        string ss;
        object[] argz = args;
        ss = String.Format(s, argz);
        t.text = ss.Replace("\\n", "\n");
    }

    /// <summary>
    /// After a win, roundsGO waits 1 s and fades out over 2 s. Then the next round starts, or,
    /// after the last round, the outro appears.
    /// </summary>
    void OnRoundWon(int roundNumber)
    {
        fadeOutAfter(roundsGO, 1.0f, 2.0f, () => {
            currentRound++;
            if (currentRound < roundInfos.Length) {
                startNextRound();
            }
            else {
                layoutOutro();
            }
        });
    }

    /// <summary>
    /// After timeToHide seconds, fades go's CanvasGroup (added if absent) to 0 over fadeTime, then
    /// deactivates go and calls endAction. The onCompleteDone flag lets that completion body run
    /// only once.
    /// </summary>
    void fadeOutAfter(GameObject go, float timeToHide = 1.0f, float fadeTime = 2.0f, System.Action endAction = null)
    {
        Run r = null;
        bool onCompleteDone = false;
        r = Run.After(timeToHide, () =>
        {
            CanvasGroup cg = go.GetComponent<CanvasGroup>();
            if (cg == null) cg = go.AddComponent<CanvasGroup>();

            cg.DOFade(0, fadeTime).OnComplete(() => {
                if (!onCompleteDone)
                {
                    r.Abort();
                    // The go check covers an object destroyed during the wait.
                    if (go) go.SetActive(false);
                    if (endAction != null) endAction();
                    onCompleteDone = true;
                }
            });
        });
    }

    /// <summary>
    /// Forwards to OnCloseOutro whatever param holds.
    /// </summary>
    public void OnRoundEndFinish(string param)
    {
        OnCloseOutro();
    }

    /// <summary>
    /// Hides the intro and rounds and fades in the outro; always returns true.
    /// </summary>
    bool layoutOutro()
    {
        bool ret = true;
        if (pickemPanel) pickemPanel.SetActive(false);
        if (roundsGO) roundsGO.SetActive(false);
        if (outroPanel) outroPanel.FadeIn(0.5f);

        return ret;
    }

    /// <summary>
    /// Hides every panel, then restores the base game: payout back to origLastPayout, free-spin
    /// flags cleared, and state set to the bonus-game prompt before SlotWins is notified.
    /// </summary>
    public override void OnCloseOutro()
    {
        if (pickemPanel) pickemPanel.SetActive(false);
        if (roundsGO) roundsGO.SetActive(false);
        if (outroPanel) outroPanel.SetActive(false);

        bg.lastPayout = bg.origLastPayout;
        bg.SetUIWagerPayout(false);
        unlockScreenOrientation();

        bg.freeSpinning = false;
        bg.freespinPending = false;

        bg.setState(SlotState.bonusgameprompt);
        bg.SetPlayingWinsState();

        SlotWins sw = Common.SafeComponent(bg.gameObject, typeof(SlotWins)) as SlotWins;
        if (sw) sw.OnPickemGameClosed();

        // The win celebration is started only for a positive original payout.
        if (bg.origLastPayout > 0)
        {
            StartCoroutine(bg.startWinCelebration(bg.origLastPayout));
        }
        gameObject.SetActive(false);
        // Destroy takes effect at frame end, so the lines below still run.
        Destroy(gameObject);

        // The base game's pickem object, possibly this same one, is also destroyed, and its
        // reference is cleared.
        if (bg.pickemGame != null) Destroy(bg.pickemGame.gameObject);
        bg.pickemGame = null;

    }
}
