// Stand-in for Unity's audio (AudioClip, AudioSource): no sound; a source plays for its clip's length of game time.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip() { frequency = 44100; channels = 1; }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        float m_StartTime = -1f;   // game time at which the clip started, or -1 when stopped
        float m_PausedAt = -1f;    // position when paused

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public bool ignoreListenerPause { get; set; }
        public float spatialBlend { get; set; }

        public bool isPlaying
        {
            get
            {
                if (m_StartTime < 0f || m_PausedAt >= 0f) return false;
                if (loop) return true;
                float len = clip != null ? clip.length : 0f;
                return (Time.time - m_StartTime) * Math.Abs(pitch) < len;
            }
        }

        public float time
        {
            get
            {
                if (m_PausedAt >= 0f) return m_PausedAt;
                if (m_StartTime < 0f || clip == null || clip.length <= 0f) return 0f;
                float t = (Time.time - m_StartTime) * Math.Abs(pitch);
                return loop ? t % clip.length : Math.Min(t, clip.length);
            }
            set { if (m_StartTime >= 0f) m_StartTime = Time.time - value; }
        }

        public void Play() { m_StartTime = Time.time; m_PausedAt = -1f; }
        public void Play(ulong delay) { Play(); }
        public void PlayDelayed(float delay) { m_StartTime = Time.time + delay; m_PausedAt = -1f; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
        public void Stop() { m_StartTime = -1f; m_PausedAt = -1f; }
        public void Pause() { if (m_StartTime >= 0f && m_PausedAt < 0f) m_PausedAt = time; }
        public void UnPause()
        {
            if (m_PausedAt < 0f) return;
            m_StartTime = Time.time - m_PausedAt;
            m_PausedAt = -1f;
        }
    }


}
