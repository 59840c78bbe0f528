using UnityEngine;

namespace Ixtefen.Tweens
{
	/// <summary>
	/// Easing curves over a 0..1 progress value.
	/// </summary>
	public static class Tweens
	{
		/// <summary>
		/// Slow at both ends and fastest in the middle: 0 gives 0, 0.5 gives 0.5, 1 gives 1.
		/// </summary>
		public static float SineEaseInOut(float t)
		{
			return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
		}
	}
}
