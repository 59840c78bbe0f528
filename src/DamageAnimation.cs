using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The mark shown where the balloon was hit: after the delay it pops up and flies to the HUD's
/// damage icon for this hit, turns that icon on, reports back and removes itself.
/// </summary>
public class DamageAnimation : MonoBehaviour
{
    public delegate void OnAnimationComplete();

    [Header("Settings")]
    public float duration = 0.6f;

    private GameController _gameController;
    private int _damageCount;
    private OnAnimationComplete _onAnimationComplete;

    public void Init(GameController gameController, float delay, OnAnimationComplete onAnimationComplete)
    {
        _gameController = gameController;
        // The hit this mark stands for: the game has already counted it.
        _damageCount = gameController.damageCount;
        _onAnimationComplete = onAnimationComplete;

        // Unscaled, as the game slows down after the hit
        HOTween.From(transform, duration * 0.5f, new TweenParms().
            Prop("localScale", Vector3.zero).
            Delay(delay).
            Ease(EaseType.EaseOutBack).
            UpdateType(UpdateType.TimeScaleIndependentUpdate));

        HOTween.To(transform, duration * 0.5f, new TweenParms().
            Prop("position", gameController.gameHud.damageHud.DamageIconWorldPosition(_damageCount)).
            Delay(delay + duration * 0.5f).
            Ease(EaseType.EaseInSine).
            UpdateType(UpdateType.TimeScaleIndependentUpdate).
            OnComplete(OnAnimationDidFinish));
    }

    private void OnAnimationDidFinish()
    {
        _gameController.gameHud.damageHud.SetDamageCount(_damageCount, true);

        if (_onAnimationComplete != null)
        {
            _onAnimationComplete();
        }

        Destroy(gameObject);
    }
}
