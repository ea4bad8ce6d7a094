// Stand-in for Unity's audio (AudioClip, AudioSource): no sound; a source plays for its clip's length of game time.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip() { frequency = 44100; }

        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        float m_StartTime = -1f;   // game time at which the clip started, or -1 when stopped

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                if (m_StartTime < 0f) return false;
                if (loop) return true;
                float len = clip != null ? clip.length : 0f;
                return (Time.time - m_StartTime) * Math.Abs(pitch) < len;
            }
        }

        public void Play() { m_StartTime = Time.time; }
        public void Stop() { m_StartTime = -1f; }
    }
}
