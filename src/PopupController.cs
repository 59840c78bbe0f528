using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates popups by name from its item list and keeps the popup layer: the popups on screen, in
/// the order they were shown. The layer events are raised when the first popup is shown and when
/// the last one has closed; the physical back button goes to the content of the top popup.
/// </summary>
public class PopupController : MonoBehaviour
{
	#region Variables

	private List<Popup> _visiblePopups = new List<Popup>();

	// Each popup shown sits this much nearer the camera than the one below it.
	[Header("Settings")]
	public float popupDepth = 1f;

	[Header("Prefabs")]
	public GameObject dialogPopupPrefab;
	public GameObject fullScreenPopupPrefab;

	[Header("Popups")]
	public PopupControllerItem[] items;

	#endregion

	#region Properties

	public int visiblePopupCount
	{
		get { return _visiblePopups.Count; }
	}

	#endregion

	#region Init

	private void Awake()
	{
		PopupManager.SetController(this);
	}

	#endregion

	#region Create

	/// <summary>
	/// Builds the popup of the item's type with a copy of the item's content in it, and returns it
	/// hidden; the caller fills the content in and calls Show. An unknown name leaves item null and
	/// throws.
	/// </summary>
	public Popup CreatePopup(string name)
	{
		PopupControllerItem item = GetItem(name);

		GameObject prefab = (item.type == Popup.PopupType.FullScreen) ? fullScreenPopupPrefab : dialogPopupPrefab;
		Popup popup = Instantiate(prefab).GetComponent<Popup>();
		popup.name = name;
		popup.transform.parent = transform;
		popup.transform.localPosition = Vector3.zero;

		PopupContent content = Instantiate(item.content).GetComponent<PopupContent>();
		popup.SetContent(this, content);

		popup.gameObject.SetActive(false);

		return popup;
	}

	private PopupControllerItem GetItem(string name)
	{
		foreach (PopupControllerItem item in items)
		{
			if (item.name == name)
			{
				return item;
			}
		}

		return null;
	}

	#endregion

	#region Popup Layer

	/// <summary>
	/// Called by a popup as its show starts.
	/// </summary>
	public void OnPopupShow(Popup popup)
	{
		_visiblePopups.Add(popup);

		Vector3 position = popup.transform.localPosition;
		position.z = -popupDepth * _visiblePopups.Count;
		popup.transform.localPosition = position;

		if (_visiblePopups.Count == 1)
		{
			EventManager.PopupLayerVisible();
		}

		EventManager.PopupVisible(popup);
	}

	/// <summary>
	/// Called by a popup once it has closed.
	/// </summary>
	public void OnPopupClose(Popup popup)
	{
		_visiblePopups.Remove(popup);

		EventManager.PopupInvisible(popup);

		if (_visiblePopups.Count == 0)
		{
			EventManager.PopupLayerInvisible();
		}
	}

	/// <summary>
	/// Only the top popup gets the back button, and only while it takes input.
	/// </summary>
	private void OnPhysicalBackButtonPressed()
	{
		if (_visiblePopups.Count == 0)
		{
			return;
		}

		Popup topPopup = _visiblePopups[_visiblePopups.Count - 1];
		if (topPopup.isInteractive)
		{
			topPopup.content.OnPhysicalBackButtonPressed();
		}
	}

	#endregion

	#region Events

	private void OnEnable()
	{
		EventManager.OnPhysicalBackButtonPressed += OnPhysicalBackButtonPressed;
	}

	private void OnDisable()
	{
		UnsubscribeEvents();
	}

	private void OnDestroy()
	{
		UnsubscribeEvents();
	}

	private void UnsubscribeEvents()
	{
		EventManager.OnPhysicalBackButtonPressed -= OnPhysicalBackButtonPressed;
	}

	#endregion
}
