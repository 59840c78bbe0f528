using System.Collections;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// A popup on the popup layer: a dimmed background, an optional close button and one
/// PopupContent. PopupController creates it hidden; Show brings it in and Close takes it out. Once
/// it has gone, the next popup (if one was set) is shown, the controller is told, and the close
/// callback is sent by method name.
/// </summary>
public class Popup : MonoBehaviour
{
	/// <summary>
	/// A dialog pops its content container in before the content animates; a full-screen popup
	/// (FullScreenPopup) lets the content animate at once.
	/// </summary>
	public enum PopupType
	{
		Dialog = 0,
		FullScreen
	}

	#region Variables

	protected PopupType _type = PopupType.Dialog;
	protected PopupContent _content;
	protected PopupController _controller;

	private GameObject _closeCallBackReceiver;
	private string _closeCallBackMethodName;

	private Popup _nextPopup;
	private bool _showNextPopupWhileClosing;

	private bool _isInteractive;
	private bool _destroyOnExit = true;
	private bool _closeWithAnimation = true;

	#endregion

	#region Inspector Variables

	[Header("Settings")]
	public float backgroundAppearTime = 0.25f;
	public float backgroundAlpha = 0.75f;

	[Header("Linked Objects")]
	public SpriteRenderer background;
	public Transform contentContainer;
	public Button closeButton;

	#endregion

	#region Properties

	public PopupContent content
	{
		get { return _content; }
	}

	/// <summary>
	/// True from the end of the show transaction until Close starts; only then does the back
	/// button reach the content.
	/// </summary>
	public bool isInteractive
	{
		get { return _isInteractive; }
	}

	#endregion

	#region Init

	public void Init(PopupType type)
	{
		_type = type;
	}

	/// <summary>
	/// Called by PopupController: the content goes into the content container and the close
	/// button stays hidden until ShowCloseButton.
	/// </summary>
	public void SetContent(PopupController controller, PopupContent content)
	{
		_controller = controller;
		_content = content;

		Transform contentTransform = content.transform;
		contentTransform.parent = contentContainer;
		contentTransform.localPosition = Vector3.zero;

		content.SetPopup(this);

		closeButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// The receiver gets methodName by SendMessage once the popup has closed. A later call replaces
	/// the earlier one.
	/// </summary>
	public void SetCloseCallBack(GameObject receiver, string methodName)
	{
		_closeCallBackReceiver = receiver;
		_closeCallBackMethodName = methodName;
	}

	/// <summary>
	/// The next popup is shown when this one closes: at the start of the close when
	/// showWhileClosing is set, otherwise once this one has gone. Either way it is shown before this
	/// popup leaves the layer, so the popup layer stays visible between the two.
	/// </summary>
	public void SetNextPopup(Popup nextPopup, bool showWhileClosing = false)
	{
		_nextPopup = nextPopup;
		_showNextPopupWhileClosing = showWhileClosing;
	}

	public void ShowCloseButton()
	{
		closeButton.gameObject.SetActive(true);
	}

	#endregion

	#region Show

	public virtual void Show(bool withBackgroundAnimation = true, bool withShowAnimation = true)
	{
		// The controller is told before the popup is enabled, so the new content does not receive
		// the visibility event of its own popup.
		_controller.OnPopupShow(this);
		gameObject.SetActive(true);

		// Buttons stay off while the popup comes in.
		_content.OnButtonStatusChanged(false);
		_content.OnWillEnterScreen();

		// Background
		Color c = background.color;
		c.a = backgroundAlpha;
		if (withBackgroundAnimation)
		{
			background.color = new Color(c.r, c.g, c.b, 0f);
			HOTween.To(background, backgroundAppearTime, new TweenParms().Prop("color", c));
		}
		else
		{
			background.color = c;
		}

		if (_type == PopupType.Dialog)
		{
			if (withShowAnimation)
			{
				contentContainer.localScale = new Vector3(0.5f, 0.5f, 1f);
				HOTween.To(contentContainer, 0.3f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack).OnComplete(OnContainerShowAnimComplete));
			}
			else
			{
				OnContainerShowAnimComplete();
			}
		}
	}

	private void OnContainerShowAnimComplete()
	{
		_content.OnPopupContentShowAnimStart(OnEnterScreen);
	}

	/// <summary>
	/// The content's show transaction has finished: the popup is on screen and takes input.
	/// </summary>
	protected void OnEnterScreen()
	{
		_isInteractive = true;
		_content.OnButtonStatusChanged(true);
		_content.OnEnterScreen();
	}

	#endregion

	#region Close

	public virtual void Close(bool destroy = true, bool withAnimation = true)
	{
		_isInteractive = false;
		_destroyOnExit = destroy;
		_closeWithAnimation = withAnimation;

		_content.OnButtonStatusChanged(false);
		_content.OnWillExitScreen();

		if (_nextPopup != null && _showNextPopupWhileClosing)
		{
			ShowNextPopup();
		}

		// Background
		Color c = background.color;
		c.a = 0f;
		if (withAnimation)
		{
			HOTween.To(background, backgroundAppearTime, new TweenParms().Prop("color", c));
		}
		else
		{
			background.color = c;
		}

		if (_type == PopupType.Dialog)
		{
			_content.OnPopupContentDisappearAnimStart(OnContentDisappeared);
		}
	}

	private void OnContentDisappeared()
	{
		if (_closeWithAnimation)
		{
			HOTween.To(contentContainer, 0.2f, new TweenParms().Prop("localScale", new Vector3(0.5f, 0.5f, 1f)).Ease(EaseType.EaseInBack).OnComplete(OnExitScreen));
		}
		else
		{
			OnExitScreen();
		}
	}

	/// <summary>
	/// The content's hide transaction has finished: the popup leaves the layer.
	/// </summary>
	protected void OnExitScreen()
	{
		_content.OnExitScreen();

		if (_nextPopup != null)
		{
			ShowNextPopup();
		}

		_controller.OnPopupClose(this);

		if (_closeCallBackReceiver != null)
		{
			_closeCallBackReceiver.SendMessage(_closeCallBackMethodName);
		}

		if (_destroyOnExit)
		{
			Destroy(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	private void ShowNextPopup()
	{
		Popup nextPopup = _nextPopup;
		_nextPopup = null;
		nextPopup.Show(true, true);
	}

	#endregion

	#region Effects

	/// <summary>
	/// Shakes the content container around its place for duration seconds of unscaled time, the
	/// offset fading out towards the end.
	/// </summary>
	public void Shake(float strength = 0.1f, float duration = 0.3f)
	{
		StartCoroutine(_Shake(strength, duration));
	}

	private IEnumerator _Shake(float strength, float duration)
	{
		Vector3 origin = contentContainer.localPosition;
		float time = 0f;

		while (time < duration)
		{
			float amount = strength * (1f - time / duration);
			contentContainer.localPosition = origin + new Vector3(Random.Range(-amount, amount), Random.Range(-amount, amount), 0f);

			yield return null;

			time += Time.unscaledDeltaTime;
		}

		contentContainer.localPosition = origin;
	}

	#endregion

	#region Buttons

	/// <summary>
	/// Button events of the content come up here too; only the popup's own close button is taken.
	/// </summary>
	private void On_ButtonUp(Button button)
	{
		if (button == closeButton)
		{
			_content.OnCloseButtonPressed();
			Close(true, true);
		}
	}

	/// <summary>
	/// Called by the dashboard when its close button is pressed over this popup.
	/// </summary>
	public void OnDashboardCloseButtonPressed()
	{
		_content.OnDashboardCloseButtonPressed();
		Close(true, true);
	}

	#endregion
}
