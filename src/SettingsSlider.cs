/*
 * Shows an On or Off object based on AudioManager's sound or music mute flag, and flips that flag
 * when toggled.
 */
using UnityEngine;

public class SettingsSlider : MonoBehaviour
{
    public GameObject Off, On;

    public enum SETTINGS
    {
        SOUND = 1,
        MUSIC = 2,
        NOTIFICATIONS = 3,
    }
    public SETTINGS Handles;

    void Start()
    {
        SliderStatus();
    }

    /// <summary>
    /// Start and OnEnable both refresh the switch, so it reflects the current mute state each time
    /// it is shown.
    /// </summary>
    void OnEnable()
    {
        SliderStatus();
    }

    void SliderStatus()
    {
        if(isMuted()) {
            Off.SetActive(true);
            On.SetActive(false);
        } else {
            On.SetActive(true);
            Off.SetActive(false);
        }
    }

    public bool isMuted()
    {
        if (Handles == SETTINGS.SOUND)
        {
            return Singleton<AudioManager>.Instance.isSoundMuted;
        }
        else if (Handles == SETTINGS.MUSIC)
        {
            return Singleton<AudioManager>.Instance.isMusicMuted;
        }
        
        // NOTIFICATIONS, or any other value, counts as not muted, so that switch always shows On
        // and Toggle leaves it unchanged.
        return false;
    }

    public void Toggle()
    {
        if (Handles == SETTINGS.SOUND)
        {
            Singleton<AudioManager>.Instance.ToggleSound();
        }
       
        if (Handles == SETTINGS.MUSIC)
        {
            Singleton<AudioManager>.Instance.ToggleMusic();
        }
        
        SliderStatus();
    }
}
