// Stand-in for Unity's Animator: nothing is animated; its states are its controller's clips.
using System;
using System.Text;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip() { }
        public float length { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController() { }
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;

        // Unity hashes names with CRC-32.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        AnimationClip ClipOf(int hash)
        {
            if (runtimeAnimatorController == null) return null;
            foreach (var c in runtimeAnimatorController.animationClips)
                if (c != null && StringToHash(c.name) == hash) return c;
            return null;
        }

        // States are the controller's clips, each named after its clip.
        public bool HasState(int layerIndex, int stateID) { return ClipOf(stateID) != null; }

        // Nothing is animated, so playing a state, setting a trigger or advancing changes nothing.
        public void Play(string stateName) { }
        public void Play(string stateName, int layer, float normalizedTime) { }

        public void SetTrigger(string name) { }

        // Playback mode (replaying a recording) is never entered here, so there is nothing to stop.
        public void StopPlayback() { }

        public void Update(float deltaTime) { }
    }
}
