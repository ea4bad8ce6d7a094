using System;
using System.Collections;
using UnityEngine;
using TMPro;

/// <summary>
/// The big win, mega win and five-of-a-kind celebration: shows the panel for the win type, counts
/// the credits up, and when done puts the slot into the state it was asked to return to.
/// </summary>
public class BigWinEffects : Singleton<BigWinEffects>
{
    public enum BIG_WIN_TYPE
    {
        BIG_WIN,
        MEGA_WIN,
        FIVE_OF_A_KIND,
    }

    public static event Action<BIG_WIN_TYPE> OnShowBigWin;
    public static event Action OnBigWinLoop;
    public static event Action OnBigWinComplete;

    public GameObject bigWinPanel;
    public GameObject megaWinPanel;
    public GameObject fiveOfAKindPanel;
    public TMP_Text amountText;

    public float bigWinDuration = 4f;
    public float megaWinDuration = 6f;
    public float fiveOfAKindDuration = 3f;
    // Part of the duration spent counting the credits up; the rest holds the final amount.
    public float countUpPortion = 0.7f;

    private Coroutine playing;

    void Awake()
    {
        hidePanels();
    }

    /// <summary>
    /// Starts the celebration and returns how long it lasts in seconds. At the end the slot is
    /// put into returnState, unless its state changed meanwhile.
    /// </summary>
    public float ShowBigWin(long credits, BIG_WIN_TYPE type, SlotState returnState)
    {
        float duration = bigWinDuration;
        switch (type)
        {
            case BIG_WIN_TYPE.MEGA_WIN:
                duration = megaWinDuration;
                break;
            case BIG_WIN_TYPE.FIVE_OF_A_KIND:
                duration = fiveOfAKindDuration;
                break;
        }

        if (playing != null)
        {
            StopCoroutine(playing);
            playing = null;
            hidePanels();
        }

        Logger.Info("BigWinEffects.ShowBigWin " + type + " credits=" + credits + " duration=" + duration);
        playing = StartCoroutine(playBigWin(credits, type, returnState, duration));
        return duration;
    }

    private IEnumerator playBigWin(long credits, BIG_WIN_TYPE type, SlotState returnState, float duration)
    {
        GameObject slotObject = GameObject.Find("SlotsBaseGame");
        Slot slot = slotObject != null ? slotObject.GetComponent<Slot>() : null;
        SlotState stateAtStart = slot != null ? slot.state : returnState;

        GameObject panel = getPanel(type);
        if (panel != null)
        {
            panel.SetActive(true);
        }

        if (OnShowBigWin != null)
        {
            OnShowBigWin(type);
        }

        // Count the credits up
        if (OnBigWinLoop != null)
        {
            OnBigWinLoop();
        }
        float countUpTime = duration * countUpPortion;
        float elapsed = 0f;
        while (elapsed < countUpTime)
        {
            elapsed += Time.deltaTime;
            long shown = (long)(credits * Mathf.Clamp01(elapsed / countUpTime));
            setAmount(shown);
            yield return null;
        }
        setAmount(credits);

        if (OnBigWinComplete != null)
        {
            OnBigWinComplete();
        }

        yield return new WaitForSeconds(duration - countUpTime);

        hidePanels();
        playing = null;

        // Back to where the caller wanted the slot, unless something else has moved it on.
        if (slot != null && slot.state == stateAtStart && slot.state != returnState)
        {
            slot.setState(returnState);
        }
    }

    private GameObject getPanel(BIG_WIN_TYPE type)
    {
        switch (type)
        {
            case BIG_WIN_TYPE.MEGA_WIN:
                return megaWinPanel;
            case BIG_WIN_TYPE.FIVE_OF_A_KIND:
                return fiveOfAKindPanel;
            default:
                return bigWinPanel;
        }
    }

    private void setAmount(long credits)
    {
        if (amountText != null)
        {
            amountText.text = Localization.GetFormattedNumber(credits);
        }
    }

    private void hidePanels()
    {
        if (bigWinPanel != null)
        {
            bigWinPanel.SetActive(false);
        }
        if (megaWinPanel != null)
        {
            megaWinPanel.SetActive(false);
        }
        if (fiveOfAKindPanel != null)
        {
            fiveOfAKindPanel.SetActive(false);
        }
    }
}
