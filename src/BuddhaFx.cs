using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// The screen effect while the buddha power-up slows the game: it fades in on Play, takes a new
/// colour when the power-up is rewound, and fades out on Stop before reporting back.
/// </summary>
public class BuddhaFx : MonoBehaviour
{
    public delegate void OnStopComplete();

    [Header("Settings")]
    public float fadeTime = 0.3f;

    [Header("Linked Objects")]
    public SpriteRenderer overlay;
    public ParticleSystem particles;

    private OnStopComplete _onStopComplete;

    public void Play()
    {
        gameObject.SetActive(true);

        if (particles != null)
        {
            particles.Play();
        }

        if (overlay != null)
        {
            Color color = overlay.color;
            color.a = 1f;
            HOTween.To(overlay, fadeTime, new TweenParms().Prop("color", color).UpdateType(UpdateType.TimeScaleIndependentUpdate));
        }
    }

    public void SetColor(Color color, float time)
    {
        if (overlay != null)
        {
            HOTween.To(overlay, time, new TweenParms().Prop("color", color).UpdateType(UpdateType.TimeScaleIndependentUpdate));
        }
    }

    /// <summary>
    /// Stops the effect, fading out when animated; the callback runs once it is gone.
    /// </summary>
    public void Stop(bool animated, OnStopComplete onStopComplete)
    {
        _onStopComplete = onStopComplete;

        if (particles != null)
        {
            particles.Stop();
        }

        if (animated && overlay != null)
        {
            Color color = overlay.color;
            color.a = 0f;
            HOTween.To(overlay, fadeTime, new TweenParms().
                Prop("color", color).
                UpdateType(UpdateType.TimeScaleIndependentUpdate).
                OnComplete(OnFadeOutComplete));
        }
        else
        {
            OnFadeOutComplete();
        }
    }

    private void OnFadeOutComplete()
    {
        if (_onStopComplete != null)
        {
            _onStopComplete();
        }
    }
}
