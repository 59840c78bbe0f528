using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The effect before the balloon shows up from the bottom: after the delay it grows in and out,
/// then reports back and removes itself.
/// </summary>
public class BalloonAppearAnimation : MonoBehaviour
{
    public delegate void OnAnimationComplete();

    [Header("Settings")]
    public float duration = 0.5f;

    private OnAnimationComplete _onAnimationComplete;

    public void Play(float delay, OnAnimationComplete onAnimationComplete)
    {
        _onAnimationComplete = onAnimationComplete;

        Vector3 scale = transform.localScale;
        transform.localScale = Vector3.zero;

        Tweener grow = HOTween.To(transform, duration * 0.5f, new TweenParms().Prop("localScale", scale).Ease(EaseType.EaseOutSine));
        Tweener shrink = HOTween.To(transform, duration * 0.5f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInSine));

        Sequence sequence = new Sequence(new SequenceParms().OnComplete(OnAnimationDidFinish));
        sequence.AppendInterval(delay);
        sequence.Append(grow);
        sequence.Append(shrink);
        sequence.Play();
    }

    private void OnAnimationDidFinish()
    {
        if (_onAnimationComplete != null)
        {
            _onAnimationComplete();
        }

        Destroy(gameObject);
    }
}
