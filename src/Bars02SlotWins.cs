/*
 * Extends SlotWins with a per-frame state machine that shows the wins of a spin one at a time on
 * payLineText and animates their symbols. In playingwins, playingstate moves from starting to
 * playing to between and back to playing, and parks in suspended while pause is set. findNextWin
 * advances winLineOffset and bails out when the list runs out or a free-spin scatter is reached.
 * showWin builds the text and plays symbol animations. A scatter during free spins raises
 * OnRetriggerFreespin, stretches display times, and adds the spins to the won free-spin data after
 * half a second.
 */
using UnityEngine;
using DG.Tweening;

public class Bars02SlotWins : SlotWins {
    /// <summary>
    /// The slot cast to BaseGame; Update and showWin read free-spin and dialog data through it.
    /// </summary>
    private BaseGame b;

    /// <summary>
    /// Raised from showWin with the scatter's spin count when it wins during free spins.
    /// </summary>
    public static event System.Action<int> OnRetriggerFreespin;
    /// <summary>
    /// Raised with an empty string when the lengthened retrigger display ends.
    /// </summary>
    public static event System.Action<string> OnRetriggerFreespinEnded;

    protected override void Start() {
        base.Start();
        // An InvalidCastException is thrown here if slot is not a BaseGame.
        b = (BaseGame)slot;
    }

    protected override void Update() {
        switch (slot.state)
        {
            default:
                break;
            case SlotState.bonusgameprompt:
                if (!b.introOutroDialog) {
                    break;
                }
                var intro = b.introOutroDialog.intro_overlay; // intentionally not used
                break;
            case SlotState.bonusgamesummary:
                if (!b.introOutroDialog) {
                    break;
                }
                var outro = b.introOutroDialog.outro_overlay; // intentionally not used
                break;
            case SlotState.bigwinprompt:
                // if not in freespins, run SlotWins normally
                if (!slot.freeSpinning) {
                    // Switching to dirty first means later frames fall into the empty dirty case
                    // instead of starting the celebration again while the coroutine runs.
                    slot.setState(SlotState.dirty);
                    StartCoroutine(startWinCelebration(lineResultData));
                } else {
                    // In free spins the big-win prompt is dropped and the slot returns straight to
                    // playing the win list.
                    slot.setState(SlotState.playingwins);
                    Logger.Info("Skipped big win because we are in free spin, back to playing wins");
                }
                break;

            case SlotState.playingwins:
                switch (playingstate)
                {
                    default:
                        break;
                    case PlayingWinsState.startingall:
                        // startingall only resets the counter and moves on; the first win is shown
                        // on the next frame by starting.
                        winDisplayCount = 0;

                        playingstate = PlayingWinsState.starting;
                        break;

                    case PlayingWinsState.starting:
                        winDisplayCount = 0;

                        // showWin also zeroes winTimeout, which the playing state then counts up.
                        showWin();
                        playingstate = PlayingWinsState.playing;
                        break;

                    case PlayingWinsState.playing:
                        // A win stays up until winTimeout passes the smaller of the two limits,
                        // since either comparison ends it; e.g. with 2 and 3 seconds it ends after
                        // 2.
                        if (winTimeout > showWinTime ||
                        winTimeout > freespinShowPlayingTime) {
                            payLineText.text = "";
                            winTimeout = 0;
                            restoreWinSymbols();

                            // Both limits are restored and the end event fires, so the lengthened
                            // timing applies to the retriggering scatter win only.
                            if (showingRetriggerRespin) {
                                freespinShowPlayingTime = ResetFreespinShowPlayingTime;
                                showWinTime = ResetShowWinTime;

                                if (OnRetriggerFreespinEnded != null) {
                                    OnRetriggerFreespinEnded("");
                                }
                                showingRetriggerRespin = false;
                            }
                            playingstate = PlayingWinsState.between;
                            // The returned index is ignored; the call moves winLineOffset and may
                            // bail out of showing wins.
                            findNextWin();
                        } else {
                            winTimeout += Time.deltaTime;
                        }
                        break;

                    case PlayingWinsState.between:
                        // pause is checked only between wins, so a win already on screen runs to
                        // its end.
                        if (pause) {
                            playingstate = PlayingWinsState.suspended;
                        } else {
                            // The gap reuses winTimeout, which was zeroed when the previous win
                            // ended.
                            if (winTimeout > delayBetweenShowingWins) {
                                playingstate = PlayingWinsState.playing;
                                showWin();
                                winTimeout = 0;
                            } else {
                                winTimeout += Time.deltaTime;
                            }
                        }
                        break;

                    case PlayingWinsState.suspended:
                        if (!pause) {
                            playingstate = PlayingWinsState.between;
                        }
                        break;
                }

                break;
                case SlotState.dirty:
                break;
        }
    }


    /// <summary>
    /// Returns -1 on an empty list without moving the offset. If the current entry is a free_spins
    /// scatter it bails and keeps the offset, so nothing after it is shown. Otherwise it steps
    /// forward one and bails once past the end; with 3 results, offset 2 becomes 3 and bails.
    /// </summary>
    private int findNextWin() {
        if (lineResultData.Count == 0) {
            return -1;
        }
        SlotWinData meow = (lineResultData).Count > winLineOffset
            ? lineResultData[winLineOffset]
            : null;
        if (meow != null && meow.type == "payline_scatter" && meow.paytable.feature_name == "free_spins") {
            bailFromSlotWins();
            return winLineOffset;
        }
        winLineOffset++;
        if (winLineOffset >= lineResultData.Count) {
            bailFromSlotWins();
        }
        return winLineOffset;
    }

    /// <summary>
    /// A negative offset shows nothing and leaves winTimeout untouched.
    /// </summary>
    private void showWin() {
        if (winLineOffset < 0) {
            return;
        }

        winDisplayCount++;
        // One-based number for the "n/total" prefix.
        var currentWinNumber = winLineOffset + 1;
        currentWin = (lineResultData).Count > winLineOffset
            ? lineResultData[winLineOffset]
            : null;
        if (currentWin != null) 
        {
            SlotWinPaytable payTab = currentWin.paytable;
            int payTabSymbol = payTab.symbol;

            // Paytable credits scale by wager over base bet and by the tumbler multiplier; wager
            // 50, bet 10, 4 credits and multiplier 1 show 20.
            var betAmount = slot.lastWager / slot.basicInfo.bet;
            var tumblerMult = slot.getTumblerGameMultiplier();
            var showWinnings = Localization.GetFormattedNumber(betAmount * currentWin.credits * tumblerMult);
            string[] fSymbs = slot.symbols;
            string[] wilds = slot.basicInfo.wilds;
            string winSymbName;
            winSymbName = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.commonSymbols.getCommonName(currentWin.symbol);
            // During free spins the free-spin game's payline table is used when it exists.
            var theWinningPayLines = slot.freeSpinning && (slot.freespinGame != null)
                ? slot.freespinGame.payLines
                : slot.payLines;
            switch (currentWin.type) {
            case "payline_left":

                // Everything after the first four characters of the line key is shown as the line
                // number.
                var lineIndex = currentWin.line.Substring(4);
                var echoFreeSpin = (slot.freeSpinning) ? "FREE SPIN WIN! " : "";

                // Without a symbolArray the text gives count and one symbol name; with one, the
                // names of all listed symbols are joined and uppercased.
                if (currentWin.symbolArray == null) {
                    payLineText.text = echoFreeSpin + currentWinNumber + "/" + NumWins + ": " 
                        + currentWin.count + " X " 
                        + winSymbName + " PAYS " + showWinnings + " ON LINE " + lineIndex;
                } else {
                    var combinedSymbName = "";
                    for (var i = 0; i < currentWin.symbolArray.Length; ++i) {
                        var symbInd = currentWin.symbolArray[i];
                        var fSymb = slot.symbols[symbInd];
                        var symName = Singleton<ApplicationManager>.Instance.GameDataLoaderComponent.commonSymbols.getCommonName(fSymb);
                        combinedSymbName = combinedSymbName + symName + " ";
                    }

                    payLineText.text = echoFreeSpin + currentWinNumber + "/" + NumWins + ": " 
                        + combinedSymbName.ToUpper() 
                        + "PAYS " + showWinnings + " ON LINE " + lineIndex;
                }
        
                if (theWinningPayLines.ContainsKey(currentWin.line)) {
                    // needProcessing turns false at the first position that is neither the paid
                    // symbol nor wild, so no later position on the line is animated.
                    var needProcessing = true;
                    var line_pos = theWinningPayLines[currentWin.line];
                    // line_pos holds reel and row pairs in two columns, so Length/2 is the number
                    // of positions.
                    var count = line_pos.Length/2;
                    for (var i = 0; i < count; ++i) {
                        var x = line_pos[i, 0];
                        var y = line_pos[i, 1];
                        SlotReel r = slot.reels[x];
                        GameObject sb = getWinSymbol(r, y);
                        var init_SS = sb.GetComponent<SlotSymbol>();
                        var base_symbIndex = init_SS.symbolIndex;
                        var resolveIndex = init_SS.resolveIndex;
                        var resolveName = fSymbs.Length > base_symbIndex ? fSymbs[base_symbIndex] : "undefined";
                        // A position counts as wild if its name is in wilds or its index is in the
                        // paytable's symbolArray, but only when wilds is non-null.
                        var isWild = wilds != null
                            && (System.Array.IndexOf(wilds, resolveName) >= 0
                            || (payTab.symbolArray != null
                                && System.Array.IndexOf(payTab.symbolArray, base_symbIndex) >= 0));
 
                        if (needProcessing) {
                            if ((base_symbIndex == payTabSymbol || resolveIndex == payTabSymbol) || isWild) {
                                // Rows are passed to playWinningAnim one-based.
                                playWinningAnim(sb, r, y + 1);
                            } else {
                                needProcessing = false;
                                continue;
                            }
                        }
                    }
                }
                break;

            case "payline_scatter":
        
                var numFreespins = currentWin.count;
                // A scatter retriggers only while free spinning; in the base game it is just
                // animated.
                if (numFreespins > 0 && b.freeSpinning) {
                    if (OnRetriggerFreespin != null) {
                        OnRetriggerFreespin( numFreespins );
                    }
                    freespinShowPlayingTime = ShowRetriggerRespinTime;  
                    showWinTime = ShowRetriggerRespinTime;
                    // The spins are added half a second later, and only if wonFreespinSlotWinData
                    // exists at that moment.
                    DOVirtual.DelayedCall(0.5f, () => {
                        if (b.wonFreespinSlotWinData != null) {
                            b.wonFreespinSlotWinData.count += numFreespins;
                        }
                    });
                    showingRetriggerRespin = true;
                }

                var pt = currentWin.paytable.symbol;
                // Scatter wins scan the whole grid and animate each symbol whose base or resolved
                // index matches the paytable symbol.
                for (int ri = 0; ri < slot.numberOfReels; ri++) {
                    SlotReel wr = slot.reels[ri];		
				    for (int yy = 0; yy < slot.reelHeight; yy++) {
					    GameObject sb = getWinSymbol(wr, yy);
					
					    if (sb != null) {
                            var init_SS = sb.GetComponent<SlotSymbol>();
						    var base_symbIndex = init_SS.symbolIndex;
						    var resolveIndex = init_SS.resolveIndex;
						
						    {
							    if (base_symbIndex == pt || resolveIndex == pt)
							    {
								    playWinningAnim(sb, wr, yy + 1);
							    }
						    }
					    }
				    }			
			    }
                break;

            }
		}		
		
		// winTimeout restarts for each shown win, even when no entry exists at the offset.
		winTimeout = 0;
        // currentWin is null here when the offset is past the end of the list.
        DoOnShowSlotWin(currentWin);
	}
}
