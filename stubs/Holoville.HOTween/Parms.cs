// Stand-in for the HOTween tween library: TweenParms and SequenceParms, the chained settings
// given to HOTween.To/From and to new Sequence.
using System.Collections.Generic;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
    public class TweenParms
    {
        internal readonly List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
        internal float delay;
        internal EaseType easeType = EaseType.EaseOutQuad;
        internal float overshoot = 1.70158f;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal UpdateType updateType = HOTween.defUpdateType;
        internal int intId = -1;
        internal Callback onStart, onUpdate, onComplete;

        /// <summary>Tweens the field or property `name` (dots reach into members) to/from `value`.</summary>
        public TweenParms Prop(string name, object value) { props.Add(new KeyValuePair<string, object>(name, value)); return this; }
        public TweenParms Delay(float seconds) { delay = seconds; return this; }
        public TweenParms Ease(EaseType ease) { easeType = ease; return this; }
        /// <summary>`overshoot` is how far the Back eases pass the ends; other eases ignore it.</summary>
        public TweenParms Ease(EaseType ease, float overshoot) { easeType = ease; this.overshoot = overshoot; return this; }
        /// <summary>`count` -1 loops forever.</summary>
        public TweenParms Loops(int count, LoopType type) { loops = count; loopType = type; return this; }
        public TweenParms UpdateType(UpdateType type) { updateType = type; return this; }
        public TweenParms IntId(int id) { intId = id; return this; }
        public TweenParms OnStart(TweenDelegate.TweenCallback f) { onStart = new Callback(f); return this; }
        public TweenParms OnStart(TweenDelegate.TweenCallbackWParms f, params object[] parms) { onStart = new Callback(f, parms); return this; }
        public TweenParms OnUpdate(TweenDelegate.TweenCallback f) { onUpdate = new Callback(f); return this; }
        public TweenParms OnComplete(TweenDelegate.TweenCallback f) { onComplete = new Callback(f); return this; }
        public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms f, params object[] parms) { onComplete = new Callback(f, parms); return this; }
        /// <summary>On completion sends `methodName` to the object's components, as SendMessage does.</summary>
        public TweenParms OnComplete(GameObject receiver, string methodName) { onComplete = new Callback(receiver, methodName); return this; }
    }

    public class SequenceParms
    {
        internal UpdateType updateType = HOTween.defUpdateType;
        internal int intId = -1;
        internal Callback onComplete;

        public SequenceParms UpdateType(UpdateType type) { updateType = type; return this; }
        public SequenceParms IntId(int id) { intId = id; return this; }
        public SequenceParms OnComplete(TweenDelegate.TweenCallback f) { onComplete = new Callback(f); return this; }
    }
}

namespace Holoville.HOTween.Core
{
    /// <summary>One callback as set on the parms; a throwing callback is logged and the tweens go on.</summary>
    internal class Callback
    {
        readonly TweenDelegate.TweenCallback plain;
        readonly TweenDelegate.TweenCallbackWParms withParms;
        readonly object[] parms;
        readonly GameObject receiver;
        readonly string methodName;

        public Callback(TweenDelegate.TweenCallback f) { plain = f; }
        public Callback(TweenDelegate.TweenCallbackWParms f, object[] parms) { withParms = f; this.parms = parms; }
        public Callback(GameObject receiver, string methodName) { this.receiver = receiver; this.methodName = methodName; }

        public void Invoke()
        {
            try
            {
                if (plain != null) plain();
                else if (withParms != null) withParms(new TweenEvent(parms));
                else if (receiver != null) receiver.SendMessage(methodName);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
