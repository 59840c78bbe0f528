/*
 * Shows an error popup whose title, description, button and image are animated in and out with
 * HOTween when the popup framework starts its show or disappear animation. Init fills in the
 * texts, makes the labels and button transparent and deactivates the image, so the show tweens
 * start from that state. The completion callback passed in is stored in a shared field and invoked
 * when the button's position tween finishes. Releasing the button asks the owning popup to close.
 */
using UnityEngine;
using Holoville.HOTween;
using TMPro;

public class ErrorContent : PopupContent {

	// Linked Objects
	[Header("Linked Objects")]
    public TextMeshPro titleLabel;
	public TextMeshPro descLabel;
	public StandardButton button;
	public SpriteRenderer imageRenderer;

	/// <summary>
	/// Callback from the latest show or hide call; both completion handlers read it, so a later
	/// call replaces an earlier one.
	/// </summary>
	TransactionAnimAction	onTransactionCompleteAction;

	public void Init(string titleText, string descriptionText, string buttonText) {
		titleLabel.text = titleText;
		descLabel.text = descriptionText;
		button.text = buttonText;
		// The image stays inactive until PlayShowAnimation activates it.
		imageRenderer.gameObject.SetActive(false);
		Color c = titleLabel.color;
		c.a = 0.0f;
		titleLabel.color = c;
		c = descLabel.color;
		c.a = 0.0f;
		descLabel.color = c;
		// The button becomes white with zero alpha, and the show tween brings it to opaque
		// Color.white.
		button.color = new Color(1, 1, 1, 0);
	}
	
	private void PlayShowAnimation(TransactionAnimAction onTransactionComplete) {
		onTransactionCompleteAction = onTransactionComplete;

		imageRenderer.gameObject.SetActive(true);
		// From tweens run from the given value back to the current one, so the image grows from
		// 0.4 scale to its resting scale.
		HOTween.From(imageRenderer.transform, 0.4f, new TweenParms().Prop("localScale", new Vector3(0.4f, 0.4f, 1)).Ease(EaseType.EaseOutBack));
		HOTween.From(imageRenderer, 0.2f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Ease(EaseType.EaseOutBack));

		Color c = titleLabel.color;
		c.a = 1.0f;
		HOTween.To(titleLabel, 0.3f, new TweenParms().Prop("color", c));
		c = descLabel.color;
		c.a = 1.0f;
		HOTween.To(descLabel, 0.3f, new TweenParms().Prop("color", c));
		HOTween.To(button, 0.35f, new TweenParms().Prop("color", Color.white));
		// The button rises 0.25 units into its resting position. Its OnComplete fires the stored
		// callback even though the 0.4 second image scale tween may still be running.
		HOTween.From(button.transform, 0.35f, new TweenParms().Prop("localPosition", button.transform.localPosition - new Vector3(0f, 0.25f, 0f)).Ease(EaseType.EaseOutSine).OnComplete(OnShowAnimationComplete));
	}

	private void OnShowAnimationComplete() {

		// A null callback is skipped, but OnTransactionAnimComplete still runs.
		if (onTransactionCompleteAction != null) {
			onTransactionCompleteAction();
		}

		OnTransactionAnimComplete();
	}

	private void HideAnimation(TransactionAnimAction onTransactionComplete) {
		onTransactionCompleteAction = onTransactionComplete;
		
		imageRenderer.gameObject.SetActive(true);
		// The image shrinks to zero scale and fades out together with the labels.
		HOTween.To(imageRenderer.transform, 0.4f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack));
		HOTween.To(imageRenderer, 0.25f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Ease(EaseType.EaseOutBack));
		
		Color c = titleLabel.color;
		c.a = 0.0f;
		HOTween.To(titleLabel, 0.25f, new TweenParms().Prop("color", c));
		c = descLabel.color;
		c.a = 0.0f;
		HOTween.To(descLabel, 0.25f, new TweenParms().Prop("color", c));
		HOTween.To(button, 0.35f, new TweenParms().Prop("color", new Color(1, 1, 1, 0)));
		// The button drops 0.5 units below its current position while fading. Its completion
		// invokes the stored callback, and nothing here moves the button back.
		HOTween.To(button.transform, 0.35f, new TweenParms().Prop("localPosition", button.transform.localPosition - new Vector3(0f, 0.5f, 0f)).Ease(EaseType.EaseInSine).OnComplete(OnHideAnimationCompleted));
	}

	private void OnHideAnimationCompleted() {

		if (onTransactionCompleteAction != null) {
			onTransactionCompleteAction();
		}
	}

	private void OnTransactionAnimComplete() {

	}

	#region Overrides

	public override void OnPopupContentShowAnimStart(TransactionAnimAction onTransactionComplete) {
		base.OnPopupContentShowAnimStart(onTransactionComplete);

		PlayShowAnimation(onTransactionComplete);
	}
	
	public override void OnPopupContentDisappearAnimStart(TransactionAnimAction onTransactionComplete) {
		base.OnPopupContentDisappearAnimStart(onTransactionComplete);

		HideAnimation(onTransactionComplete);
	}

	public override void OnButtonStatusChanged (bool enabled) {
		base.OnButtonStatusChanged (enabled);
		// Hides or shows the button to match the popup's button state.
		button.SetActive(enabled);
	}

	#endregion

	#region Callbacks

	/// <summary>
	/// Releasing the button closes the owning popup with both flags set to true.
	/// </summary>
	private void On_ButtonUp(Button button) {
		popup.Close(true, true);
	}

	#endregion
}
