// Stand-in for the trail renderer plug-in's SmoothTrail component (PigeonCoopToolkit.Effects.Trails).
// Plain: it keeps whether it emits and draws nothing.
using UnityEngine;

namespace PigeonCoopToolkit.Effects.Trails
{
    public class SmoothTrail : MonoBehaviour
    {
        // Whether the trail lays down new points as it moves.
        public bool Emit;
    }
}
