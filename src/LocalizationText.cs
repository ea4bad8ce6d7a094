using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Puts the localized text for LocKey into the TMP_Text on this object, again whenever the loc
/// file arrives. Tournament texts append "_" and the tournament key to LocKey.
/// </summary>
public class LocalizationText : MonoBehaviour
{
    public string LocKey;
    public bool AppendTournamentKey;
    [HideInInspector]
    public string TournamentKey;

    void Start()
    {
        UpdateLoc();
    }

    void OnEnable()
    {
        if (Singleton<ApplicationManager>.Instance && Singleton<ApplicationManager>.Instance.EvtQueue != null)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Subscribe(Constants.EVENT_TYPE.LOCALIZATION_LOADED, UpdateLoc);
        }
    }

    void OnDisable()
    {
        if (Singleton<ApplicationManager>.Instance && Singleton<ApplicationManager>.Instance.EvtQueue != null)
        {
            Singleton<ApplicationManager>.Instance.EvtQueue.Unsubscribe(Constants.EVENT_TYPE.LOCALIZATION_LOADED, UpdateLoc);
        }
    }

    public void UpdateLoc(object o = null, EventArgs e = null)
    {
        if (string.IsNullOrEmpty(LocKey))
        {
            return;
        }
        string key = LocKey;
        if (AppendTournamentKey && !string.IsNullOrEmpty(TournamentKey))
        {
            key = LocKey + "_" + TournamentKey;
        }
        TMP_Text text = GetComponent<TMP_Text>();
        if (text != null)
        {
            text.text = Localization.GetLocString(key);
        }
    }
}
