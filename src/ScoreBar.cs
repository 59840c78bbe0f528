using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Upright bar of the game-over screen: it fills from the bottom up to the round's score, in whole
/// segments, with a marker at the best score. The fill is the value between the bar's minimum and
/// maximum.
/// </summary>
public class ScoreBar : MonoBehaviour
{
	public delegate void AnimationAction();

	[Header("Settings")]
	public float barHeight = 5f;

	[Header("Linked Objects")]
	public Transform fill;
	public Transform bestScoreMarker;

	/// <summary>
	/// HOTween animates this by field name, so it stays public and keeps its name.
	/// </summary>
	[System.NonSerialized]
	public float _valueForAnim;

	private int _minValue;
	private int _maxValue;
	private int _score;
	private int _segmentCount;
	private AnimationAction _onComplete;

	/// <summary>
	/// The bar starts empty. A best score at or below the minimum shows no marker.
	/// </summary>
	public void Init(int minValue, int maxValue, int score, int bestScore, int segmentCount)
	{
		_minValue = minValue;
		_maxValue = maxValue;
		_score = score;
		_segmentCount = segmentCount;

		_valueForAnim = minValue;
		UpdateFill();

		bestScoreMarker.gameObject.SetActive(bestScore > minValue);
		Vector3 markerPosition = bestScoreMarker.localPosition;
		markerPosition.y = Ratio(bestScore) * barHeight;
		bestScoreMarker.localPosition = markerPosition;
	}

	/// <summary>
	/// Fills the bar up to the score in time seconds, then calls onComplete.
	/// </summary>
	public void Play(float time = 1f, AnimationAction onComplete = null)
	{
		_onComplete = onComplete;
		HOTween.To(this, time, new TweenParms().Prop("_valueForAnim", (float)_score).Ease(EaseType.EaseOutSine).OnUpdate(UpdateFill).OnComplete(OnPlayComplete));
	}

	private void OnPlayComplete()
	{
		UpdateFill();

		if (_onComplete != null)
		{
			_onComplete();
		}
	}

	private float Ratio(float value)
	{
		return Mathf.Clamp01((value - _minValue) / (_maxValue - _minValue));
	}

	/// <summary>
	/// Only whole segments are lit: with 85 segments a value 3% of the way up lights 2 of them.
	/// </summary>
	private void UpdateFill()
	{
		float ratio = (float)(int)(Ratio(_valueForAnim) * _segmentCount) / _segmentCount;
		fill.localScale = new Vector3(1f, ratio, 1f);
	}
}
