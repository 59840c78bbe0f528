using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The mark shown where the balloon was hit: after the delay it pops up and fades out, then it
/// reports back and removes itself.
/// </summary>
public class DamageAnimation : MonoBehaviour
{
    public delegate void OnAnimationComplete();

    [Header("Settings")]
    public float duration = 0.6f;

    [Header("Linked Objects")]
    public SpriteRenderer spriteRenderer;

    private GameController _gameController;
    private OnAnimationComplete _onAnimationComplete;

    public void Init(GameController gameController, float delay, OnAnimationComplete onAnimationComplete)
    {
        _gameController = gameController;
        _onAnimationComplete = onAnimationComplete;

        // Unscaled, as the game slows down after the hit
        HOTween.From(transform, duration * 0.5f, new TweenParms().
            Prop("localScale", Vector3.zero).
            Delay(delay).
            Ease(EaseType.EaseOutBack).
            UpdateType(UpdateType.TimeScaleIndependentUpdate));

        TweenParms fadeParms = new TweenParms().
            Delay(delay + duration * 0.5f).
            UpdateType(UpdateType.TimeScaleIndependentUpdate).
            OnComplete(OnAnimationDidFinish);

        if (spriteRenderer != null)
        {
            HOTween.To(spriteRenderer, duration * 0.5f, fadeParms.Prop("color", new Color(1f, 1f, 1f, 0f)));
        }
        else
        {
            HOTween.To(transform, duration * 0.5f, fadeParms.Prop("localScale", Vector3.zero));
        }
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
