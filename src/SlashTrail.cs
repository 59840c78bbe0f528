using UnityEngine;

/// <summary>
/// The trail behind the player's finger, made from the current slash's trail prefab once its
/// assets are loaded: each drawn point moves it on, each new trail takes the slash's trail colour,
/// and it clears when hidden so the next touch starts a new trail.
/// </summary>
public class SlashTrail : MonoBehaviour
{
    [Header("Linked Objects")]
    public TrailRenderer trailRenderer;

    private bool _isVisible;
    private GameObject _slashTrail;

    private void Start()
    {
        SetSlashTrail();
    }

    public void Draw(Vector3 worldPosition)
    {
        transform.position = worldPosition;

        if (!_isVisible)
        {
            _isVisible = true;
            if (trailRenderer != null)
            {
                SlashData slash = SlashManager.Instance.currentSlashData;
                Color color = SlashData.PickColor(slash.trailColors, slash.randomTrailColor);
                trailRenderer.startColor = color;
                trailRenderer.endColor = new Color(color.r, color.g, color.b, 0f);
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

    /// <summary>
    /// Puts the current slash's loaded trail prefab in place of the trail shown; until it is
    /// loaded the trail shown stays.
    /// </summary>
    private void SetSlashTrail()
    {
        GameObject prefab = SlashManager.Instance.currentSlashData.GameAsset("slash_trail_particle") as GameObject;
        if (prefab == null)
        {
            return;
        }

        // The trail shown goes, and the new one waits for the next touch.
        Hide();
        if (_slashTrail != null)
        {
            Destroy(_slashTrail);
        }

        _slashTrail = Instantiate(prefab);
        _slashTrail.transform.parent = transform;
        _slashTrail.transform.localPosition = Vector3.zero;
        trailRenderer = _slashTrail.GetComponentInChildren<TrailRenderer>();
        Hide();
    }

    private void OnSlashAssetsReady(string slashId)
    {
        SetSlashTrail();
    }

    private void OnEnable()
    {
        EventManager.OnSlashAssetsReady += OnSlashAssetsReady;
    }

    private void OnDisable()
    {
        EventManager.OnSlashAssetsReady -= OnSlashAssetsReady;
    }
}
