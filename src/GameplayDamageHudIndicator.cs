/*
 * Shows a single damage slot as two stacked sprite renderers, an off one and an on one, and _isOn
 * records the state last set. Without animation it simply activates the matching renderer. With
 * animation both renderers are activated while scale and fade tweens cross from one to the other,
 * and completion callbacks restore the faded renderer's color and scale and hide it. size reports
 * the off renderer's size, which the parent HUD uses for layout.
 */
using UnityEngine;
using Holoville.HOTween;

public class GameplayDamageHudIndicator : MonoBehaviour
{
	/// <summary>
	/// Starts false, so a new indicator counts as off.
	/// </summary>
	private bool _isOn;

	[Header ("Linked Objects")]
	public SpriteRenderer spriteRendererOff;
	public SpriteRenderer spriteRendererOn;

	public Vector2 size {
		get {
			return spriteRendererOff.size;
		}
	}

	public void Init(Sprite offSprite, Sprite onSprite) {
		SetSprites(offSprite, onSprite);
	}

	public void SetSprites(Sprite offSprite, Sprite onSprite) {
		spriteRendererOn.sprite = onSprite;
		spriteRendererOff.sprite = offSprite;

		SetIndicator(_isOn, false);
	}

	public void SetIndicator(bool on, bool withAnimation) {
		// Setting the state it already has does nothing, so repeated calls never replay an
		// animation.
		if(_isOn == on) {
			return;
		}

		_isOn = on;

		if(withAnimation) {
			// Both renderers stay visible during the crossfade; the completion callback hides the
			// one that faded out.
			spriteRendererOff.gameObject.SetActive(true);
			spriteRendererOn.gameObject.SetActive(true);

			if(on) {
				// The on sprite starts at twice its size, shrinks to 0.7, overshoots to 1.15 and
				// settles at 1, taking 0.2 + 0.15 + 0.15 = 0.5 seconds.
				spriteRendererOn.transform.localScale = new Vector3(2f, 2f, 1f);

				// On icon animation
				Tweener seq1 = HOTween.To(spriteRendererOn.transform, 0.2f, new TweenParms().
					Prop("localScale", new Vector3(0.7f, 0.7f, 1f))
				);
				Tweener seq2 = HOTween.To(spriteRendererOn.transform, 0.15f, new TweenParms().
					Prop("localScale", new Vector3(1.15f, 1.15f, 1f))
				);
				Tweener seq3 = HOTween.To(spriteRendererOn.transform, 0.15f, new TweenParms().
					Prop("localScale", new Vector3(1f, 1f, 1f))
				);

				Sequence seq = new Sequence();
				seq.Append(seq1);
				seq.Append(seq2);
				seq.Append(seq3);
				seq.Play();

				// After 0.1 seconds the off sprite shrinks to 0.75 and fades out over 0.2 seconds,
				// ending at 0.3 seconds.
				HOTween.To(spriteRendererOff.transform, 0.2f, new TweenParms().
					Delay(0.1f).
					Prop("localScale", new Vector3(0.75f, 0.75f, 1f))
				);

				HOTween.To(spriteRendererOff, 0.2f, new TweenParms().
					Delay(0.1f).
					Prop("color", new Color(1f, 1f, 1f, 0f)).
					OnComplete(OnIndicatorOnAnimComplete)
				);
			}
			else {
				// The off sprite squeezes to 0.7, bursts to 2 and eases back to 1, taking 0.3 +
				// 0.25 + 0.25 = 0.8 seconds.
				spriteRendererOff.transform.localScale = new Vector3(1f, 1f, 1f);

				// Off icon animation
				Tweener seq1 = HOTween.To(spriteRendererOff.transform, 0.3f, new TweenParms().
					Prop("localScale", new Vector3(0.7f, 0.7f, 1f))
				);
				Tweener seq2 = HOTween.To(spriteRendererOff.transform, 0.25f, new TweenParms().
					Prop("localScale", new Vector3(2f, 2f, 1f))
				);
				Tweener seq3 = HOTween.To(spriteRendererOff.transform, 0.25f, new TweenParms().
					Prop("localScale", new Vector3(1f, 1f, 1f)).
					Ease(EaseType.EaseOutBack)
				);

				Sequence seq = new Sequence();
				seq.Append(seq1);
				seq.Append(seq2);
				seq.Append(seq3);
				seq.Play();

				spriteRendererOn.transform.localScale = new Vector3(1f, 1f, 1f);

				HOTween.To(spriteRendererOn.transform, 0.3f, new TweenParms().
					Prop("localScale", new Vector3(0.7f, 0.7f, 1f))
				);

				// These two tweens start once the 0.3 second shrink ends, then grow the on sprite
				// to 3 and fade it out, so they also finish at 0.8 seconds.
				HOTween.To(spriteRendererOn.transform, 0.5f, new TweenParms().
					Delay(0.3f).
					Prop("localScale", new Vector3(3f, 3f, 1f))
				);

				HOTween.To(spriteRendererOn, 0.5f, new TweenParms().
					Delay(0.3f).
					Prop("color", new Color(1f, 1f, 1f, 0f)).
					OnComplete(OnIndicatorOffAnimComplete)
				);
			}
		}
		else {
			// Exactly one renderer is left active, matching the new state.
			spriteRendererOff.gameObject.SetActive(!on);
			spriteRendererOn.gameObject.SetActive(on);
		}
	}

	/// <summary>
	/// Restores white and unit scale before hiding, so the off sprite looks normal the next time it
	/// is shown.
	/// </summary>
	private void OnIndicatorOnAnimComplete() {
		spriteRendererOff.color = Color.white;
		spriteRendererOff.transform.localScale = Vector3.one;
		spriteRendererOff.gameObject.SetActive(false);
	}

	private void OnIndicatorOffAnimComplete() {
		spriteRendererOn.color = Color.white;
		spriteRendererOn.transform.localScale = Vector3.one;
		spriteRendererOn.gameObject.SetActive(false);
	}
}
