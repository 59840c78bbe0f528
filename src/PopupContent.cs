using UnityEngine;

/// <summary>
/// Base of every popup body. The popup that holds it calls these members as it comes in and goes
/// out: the content runs its own show and hide animations and calls the TransactionAnimAction it is
/// given when the animation has finished, and the popup moves on only then.
/// </summary>
public class PopupContent : MonoBehaviour
{
	/// <summary>
	/// Handed to the show and hide animations; the content calls it once its animation is done.
	/// </summary>
	public delegate void TransactionAnimAction();

	protected Popup _popup;

	public Popup popup
	{
		get { return _popup; }
	}

	/// <summary>
	/// Called by the popup when it takes this content in.
	/// </summary>
	public void SetPopup(Popup popup)
	{
		_popup = popup;
	}

	#region Transaction Animations

	/// <summary>
	/// The content's entry animation starts. The base has no animation of its own, so a content
	/// must call onTransactionComplete itself, or the popup never finishes coming in.
	/// </summary>
	public virtual void OnPopupContentShowAnimStart(TransactionAnimAction onTransactionComplete)
	{
	}

	/// <summary>
	/// The content's exit animation starts; as with the show, the content calls
	/// onTransactionComplete when it is done.
	/// </summary>
	public virtual void OnPopupContentDisappearAnimStart(TransactionAnimAction onTransactionComplete)
	{
	}

	#endregion

	#region Buttons

	/// <summary>
	/// The popup disables the buttons while it is moving in or out and enables them once it is on
	/// screen.
	/// </summary>
	public virtual void OnButtonStatusChanged(bool enabled)
	{
	}

	/// <summary>
	/// The physical back button closes the popup unless the content says otherwise.
	/// </summary>
	public virtual void OnPhysicalBackButtonPressed()
	{
		_popup.Close(true, true);
	}

	/// <summary>
	/// The popup's own close button was pressed; the popup closes after this.
	/// </summary>
	public virtual void OnCloseButtonPressed()
	{
	}

	/// <summary>
	/// The dashboard's close button was pressed; the popup closes after this.
	/// </summary>
	public virtual void OnDashboardCloseButtonPressed()
	{
	}

	#endregion

	#region Lifecycle

	public virtual void OnWillEnterScreen()
	{
	}

	public virtual void OnEnterScreen()
	{
	}

	public virtual void OnWillExitScreen()
	{
	}

	public virtual void OnExitScreen()
	{
	}

	#endregion
}
