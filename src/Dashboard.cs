using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The bar at the top of the menu and game screens: the player's XP cell, the coin counter and a
/// close button for the popup on top. One per scene, reached through Instance.
/// </summary>
public class Dashboard : MonoBehaviour
{
	private static Dashboard _instance;

	[Header("Linked Objects")]
	public DashboardPlayerXpCell playerXpCell;
	public TextMeshPro coinCountLabel;
	public Transform coinIcon;
	public Button closeButton;

	/// <summary>
	/// The popups on screen, in the order they were shown; the close button acts on the last.
	/// </summary>
	private List<Popup> _visiblePopups = new List<Popup>();

	public static Dashboard Instance
	{
		get { return _instance; }
	}

	/// <summary>
	/// Where the coins of a coin animation fly to.
	/// </summary>
	public Vector3 coinIconPosition
	{
		get { return coinIcon.position; }
	}

	private void Awake()
	{
		_instance = this;
		// Only the store's pages turn the close button on.
		SetCloseButtonActive(false);
	}

	private void Start()
	{
		UpdateCoinCount();
	}

	public void SetCloseButtonActive(bool isActive)
	{
		closeButton.isActive = isActive;
	}

	/// <summary>
	/// Shows the profile's coins; a coin animation calls it when its last coin arrives.
	/// </summary>
	public void UpdateCoinCount()
	{
		coinCountLabel.text = DataManager.Instance.userData.hardCoin.ToString();
	}

	#region Events

	private void On_ButtonUp(Button button)
	{
		if (button == closeButton && _visiblePopups.Count > 0)
		{
			_visiblePopups[_visiblePopups.Count - 1].OnDashboardCloseButtonPressed();
		}
	}

	private void OnHardCoinCountChanged()
	{
		UpdateCoinCount();
	}

	private void OnPopupVisible(Popup popup)
	{
		_visiblePopups.Add(popup);
	}

	private void OnPopupInvisible(Popup popup)
	{
		_visiblePopups.Remove(popup);
	}

	private void OnEnable()
	{
		EventManager.OnHardCoinCountChanged += OnHardCoinCountChanged;
		EventManager.OnPopupVisible += OnPopupVisible;
		EventManager.OnPopupInvisible += OnPopupInvisible;
	}

	private void OnDisable()
	{
		UnsubscribeEvents();
	}

	private void OnDestroy()
	{
		UnsubscribeEvents();

		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void UnsubscribeEvents()
	{
		EventManager.OnHardCoinCountChanged -= OnHardCoinCountChanged;
		EventManager.OnPopupVisible -= OnPopupVisible;
		EventManager.OnPopupInvisible -= OnPopupInvisible;
	}

	#endregion
}
