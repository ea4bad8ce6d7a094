// Stand-in for Unity's Animator: it records the state played and the parameters set; nothing is animated.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip() { }
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public bool isLooping { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController() { }
        public RuntimeAnimatorController(params AnimationClip[] clips) { animationClips = clips ?? new AnimationClip[0]; }
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name;
        internal float m_Length;
        internal float m_NormalizedTime;
        internal float m_Speed;
        internal bool m_Loop;

        public bool IsName(string name) { return Animator.StringToHash(name) == m_Name; }
        public int shortNameHash { get { return m_Name; } }
        public int fullPathHash { get { return m_Name; } }
        public int nameHash { get { return m_Name; } }
        public float length { get { return m_Length; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float speed { get { return m_Speed; } }
        public bool loop { get { return m_Loop; } }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly HashSet<int> triggers = new HashSet<int>();

        int m_State;          // hash of the state last played
        float m_PlayTime;     // game time it was played at
        float m_StartNorm;    // normalized time it was started from

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool isInitialized { get { return runtimeAnimatorController != null; } }
        public bool hasBoundPlayables { get { return runtimeAnimatorController != null; } }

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

        public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (float.IsNegativeInfinity(normalizedTime) && stateNameHash == m_State) return; // keeps playing where it is
            m_State = stateNameHash;
            m_PlayTime = Time.time;
            m_StartNorm = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName, -1, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer, 0f); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var clip = ClipOf(m_State);
            float len = clip != null ? clip.length : 0f;
            float norm = m_StartNorm + (len > 0f ? (Time.time - m_PlayTime) * speed / len : 0f);
            return new AnimatorStateInfo { m_Name = m_State, m_Length = len, m_NormalizedTime = norm, m_Speed = speed, m_Loop = clip != null && clip.isLooping };
        }

        public bool IsInTransition(int layerIndex) { return false; }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { triggers.Remove(id); }
        public bool GetTrigger(string name) { return triggers.Contains(StringToHash(name)); }

        public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return bools.TryGetValue(id, out var v) && v; }

        public void SetInteger(string name, int value) { ints[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return ints.TryGetValue(id, out var v) ? v : 0; }

        public void SetFloat(string name, float value) { floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return floats.TryGetValue(id, out var v) ? v : 0f; }

        // Playback mode (replaying a recording) is never entered here, so there is nothing to stop.
        public void StopPlayback() { }

        public void Rebind() { bools.Clear(); ints.Clear(); floats.Clear(); triggers.Clear(); m_State = 0; }
        // Advances the played state by deltaTime seconds.
        public void Update(float deltaTime) { m_PlayTime -= deltaTime; }
    }
}
