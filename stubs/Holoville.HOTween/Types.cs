// Stand-in for the HOTween tween library: its enums, the callback delegates and the event given
// to callbacks that take parameters.
namespace Holoville.HOTween
{
    public enum EaseType { Linear, EaseInSine, EaseOutSine, EaseInOutSine, EaseInQuad, EaseOutQuad, EaseOutExpo, EaseInBack, EaseOutBack }

    public enum LoopType { Restart, Yoyo }

    public enum UpdateType { Update, TimeScaleIndependentUpdate }

    /// <summary>Given to a TweenCallbackWParms: the parameters set along with the callback.</summary>
    public class TweenEvent
    {
        public object[] parms { get; private set; }

        internal TweenEvent(object[] parms)
        {
            this.parms = parms;
        }
    }
}

namespace Holoville.HOTween.Core
{
    public static class TweenDelegate
    {
        public delegate void TweenCallback();
        public delegate void TweenCallbackWParms(TweenEvent e);
    }
}
