using UnityEngine;
using Holoville.HOTween;
using TMPro;

/// <summary>
/// A small coloured badge with a text on it ("NEW", "BEST VALUE"...), which can shake to draw the
/// eye.
/// </summary>
public class TextBadge : MonoBehaviour
{
	[Header("Linked Objects")]
	public SpriteRenderer bgRenderer;
	public TextMeshPro label;

	private float _scale = 1f;
	private Color _color = Color.white;
	private Color _textColor = Color.white;

	public void Init(string text, float scale, Color color, Color textColor)
	{
		_scale = scale;
		_color = color;
		_textColor = textColor;

		label.text = text;
		bgRenderer.color = color;
		label.color = textColor;
		transform.localScale = new Vector3(scale, scale, 1f);
	}

	/// <summary>
	/// Starts an endless wobble. With uiScaleAssist the badge is first brought to its Init scale
	/// times uiScaleAssistRefScale, so the wobble runs around that size whatever scale it had.
	/// </summary>
	public void StartShaking(bool uiScaleAssist = false, float uiScaleAssistRefScale = 1f)
	{
		if (uiScaleAssist)
		{
			float scale = _scale * uiScaleAssistRefScale;
			transform.localScale = new Vector3(scale, scale, 1f);
		}

		// Tilts from one side to the other and back, endlessly.
		transform.localRotation = Quaternion.Euler(0f, 0f, -8f);
		HOTween.To(transform, 0.15f, new TweenParms().Prop("localRotation", Quaternion.Euler(0f, 0f, 8f)).Ease(EaseType.EaseInOutSine).Loops(-1, LoopType.Yoyo));
	}

	/// <summary>
	/// Fades the badge with the button it sits on.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		bgRenderer.color = new Color(_color.r, _color.g, _color.b, _color.a * alpha);
		label.color = new Color(_textColor.r, _textColor.g, _textColor.b, _textColor.a * alpha);
	}
}
