using System.Collections;
using UnityEngine;

/// <summary>
/// The game's background: holds the theme's background content under a child named "Content",
/// pans with the device tilt and shakes with the shapes.
/// </summary>
public class GameBackground : MonoBehaviour
{
    // Farthest the background moves sideways at full tilt, in world units
    public const float MAX_PAN_POSITION = 0.1f;

    private Vector3 _position;
    private Vector3 _panOffset;
    private Vector3 _shakeOffset;
    private Coroutine _shakeCoroutine;

    public void Init(Vector3 position)
    {
        _position = position;
        UpdatePosition();
    }

    /// <summary>
    /// Puts a copy of the theme's background content in place of the current one.
    /// </summary>
    public void SetContent(GameObject content)
    {
        GameObject contentObject = Instantiate(content);
        contentObject.name = "Content";
        contentObject.layer = gameObject.layer;

        Transform contentTransform = contentObject.transform;
        contentTransform.parent = transform;
        contentTransform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Orientation -1..1 moves the background up to MAX_PAN_POSITION to the other side.
    /// </summary>
    public void Pan(float ratio)
    {
        _panOffset.x = -MAX_PAN_POSITION * ratio;
        UpdatePosition();
    }

    /// <summary>
    /// Shakes for time seconds: full magnitude for maxMagnitudeTime, then fading out.
    /// </summary>
    public void Shake(float magnitude, float time, float maxMagnitudeTime = 0f, bool useUnscaledTime = false)
    {
        if (_shakeCoroutine != null)
        {
            StopCoroutine(_shakeCoroutine);
        }

        _shakeCoroutine = StartCoroutine(ShakeAnimation(magnitude, time, maxMagnitudeTime, useUnscaledTime));
    }

    private IEnumerator ShakeAnimation(float magnitude, float time, float maxMagnitudeTime, bool useUnscaledTime)
    {
        float elapsed = 0;
        while (elapsed < time)
        {
            float strength = elapsed <= maxMagnitudeTime ? magnitude :
                             magnitude * (1f - (elapsed - maxMagnitudeTime) / (time - maxMagnitudeTime));

            _shakeOffset = new Vector3(Random.Range(-strength, strength), Random.Range(-strength, strength), 0);
            UpdatePosition();

            yield return null;

            elapsed += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        _shakeOffset = Vector3.zero;
        UpdatePosition();
        _shakeCoroutine = null;
    }

    private void UpdatePosition()
    {
        transform.localPosition = _position + _panOffset + _shakeOffset;
    }
}
