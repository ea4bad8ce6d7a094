/*
 * Plays one background music track and any number of overlapping sound effects, and keeps the two
 * mute settings. Awake creates the music source and reads both settings, so every other call
 * relies on Awake having run first. Effects use a pool of sources that grows on demand: PlaySFX
 * takes the first idle source or adds another, and StopSFX, IsClipPlaying and ToggleSound walk the
 * same list. Music muting combines the stored setting with a separate ad flag in applyMusicMute,
 * so either one can silence the music without losing the other.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays background music on one source and sound effects on a pool of sources. The music and
/// sound mute settings are kept in PlayerPrefs.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    private AudioSource musicSource;
    private List<AudioSource> sfxSources = new List<AudioSource>();

    private bool musicMuted = false;
    private bool soundMuted = false;
    // Set while an ad plays; the user's own music setting is kept underneath.
    private bool musicMutedForAd = false;

    public bool isMusicMuted
    {
        get { return musicMuted; }
    }

    public bool isSoundMuted
    {
        get { return soundMuted; }
    }

    void Awake()
    {
        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.playOnAwake = false;
        // Settings are stored as bool strings, so a missing key reads as False, and stored text
        // other than True or False makes Convert.ToBoolean throw.
        musicMuted = Convert.ToBoolean(PersistentDataManager.GetString(Constants.PPREF.SETTINGS_MUSIC_MUTED, false.ToString()));
        soundMuted = Convert.ToBoolean(PersistentDataManager.GetString(Constants.PPREF.SETTINGS_SOUND_MUTED, false.ToString()));
        applyMusicMute();
    }

    public void PlaySFX(AudioClip clip, float vol = 1f, bool loop = false)
    {
        // While sound is muted, new effects are dropped instead of being started silently.
        if (clip == null || soundMuted)
        {
            return;
        }
        AudioSource source = freeSfxSource();
        source.clip = clip;
        source.volume = vol;
        source.loop = loop;
        source.Play();
    }

    public void StopSFX(AudioClip clip)
    {
        foreach (AudioSource source in sfxSources)
        {
            if (source.clip == clip && source.isPlaying)
            {
                source.Stop();
            }
        }
    }

    public bool IsClipPlaying(AudioClip clip)
    {
        if (clip == null)
        {
            return false;
        }
        if (musicSource.clip == clip && musicSource.isPlaying)
        {
            return true;
        }
        foreach (AudioSource source in sfxSources)
        {
            if (source.clip == clip && source.isPlaying)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Starts clip from the beginning as the background music, replacing what was playing.
    /// </summary>
    public void PlayMusic(AudioClip clip, float vol, bool loop = false)
    {
        if (clip == null)
        {
            return;
        }
        musicSource.clip = clip;
        musicSource.volume = vol;
        musicSource.loop = loop;
        musicSource.Play();
    }

    /// <summary>
    /// Keeps clip going if it is already the music; otherwise starts it, looping.
    /// </summary>
    public void ResumeMusicClip(AudioClip clip, float vol)
    {
        if (clip == null)
        {
            return;
        }
        // If the same clip is already playing, only its volume changes. If it is the music clip
        // but stopped, it restarts from the beginning and loops.
        if (musicSource.clip == clip && musicSource.isPlaying)
        {
            musicSource.volume = vol;
            return;
        }
        PlayMusic(clip, vol, true);
    }

    public void StopAllMusic()
    {
        musicSource.Stop();
    }

    public void MuteAllMusic()
    {
        musicMutedForAd = true;
        applyMusicMute();
    }

    public void RestoreMuteAllMusic()
    {
        musicMutedForAd = false;
        applyMusicMute();
    }

    public void ToggleMusic()
    {
        musicMuted = !musicMuted;
        PersistentDataManager.SetString(Constants.PPREF.SETTINGS_MUSIC_MUTED, musicMuted.ToString());
        PersistentDataManager.Save();
        applyMusicMute();
    }

    public void ToggleSound()
    {
        soundMuted = !soundMuted;
        PersistentDataManager.SetString(Constants.PPREF.SETTINGS_SOUND_MUTED, soundMuted.ToString());
        PersistentDataManager.Save();
        // Muting stops every effect, and unmuting does not resume them.
        if (soundMuted)
        {
            foreach (AudioSource source in sfxSources)
            {
                source.Stop();
            }
        }
    }

    private void applyMusicMute()
    {
        musicSource.mute = musicMuted || musicMutedForAd;
    }

    private AudioSource freeSfxSource()
    {
        // A looping effect keeps playing until it is stopped, so its source is not reused in the
        // meantime, and the pool never shrinks.
        foreach (AudioSource source in sfxSources)
        {
            if (!source.isPlaying)
            {
                return source;
            }
        }
        AudioSource added = gameObject.AddComponent<AudioSource>();
        added.playOnAwake = false;
        sfxSources.Add(added);
        return added;
    }
}
