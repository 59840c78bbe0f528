using UnityEngine;

/// <summary>
/// The trail behind the player's finger: each drawn point moves it on, and it clears when hidden
/// so the next touch starts a new trail.
/// </summary>
public class SlashTrail : MonoBehaviour
{
    [Header("Linked Objects")]
    public TrailRenderer trailRenderer;

    private bool _isVisible;

    public void Draw(Vector3 worldPosition)
    {
        transform.position = worldPosition;

        if (!_isVisible)
        {
            _isVisible = true;
            if (trailRenderer != null)
            {
                trailRenderer.Clear();
                trailRenderer.enabled = true;
            }
        }
    }

    public void Hide()
    {
        _isVisible = false;
        if (trailRenderer != null)
        {
            trailRenderer.enabled = false;
        }
    }
}
