/*
 * Shows one tutorial slide with an OK button, animates them in and out, and closes the popup when
 * OK is pressed. Init must run before the show animation: it activates only the chosen slide, sets
 * the button text, and sets the start state (slide at scale zero, button transparent) that the
 * show tweens animate from. The popup passes a completion callback to the show and disappear
 * overrides; it is stored and run when the last tween of that animation ends.
 */
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// How-to-play popup: shows one slide of the tutorial (slideNumber counts from 1) with an OK
/// button that closes it. The game waits for the close callback to go on.
/// </summary>
public class HowToPlayContent : PopupContent
{
	#region Variables

	private Transform _slide;
	private TransactionAnimAction onTransactionCompleteAction;

	#endregion

	#region Linked Objects

	[Header("Linked Objects")]
	public GameObject[] slides;
	public StandardButton buttonOk;

	#endregion

	#region Init

	public void Init(GameController gameController, int slideNumber)
	{
		for (int i = 0; i < slides.Length; i++)
		{
			// With slideNumber 2, only slides[1] is active. A number outside 1..slides.Length
			// leaves every slide hidden, and the next line throws.
			slides[i].SetActive(i == slideNumber - 1);
		}
		_slide = slides[slideNumber - 1].transform;

		buttonOk.text = I2.Loc.LocalizationManager.GetTermTranslation("BUTTON/OK");

		// Start state for the show animation
		_slide.localScale = Vector3.zero;
		buttonOk.color = new Color(1f, 1f, 1f, 0f);
	}

	#endregion

	#region Animations

	private void PlayShowAnimation(TransactionAnimAction onTransactionComplete)
	{
		// The field holds only the latest callback, so OnAnimationComplete runs whichever
		// animation's callback was stored last.
		onTransactionCompleteAction = onTransactionComplete;

		HOTween.To(_slide, 0.4f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack));
		HOTween.To(buttonOk, 0.3f, new TweenParms().Delay(0.2f).Prop("color", Color.white));
		// The button ends last (0.2 + 0.35 s), so it completes the show.
		HOTween.From(buttonOk.transform, 0.35f, new TweenParms().Delay(0.2f).Prop("localPosition", buttonOk.transform.localPosition - new Vector3(0f, 0.5f, 0f)).Ease(EaseType.EaseOutSine).OnComplete(OnAnimationComplete));
	}

	private void HideAnimation(TransactionAnimAction onTransactionComplete)
	{
		onTransactionCompleteAction = onTransactionComplete;

		HOTween.To(buttonOk, 0.25f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f)));
		// The slide's shrink starts 0.1 s in and lasts 0.3 s, ending at 0.4 s, after the button's
		// 0.25 s fade, so it completes the hide.
		HOTween.To(_slide, 0.3f, new TweenParms().Delay(0.1f).Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack).OnComplete(OnAnimationComplete));
	}

	private void OnAnimationComplete()
	{
		if (onTransactionCompleteAction != null)
		{
			onTransactionCompleteAction();
		}
	}

	#endregion

	#region Buttons

	private void On_ButtonUp(Button button)
	{
		if (button == buttonOk)
		{
			popup.Close(true, true);
		}
	}

	public override void OnButtonStatusChanged(bool enabled)
	{
		base.OnButtonStatusChanged(enabled);
		buttonOk.isActive = enabled;
	}

	#endregion

	#region Overrides

	public override void OnPopupContentShowAnimStart(TransactionAnimAction onTransactionComplete)
	{
		base.OnPopupContentShowAnimStart(onTransactionComplete);
		PlayShowAnimation(onTransactionComplete);
	}

	public override void OnPopupContentDisappearAnimStart(TransactionAnimAction onTransactionComplete)
	{
		base.OnPopupContentDisappearAnimStart(onTransactionComplete);
		HideAnimation(onTransactionComplete);
	}

	#endregion
}
