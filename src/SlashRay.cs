using UnityEngine;
using Holoville.HOTween;
using iSlash;

/// <summary>
/// Flash drawn along a slice in the current slash's ray colour: stretched from one slice point to
/// the other, it fades and then deactivates itself so SlashLineController can reuse it.
/// </summary>
public class SlashRay : MonoBehaviour
{
    [Header("Settings")]
    public SlashType type;
    public float duration = 0.25f;

    [Header("Linked Objects")]
    public SpriteRenderer rayRenderer;

    [System.NonSerialized]
    public float z;

    public void Init(Vector2 point1, Vector2 point2)
    {
        Vector2 direction = point2 - point1;
        Vector2 center = (point1 + point2) * 0.5f;

        transform.position = new Vector3(center.x, center.y, z);
        transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
        transform.localScale = new Vector3(direction.magnitude, 1f, 1f);

        if (rayRenderer != null)
        {
            SlashData slash = SlashManager.Instance.currentSlashData;
            Color color = SlashData.PickColor(slash.rayColors, slash.randomRayColor);
            rayRenderer.color = color;
            HOTween.To(rayRenderer, duration, new TweenParms().Prop("color", new Color(color.r, color.g, color.b, 0f)).IntId(Config.tweenIdGame));
        }

        HOTween.To(transform, duration, new TweenParms().Prop("localScale", new Vector3(direction.magnitude, 0f, 1f)).
            IntId(Config.tweenIdGame).
            OnComplete(OnAnimationDidFinish));
    }

    private void OnAnimationDidFinish()
    {
        gameObject.SetActive(false);
    }
}
