// Stand-in for DOTween (Demigiant): Tween and Tweener; tweens advance with the engine stand-in's frame loop.
using System;
using UnityEngine;
using DG.Tweening.Plugins;

namespace DG.Tweening
{
    /// <summary>
    /// A tween or sequence. Time inside it: an optional delay, then loops of `duration` seconds.
    /// Root tweens are moved by DOTween each frame; tweens inside a Sequence are moved by the sequence.
    /// </summary>
    public abstract class Tween
    {
        public float timeScale = 1f;
        public object id;
        public object target;

        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal float delay;
        internal Ease easeType = DOTween.defaultEaseType;
        internal float easeOvershootOrAmplitude = DOTween.defaultEaseOvershootOrAmplitude;
        internal float easePeriod = DOTween.defaultEasePeriod;
        internal bool isRelative;
        internal bool autoKill = DOTween.defaultAutoKill;
        internal bool isIndependentUpdate;

        /// <summary>
        /// Only these four callbacks exist here, while DOTween also offers OnUpdate, OnPause,
        /// OnRewind and OnKill, among others; so in this stub pausing, rewinding and killing call
        /// no user code, and no callback runs on every frame.
        /// </summary>
        internal TweenCallback onStart, onPlay, onStepComplete, onComplete;

        internal bool active = true;
        internal bool isPlaying;
        internal bool isComplete;
        internal bool playedOnce;
        internal bool startupDone;
        internal bool delayComplete;
        internal float elapsedDelay;
        internal bool pendingOnPlay;
        internal int completedLoops;
        internal float position;
        internal Sequence parent;
        internal int version;
        internal bool dead;     // its target went away: it stops

        internal bool IsNested { get { return parent != null; } }

        internal float FullDuration
        {
            get { return loops < 0 ? float.PositiveInfinity : duration * loops; }
        }

        internal float FullPosition
        {
            get { return completedLoops * duration + position; }
        }

        // Takes the start values (first time the tween is reached).
        internal virtual void Startup() { }

        // Applies the state at (loop, position in loop). forward/callbacks only matter to sequences.
        internal abstract void ApplySegment(int loopIndex, float toPos, bool forward, bool callbacks);

        // Called when a loop ends and another begins.
        internal virtual void NextLoop() { }

        // Puts the tween back at its start, without callbacks.
        internal virtual void RewindValues()
        {
            if (startupDone) ApplySegment(0, 0f, false, false);
        }

        internal bool TargetDestroyed
        {
            get
            {
                UnityEngine.Object o = target as UnityEngine.Object;
                return !ReferenceEquals(o, null) && o == null;
            }
        }

        internal bool Changed(int ver)
        {
            return !active || ver != version;
        }

        internal static void Fire(TweenCallback cb)
        {
            if (cb == null) return;
            try
            {
                cb();
            }
            catch (Exception e)
            {
                // DOTween's safe mode: a failing callback is reported and the tweens go on.
                Debug.LogError("DOTween callback error: " + e);
            }
        }

        /// <summary>Moves the tween to a point of its own time line (delay excluded).</summary>
        internal void Goto(float to, bool callbacks)
        {
            float full = FullDuration;
            if (to > full) to = full;
            if (to < 0f) to = 0f;
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            int ver = version;
            if (to < FullPosition)
            {
                SetStateAt(to);
                ApplyCurrent(false, false);
                isComplete = false;
                return;
            }
            if (callbacks && !playedOnce)
            {
                playedOnce = true;
                Fire(onStart);
                if (Changed(ver)) return;
            }
            bool finite = loops >= 0;
            bool justCompleted = false;
            while (!(finite && completedLoops >= loops))
            {
                float loopEnd = (completedLoops + 1) * duration;
                if (to >= loopEnd)
                {
                    ApplySegment(completedLoops, duration, true, callbacks);
                    if (Changed(ver)) return;
                    completedLoops++;
                    position = 0f;
                    bool finished = finite && completedLoops >= loops;
                    if (callbacks)
                    {
                        Fire(onStepComplete);
                        if (Changed(ver)) return;
                    }
                    if (finished)
                    {
                        if (!isComplete)
                        {
                            isComplete = true;
                            justCompleted = true;
                        }
                        break;
                    }
                    NextLoop();
                    if (duration <= 0f) break;
                }
                else
                {
                    float pos = to - completedLoops * duration;
                    ApplySegment(completedLoops, pos, true, callbacks);
                    if (Changed(ver)) return;
                    position = pos;
                    break;
                }
            }
            if (justCompleted && callbacks) Fire(onComplete);
        }

        void SetStateAt(float to)
        {
            if (duration <= 0f)
            {
                completedLoops = 0;
                position = 0f;
                return;
            }
            int idx = (int)(to / duration);
            if (loops >= 0 && idx >= loops)
            {
                completedLoops = loops;
                position = 0f;
            }
            else
            {
                completedLoops = idx;
                position = to - idx * duration;
            }
        }

        void ApplyCurrent(bool forward, bool callbacks)
        {
            if (loops >= 0 && completedLoops >= loops && loops > 0) ApplySegment(loops - 1, duration, forward, callbacks);
            else ApplySegment(completedLoops, position, forward, callbacks);
        }

        // One frame of a root tween.
        internal void UpdateRoot(float dt)
        {
            int ver = version;
            if (!delayComplete)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
                delayComplete = true;
            }
            if (!startupDone)
            {
                startupDone = true;
                Startup();
                if (Changed(ver)) return;
            }
            if (!playedOnce)
            {
                playedOnce = true;
                Fire(onStart);
                if (Changed(ver)) return;
            }
            if (pendingOnPlay)
            {
                pendingOnPlay = false;
                Fire(onPlay);
                if (Changed(ver)) return;
            }
            Goto(FullPosition + dt, true);
            if (!active || ver != version) return;
            if (isComplete)
            {
                isPlaying = false;
                if (autoKill) DoKill();
            }
        }

        internal void DoPlay()
        {
            if (!active || IsNested || isPlaying || isComplete) return;
            isPlaying = true;
            pendingOnPlay = true;
        }

        internal void DoPause()
        {
            if (!active || IsNested) return;
            isPlaying = false;
        }

        // Back to the start values and the start state (callbacks will fire again).
        internal void RewindAll()
        {
            RewindValues();
            completedLoops = 0;
            position = 0f;
            isComplete = false;
            playedOnce = false;
        }

        internal void DoComplete(bool withCallbacks)
        {
            if (!active || IsNested || loops < 0) return;
            version++;
            int ver = version;
            bool was = isComplete;
            delayComplete = true;
            Goto(FullDuration, withCallbacks);
            if (Changed(ver)) return;
            if (!was && isComplete && !withCallbacks) Fire(onComplete);
            if (Changed(ver)) return;
            isPlaying = false;
            if (autoKill) DoKill();
        }

        internal void DoKill()
        {
            if (!active || IsNested) return;
            active = false;
            isPlaying = false;
            version++;
            TweenManager.Remove(this);
        }
    }

    /// <summary>A tween of one value between a start and an end.</summary>
    public abstract class Tweener : Tween
    {
        internal abstract void ChangeEnd(object newEndValue, bool snapStartValue);

        internal float EasedAt(int loopIndex, float pos)
        {
            float u = duration > 0f ? pos / duration : 1f;
            if (u > 1f) u = 1f;
            if (loopType == LoopType.Yoyo && (loopIndex & 1) == 1) u = 1f - u;
            return EaseCurves.Evaluate(easeType, u, easeOvershootOrAmplitude, easePeriod);
        }

        /// <summary>New end value (and duration if > 0); the tween goes back to its start and keeps playing.</summary>
        public Tweener ChangeEndValue(object newEndValue, float newDuration = -1, bool snapStartValue = false)
        {
            if (!active) return this;
            if (newDuration > 0f) duration = newDuration;
            ChangeEnd(newEndValue, snapStartValue);
            if (startupDone)
            {
                version++;
                completedLoops = 0;
                position = 0f;
                isComplete = false;
                ApplySegment(0, 0f, false, false);
            }
            return this;
        }
    }
}
