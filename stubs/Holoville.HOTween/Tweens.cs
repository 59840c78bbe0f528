// Stand-in for the HOTween tween library: Tweener (moves named members of a target) and Sequence
// (plays tweens one after another), on a shared base that keeps the time, delay, loops and callbacks.
using System;
using System.Collections.Generic;

namespace Holoville.HOTween.Core
{
    /// <summary>
    /// Time handling shared by tweens and sequences. GoTo(t) puts the tween at t seconds since it
    /// began playing (its delay included): it fires OnStart once the delay is over, applies the
    /// loop's position (a Yoyo loop runs backwards on odd loops), fires OnUpdate, and OnComplete
    /// once the last loop ends.
    /// </summary>
    public abstract class TweenBase
    {
        internal float delay;
        internal int loopCount = 1;
        internal LoopType loopKind = LoopType.Restart;
        internal UpdateType updateType;
        internal int intId = -1;
        internal Callback onStart, onUpdate, onComplete;

        internal float elapsed;
        internal bool paused, killed, started, completed;
        internal Sequence parent;

        /// <summary>Length of one loop, delay excluded.</summary>
        internal abstract float Duration { get; }

        /// <summary>Whole length in a sequence: delay and every loop (an endless tween counts one loop).</summary>
        internal float Length { get { return delay + Duration * Math.Max(loopCount, 1); } }

        /// <summary>Applies position `pos` (0..Duration) of loop `loop`.</summary>
        internal abstract void Apply(float pos, int loop);

        /// <summary>Puts the tween back at its beginning (values at position 0) so it can play again.</summary>
        internal abstract void Rewind();

        internal void GoTo(float t)
        {
            elapsed = t;
            if (killed || completed) return;
            if (TargetGone) { HOTween.KillTween(this); return; }
            if (t < delay) return;
            if (!started)
            {
                started = true;
                if (onStart != null) onStart.Invoke();
                if (killed) return;
            }
            float d = Duration, local = t - delay, pos;
            int loop;
            bool done = false;
            if (d <= 0f)
            {
                loop = 0; pos = 0f; done = loopCount >= 0;
            }
            else
            {
                loop = (int)(local / d);
                if (loopCount >= 0 && loop >= loopCount) { loop = loopCount - 1; pos = d; done = true; }
                else pos = local - loop * d;
                if (loopKind == LoopType.Yoyo && loop % 2 == 1) pos = d - pos;
            }
            Apply(pos, loop);
            if (killed) return;
            if (onUpdate != null) onUpdate.Invoke();
            if (done && !killed)
            {
                completed = true;
                if (parent == null) HOTween.Remove(this);
                if (onComplete != null) onComplete.Invoke();
            }
        }

        internal void ResetState()
        {
            elapsed = 0f;
            started = completed = false;
        }

        /// <summary>A destroyed engine object as target ends the tween.</summary>
        internal virtual bool TargetGone { get { return false; } }
    }
}

namespace Holoville.HOTween
{
    using Core;

    public class Tweener : TweenBase
    {
        internal readonly object target;
        readonly float duration;
        readonly EaseType easeType;
        readonly float overshoot;
        internal readonly List<PropTween> props = new List<PropTween>();
        bool initialised;

        internal Tweener(object target, float duration, TweenParms p, bool isFrom)
        {
            this.target = target;
            this.duration = duration;
            easeType = p.easeType;
            overshoot = p.overshoot;
            delay = p.delay;
            loopCount = p.loops;
            loopKind = p.loopType;
            updateType = p.updateType;
            intId = p.intId;
            onStart = p.onStart;
            onUpdate = p.onUpdate;
            onComplete = p.onComplete;
            foreach (var kv in p.props)
            {
                var prop = PropTween.Create(target, kv.Key, kv.Value);
                if (prop != null) props.Add(prop);
            }
            if (isFrom)
            {
                // From: the current value is the end; the given one is shown at once.
                foreach (var prop in props) { prop.end = prop.Get(); prop.start = prop.given; prop.Set(prop.start); }
                initialised = true;
            }
        }

        internal override float Duration { get { return duration; } }

        internal override bool TargetGone
        {
            get { var o = target as UnityEngine.Object; return !ReferenceEquals(o, null) && o == null; }
        }

        internal override void Apply(float pos, int loop)
        {
            if (!initialised)
            {
                // To: the start is read when the tween starts, after its delay.
                foreach (var prop in props) { prop.start = prop.Get(); prop.end = prop.given; }
                initialised = true;
                HOTween.Overwrite(this);
            }
            float k = duration > 0f ? Ease.Evaluate(easeType, pos / duration, overshoot) : 1f;
            foreach (var prop in props) prop.Set(PropTween.Interpolate(prop.start, prop.end, k));
        }

        internal override void Rewind()
        {
            if (initialised) foreach (var prop in props) prop.Set(prop.start);
            ResetState();
        }
    }

    public class Sequence : TweenBase
    {
        readonly List<TweenBase> items = new List<TweenBase>();
        readonly List<float> starts = new List<float>();
        float duration, lastPos;
        int lastLoop;

        public Sequence() : this(new SequenceParms()) { }

        public Sequence(SequenceParms p)
        {
            updateType = p.updateType;
            intId = p.intId;
            onComplete = p.onComplete;
            paused = true;
            HOTween.Add(this);
        }

        /// <summary>-1 loops forever.</summary>
        public int loops { get { return loopCount; } set { loopCount = value; } }
        public LoopType loopType { get { return loopKind; } set { loopKind = value; } }

        /// <summary>Adds the tween at the end; it leaves HOTween's own list and plays as part of this sequence.</summary>
        public void Append(Tweener tween)
        {
            HOTween.Remove(tween);
            tween.parent = this;
            tween.ResetState();
            items.Add(tween);
            starts.Add(duration);
            duration += tween.Length;
        }

        /// <summary>Adds an empty wait at the end.</summary>
        public void AppendInterval(float seconds) { duration += seconds; }

        public void Play() { paused = false; }

        internal override float Duration { get { return duration; } }

        internal IEnumerable<TweenBase> Items { get { return items; } }

        internal override void Apply(float pos, int loop)
        {
            if (loop != lastLoop)
            {
                // Finish the loop just left at its end (or its start, for a Yoyo loop that ran
                // backwards); a Restart loop then rewinds everything to the beginning.
                float edge = loopKind == LoopType.Yoyo && lastLoop % 2 == 1 ? 0f : duration;
                Move(lastPos, edge);
                if (loopKind == LoopType.Restart) { Move(duration, 0f); edge = 0f; }
                lastPos = edge;
                lastLoop = loop;
            }
            Move(lastPos, pos);
            lastPos = pos;
        }

        /// <summary>Moves the items from sequence time `from` to `to`, touching only those whose span is crossed.</summary>
        void Move(float from, float to)
        {
            if (to >= from)
            {
                for (int i = 0; i < items.Count && !killed; i++)
                {
                    var it = items[i];
                    if (it.killed || to < starts[i] || (it.started && it.completed)) continue;
                    it.GoTo(Math.Min(to - starts[i], it.Length));
                }
            }
            else
            {
                for (int i = items.Count - 1; i >= 0 && !killed; i--)
                {
                    var it = items[i];
                    if (it.killed || !it.started || to >= starts[i] + it.Length) continue;
                    if (to <= starts[i]) it.Rewind();
                    else { it.completed = false; it.GoTo(to - starts[i]); }
                }
            }
        }

        internal override void Rewind()
        {
            Move(lastPos, 0f);
            lastPos = 0f;
            lastLoop = 0;
            ResetState();
        }
    }
}
