/*
 * One button in the home settings menu, identified by buttonName, that forwards its presses to a
 * shared controller. It can enable or disable its Button, show an overlay icon, and swap its icon
 * sprite either at once or with a shrink, swap and grow tween. The tween's midpoint callback
 * receives the new sprite through the tween's parameter array.
 */
using UnityEngine;
using Holoville.HOTween;

public class HomeSettingsButton : MonoBehaviour
{
	[Header ("Settings")]
	public string buttonName;

	[Header ("Linked Objects")]
	public HomeSettingsButtonController controller;

	public GameObject overlayIcon;

	public SpriteRenderer iconRenderer;
	public SpriteRenderer bgRenderer;

	public Button button;

	public void SetActive(bool active) {
		button.SetActive(active);
	}

	public void ChangeIcon(Sprite iconSprite, bool withAnimation) {
		if(withAnimation) {
			// The sprite is swapped once the icon has shrunk to 0.25 in 0.1 seconds, then it grows
			// back to full size with overshoot over 0.2 seconds.
			Tweener s1 = HOTween.To(iconRenderer.transform, 0.1f, new TweenParms().
				Prop("localScale", new Vector3(0.25f, 0.25f, 1f)).
				OnComplete(OnChangeIcon, new object[]{iconSprite})
			);

			Tweener s2 = HOTween.To(iconRenderer.transform, 0.2f, new TweenParms().
				Prop("localScale", new Vector3(1f, 1f, 1f)).
				Ease(EaseType.EaseOutBack)
			);
			Sequence sequence = new Sequence();
			sequence.Append(s1);
			sequence.Append(s2);

			sequence.Play();
		}
		else {
			iconRenderer.sprite = iconSprite;
		}
	}

	private void OnChangeIcon(TweenEvent e) {
		// The sprite arrives through the tween's parameter array set in ChangeIcon.
		Sprite sprite = (Sprite)((object[])e.parms)[0];

		iconRenderer.sprite = sprite;
	}

	public void SetOverlayIconVisible(bool visible) {
		overlayIcon.SetActive(visible);
	}

	public Vector2 size {
		get {
			// Uses the background's bounds, so this is the world-space size.
			return bgRenderer.bounds.size;
		}
	}

	private void On_ButtonDown(Button button) {
		// Passes this button along so the controller can act on its buttonName.
		controller.OnButtonDown(this);
	}

	private void On_ButtonUp(Button button) {
		controller.OnButtonUp(this);
	}
}
