// Stand-in for DOTween (Demigiant): Sequence, a time line of tweens, intervals and callbacks.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float start;          // where the nested tween (after its own delay) or the callback sits
            public Tween tween;
            public TweenCallback callback;
            public float End { get { return tween != null ? start + tween.FullDuration : start; } }
        }

        readonly List<Item> items = new List<Item>();
        float timeline = -1f;            // last applied point of the current loop (-1: not entered yet)

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal Sequence DoInsert(float at, Tween t)
        {
            if (t == null || !t.active || t.IsNested || ReferenceEquals(t, this)) return this;
            TweenManager.Remove(t);
            t.parent = this;
            t.isPlaying = false;
            if (t.loops < 0) t.loops = 1;   // a nested tween can't loop forever
            Item item = new Item { start = at + t.delay, tween = t };
            items.Add(item);
            if (item.End > duration) duration = item.End;
            return this;
        }

        internal Sequence DoInsertCallback(float at, TweenCallback cb)
        {
            items.Add(new Item { start = at, callback = cb });
            if (at > duration) duration = at;
            return this;
        }

        internal Sequence DoAppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void ApplySegment(int loopIndex, float toPos, bool forward, bool callbacks)
        {
            bool backwards = loopType == LoopType.Yoyo && (loopIndex & 1) == 1;
            float t = backwards ? duration - toPos : toPos;
            if (forward && !backwards) PlayForward(t, callbacks);
            else PlayTo(t);
        }

        // Forward: callbacks passed are fired, tweens reached are moved (with their callbacks); at the sequence's end
        // every tween is at its own end, whatever the float rounding of start + duration.
        void PlayForward(float to, bool callbacks)
        {
            float from = timeline;
            int ver = version;
            Item[] snapshot = items.ToArray();
            foreach (Item i in snapshot)
            {
                if (Changed(ver)) return;
                if (i.tween == null)
                {
                    if (callbacks && i.start > from && i.start <= to) Fire(i.callback);
                    continue;
                }
                if (to < i.start) continue;
                Tween n = i.tween;
                if (n.isComplete && n.startupDone) continue;
                n.Goto(to >= duration ? n.FullDuration : to - i.start, callbacks);
            }
            if (Changed(ver)) return;
            timeline = to;
        }

        // Any direction, no callbacks: every tween already reached is put where the time line says.
        void PlayTo(float to)
        {
            if (to >= timeline)
            {
                PlayForward(to, false);
                return;
            }
            for (int k = items.Count - 1; k >= 0; k--)
            {
                Item i = items[k];
                if (i.tween == null || !i.tween.startupDone) continue;
                float local = to - i.start;
                if (local < 0f) local = 0f;
                if (local < i.tween.FullPosition || i.tween.isComplete) i.tween.Goto(local, false);
            }
            timeline = to;
        }

        internal override void NextLoop()
        {
            if (loopType == LoopType.Yoyo) return;
            RewindItems();
        }

        internal override void RewindValues()
        {
            RewindItems();
        }

        void RewindItems()
        {
            for (int k = items.Count - 1; k >= 0; k--)
            {
                Tween n = items[k].tween;
                if (n != null && n.startupDone) n.RewindAll();
            }
            timeline = -1f;
        }
    }
}
