// Stand-in for the HOTween tween library: the HOTween entry point. It keeps the playing tweens and
// sequences and advances them once a frame from the engine stand-in's frame loop
// (FrameLoop.BeforeUpdate): Update tweens by Time.deltaTime, TimeScaleIndependentUpdate tweens by
// Time.unscaledDeltaTime.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    public static class HOTween
    {
        /// <summary>Update type of tweens and sequences whose parms set none.</summary>
        public static UpdateType defUpdateType = UpdateType.Update;

        static readonly List<TweenBase> tweens = new List<TweenBase>();
        static bool allowOverwrite, overwrite;

        static HOTween()
        {
            // Tweens move after Time has advanced and before the scripts' Update, which so sees this
            // frame's values; FrameLoop.Reset ends every tween.
            FrameLoop.BeforeUpdate += Step;
            FrameLoop.AfterReset += Clear;
        }

        /// <summary>
        /// The first two flags only named and counted the library's hidden object, which this stand-in
        /// does without; `allowOverwriteManager` lets EnableOverwriteManager switch overwriting on.
        /// </summary>
        public static void Init(bool permanentInstance, bool renameInstanceToCountTweens, bool allowOverwriteManager)
        {
            allowOverwrite = allowOverwriteManager;
        }

        /// <summary>On: a tween that starts takes its members away from older tweens of the same target.</summary>
        public static void EnableOverwriteManager(bool enable) { overwrite = allowOverwrite && enable; }

        public static Tweener To(object target, float duration, TweenParms parms) { return Add(new Tweener(target, duration, parms, false)); }

        /// <summary>Sets the given values at once and tweens back to the values the target had.</summary>
        public static Tweener From(object target, float duration, TweenParms parms) { return Add(new Tweener(target, duration, parms, true)); }

        /// <summary>Kills every tween of `target` (those inside sequences too); values stay where they are.</summary>
        public static int Kill(object target) { return KillWhere(t => { var tw = t as Tweener; return tw != null && tw.target == target; }); }

        public static int Kill(Tweener tween) { return KillWhere(t => t == tween); }

        public static int Kill(int intId) { return KillWhere(t => t.intId == intId); }

        public static int Pause(int intId) { return SetPaused(intId, true); }

        public static int Play(int intId) { return SetPaused(intId, false); }

        internal static T Add<T>(T tween) where T : TweenBase
        {
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(TweenBase tween) { tweens.Remove(tween); }

        internal static void KillTween(TweenBase tween)
        {
            tween.killed = true;
            tweens.Remove(tween);
        }

        static int KillWhere(System.Predicate<TweenBase> match)
        {
            int n = 0;
            foreach (TweenBase t in AllTweens())
                if (!t.killed && match(t)) { KillTween(t); n++; }
            return n;
        }

        static int SetPaused(int intId, bool paused)
        {
            int n = 0;
            foreach (TweenBase t in tweens)
                if (t.intId == intId) { t.paused = paused; n++; }
            return n;
        }

        /// <summary>The playing tweens and sequences, and the tweens inside the sequences.</summary>
        static List<TweenBase> AllTweens()
        {
            var all = new List<TweenBase>();
            foreach (TweenBase t in tweens)
            {
                all.Add(t);
                var s = t as Sequence;
                if (s != null) all.AddRange(s.Items);
            }
            return all;
        }

        internal static void Overwrite(Tweener tween)
        {
            if (!overwrite) return;
            foreach (TweenBase t in AllTweens())
            {
                var other = t as Tweener;
                if (other == null || other == tween || other.target != tween.target || !other.started || other.completed) continue;
                foreach (PropTween p in tween.props) other.props.RemoveAll(o => o.name == p.name);
            }
        }

        /// <summary>One frame: advances every unpaused tween; tweens made during it start next frame.</summary>
        static void Step(float deltaTime)
        {
            foreach (TweenBase t in tweens.ToArray())
            {
                if (t.killed || t.paused) continue;
                float dt = t.updateType == UpdateType.Update ? Time.deltaTime : Time.unscaledDeltaTime;
                t.GoTo(t.elapsed + dt);
            }
        }

        static void Clear()
        {
            foreach (TweenBase t in tweens) t.killed = true;
            tweens.Clear();
        }
    }
}
