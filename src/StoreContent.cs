/*
 * Hosts the store popup: a row of tab buttons built from tabs, with one sub-content shown at a
 * time for the selected tab. Init must run first: it stores the referer, InitTop lays out the
 * header and creates the buttons, and SelectTab then instantiates the chosen sub-content. Screen
 * lifecycle calls and button-status calls are passed on to the current sub-content. Purchase
 * results come back through delegates handed over by SetPurchaseActions and are raised as static
 * events. ItemPurchaseSuccessfuly or ItemPurchaseFailed then closes the popup and queues the
 * stored info popup.
 */
using System.Collections.Generic;
using UnityEngine;

public class StoreContent : PopupContent
{
	[System.Serializable]
	public struct TabSettings
	{
		public string name;
		public Sprite iconSprite;
		public GameObject content;
	}

	public delegate void PurchaseAction(Popup coinPopup, Popup infoPopup);
	public delegate void PurchaseCancelAction(Popup coinPopup);

	public static readonly string TAB_SLASHES = "Slashes";
	public static readonly string TAB_THEMES = "Themes";
	public static readonly string TAB_COINS = "Coins";

	/// <summary>
	/// Holds unscaled values at first. InitTop scales x and replaces y, so InitTop must run before
	/// SelectTab passes this to a sub-content.
	/// </summary>
	private Vector2 _contentVisibleArea = new Vector2(6.16f, 9.1f);

	private TabButton[] tabButtons;
	private string _currentTabName = null;
	private StoreSubContent _subContent;
	private string _refererInfo;
	/// <summary>
	/// When true, OnButtonStatusChanged leaves the tab buttons unchanged.
	/// </summary>
	private bool _isTabsDisabled;

	/// <summary>
	/// Per-name press and completion counters. A name with no entry counts from zero.
	/// </summary>
	private Dictionary<string, int> _transactionButtons = new Dictionary<string, int>();
	private Dictionary<string, int> _transactionCompleted = new Dictionary<string, int>();

	[Header("Tabs")]
	public TabSettings[] tabs;

	[Header("Linked Objects")]
	public Transform topContainer;
	public Transform topBg;
	public Transform topLine;
	public Transform topShadow;
	public Transform subContentContainer;

	[Header("Prefabs")]
	public GameObject tabButtonPrefab;

	private Popup purchaseInfoPopup;
	private long storePopupOpenTime;

	public string currentTabName
	{
		get { return (_currentTabName); }
	}

	public StoreSubContent subContent
	{
		get { return (_subContent); }
	}

	public static event PurchaseAction OnPurchaseCompleted;
	public static event PurchaseAction OnPurchaseFailed;
	public static event PurchaseCancelAction OnPurchaseCanceled;

	public void Init(string refererInfo, string selectedTab = null, string extraData = null)
	{
		_refererInfo = refererInfo;

		InitTop();

		SelectTab(selectedTab, extraData);
	}

	private void InitTop()
	{
		float contentWidth = Device.orthoScreenWidth;
		float addedWidth = 25f * iSlash.Config.pixelToPointRatio;

		float scale = Device.contentScale;

		Vector2 tabSize = tabButtonPrefab.GetComponent<TabButton>().size;

		// Zero when the screen has no top margin. Otherwise it is the margin minus the tab height
		// lost to scaling: a margin of 0.5, tab height 1 and scale 0.9 give 0.5-0.1=0.4.
		float topMargin = (Device.screenMargin.top > 0f) ? (Device.screenMargin.top - tabSize.y * (1f - scale)) : (0f);
		tabSize *= scale;

		_contentVisibleArea.x *= scale;
		// The visible height is a fixed 9.61 less the top margin.
		_contentVisibleArea.y = 9.61f - topMargin;

		subContentContainer.localPosition = new Vector3(0f, -0.86f - topMargin * 0.5f, 0f);

		Vector2 topBgSize = topBg.GetComponent<SpriteRenderer>().sprite.bounds.size;
		// One scale for both axes, and never below 1. It is large enough to span the widened
		// screen and to fill the height above the content area. For example, a sprite 5 wide
		// against a width of 6 gives 1.2, unless the height ratio is larger.
		float topBgScale = Mathf.Max(Mathf.Max((contentWidth + addedWidth) / topBgSize.x, 1f), topBgSize.y / (Device.orthoScreenHeight - _contentVisibleArea.y));
		topBg.localScale = new Vector3(topBgScale, topBgScale, 1f);
		Vector3 topBgPosition = topBg.transform.localPosition;
		topBgPosition.y -= topMargin;
		topBg.transform.localPosition = topBgPosition;

		float topLineWidth = topLine.GetComponent<SpriteRenderer>().sprite.bounds.size.x;
		float topLineScale = (contentWidth + addedWidth) / topLineWidth;
		topLine.localScale = new Vector3(topLineScale, 0.3f, 1f);
		Vector3 topLinePosition = topLine.transform.localPosition;
		topLinePosition.y -= topMargin;
		topLine.transform.localPosition = topLinePosition;

		float topShadowWidth = topShadow.GetComponent<SpriteRenderer>().sprite.bounds.size.x;
		float topShadowScale = (contentWidth + addedWidth) / topShadowWidth;
		topShadow.localScale = new Vector3(topShadowScale, 1f, 1f);
		Vector3 topShadowPosition = topShadow.transform.localPosition;
		topShadowPosition.y -= topMargin;
		topShadow.transform.localPosition = topShadowPosition;

		tabButtons = new TabButton[tabs.Length];

		// Tabs start at the left edge of the content area.
		Vector3 position = new Vector3(-_contentVisibleArea.x * 0.5f, 0f, -0.01f);
		for (int i = 0; i < tabs.Length; i++)
		{
			TabSettings data = tabs[i];

			TabButton tabButton = Object.Instantiate<GameObject>(tabButtonPrefab).GetComponent<TabButton>();
			tabButton.transform.parent = topContainer;

			tabButton.SetScale(scale);

			// Each later tab moves past half of the previous button's size, then a 0.085*scale
			// gap, then half of the scaled prefab size.
			if (i > 0)
			{
				position.x += tabButtons[i - 1].size.x * 0.5f + 0.085f * scale;
			}
			position.x += tabSize.x * 0.5f;
			position.y = -0.9f - topMargin + tabSize.y * 0.5f;
			tabButton.transform.localPosition = position;

			tabButton.buttonName = data.name;

			tabButton.icon = data.iconSprite;
			tabButton.badge.SetCategory(data.name);

			// Releasing a tab calls OnTabButtonUp on this object, which selects that tab.
			tabButton.useBroadcast = true;
			tabButton.useSpecificalMethod = true;
			tabButton.receiverGameObject = gameObject;
			tabButton.downMethodName = null;
			tabButton.upMethodName = "OnTabButtonUp";

			tabButtons[i] = tabButton;
		}
	}

	public void SelectTab(string tabName, string extraData = null)
	{
		// Nothing happens when the named tab is already current. Nothing happens either when a tab
		// is already shown and the name has no prefab, which includes unknown names because
		// GetTabSettings returns a default with null content.
		if ((tabName != null && _currentTabName == tabName) || ((_currentTabName != null && GetTabSettings(tabName).content == null)))
		{
			// Already selected
			return;
		}

		StoreSubContent content = null;
		if (tabName == null)
		{
			// Try tabs by order
			foreach (TabSettings tab in tabs)
			{
				if (tab.content != null)
				{
					StoreSubContent subContent = Object.Instantiate<GameObject>(tab.content).GetComponent<StoreSubContent>();
					bool result = subContent.Init(this, _refererInfo, _contentVisibleArea, null);
					if (result)
					{
						content = subContent;
						tabName = tab.name;
						break;
					}
					else
					{
						// Destroy
						Object.Destroy(subContent.gameObject);
					}
				}
			}

			// If every tab refused, the first tab is shown anyway and its Init result is ignored.
			if (content == null)
			{
				// Show first tab forcibly
				content = Object.Instantiate<GameObject>(tabs[0].content).GetComponent<StoreSubContent>();
				content.Init(this, _refererInfo, _contentVisibleArea);
				tabName = tabs[0].name;
			}
		}
		else
		{
			// Try to open specific tab
			TabSettings data = GetTabSettings(tabName);
			if (data.content != null)
			{
				// Show direction
				content = Object.Instantiate<GameObject>(data.content).GetComponent<StoreSubContent>();
				// extraData reaches only an explicitly named tab.
				content.Init(this, _refererInfo, _contentVisibleArea, extraData);
			}
		}

		// Reached when a named tab has no prefab and no tab has been shown yet.
		if (content == null)
		{
			// Invalid content
			return;
		}

		bool newSelection = false;
		foreach (TabButton tabButton in tabButtons)
		{
			if (tabButton.buttonName == tabName)
			{
				// If the matching button is already selected, the loop stops, newSelection stays
				// false and the steps below are skipped.
				if (!tabButton.isSelected)
				{
					_currentTabName = tabName;
					tabButton.Selected(true);
                 
					newSelection = true;
				}
				else
				{
					break;
				}
			}
		}
            
		if (newSelection)
		{
			foreach (TabButton tabButton in tabButtons)
			{
				if (tabButton.buttonName != tabName)
				{
					tabButton.Selected(false);
				}
			}

			// The old sub-content receives WillExit, Exit and Closed, in that order, before it is
			// destroyed.
			bool destroyPrevContent = false;
			if (_subContent != null)
			{
				_subContent.OnWillExitScreen();
				_subContent.OnExitScreen();
				_subContent.OnContentClosed();

				Destroy(_subContent.gameObject);

				destroyPrevContent = true;
			}
			_subContent = content;
			_subContent.transform.parent = subContentContainer;
			_subContent.transform.localPosition = Vector3.zero;

			// Enter calls go only to a replacement. The first sub-content is reached through this
			// class's own OnWillEnterScreen and OnEnterScreen overrides.
			if (destroyPrevContent)
			{
				_subContent.OnWillEnterScreen();
				_subContent.OnEnterScreen();
			}

			_subContent.SetPurchaseActions(RaisePurchaseCompletedEvent, RaisePurchaseFailedEvent);
		}
	}

	private void OnTabButtonUp(Button tabButton)
	{
		SelectTab(tabButton.buttonName);
	}

	/// <summary>
	/// Returns the first tab with this name, or a default struct with null content when the name is
	/// absent or tabs is null. Callers test content for that case.
	/// </summary>
	private TabSettings GetTabSettings(string name)
	{
		if (tabs != null)
		{
			foreach (TabSettings tab in tabs)
			{
				if (tab.name == name)
				{
					return (tab);
				}
			}
		}

		return (new TabSettings());
	}

	private void RaisePurchaseCompletedEvent(Popup infoPopup)
	{
		// The info popup is kept so that ItemPurchaseSuccessfuly or ItemPurchaseFailed can queue
		// it after the store closes.
		purchaseInfoPopup = infoPopup;

		if (OnPurchaseCompleted != null)
		{
			OnPurchaseCompleted(popup, infoPopup);
		}
	}

	private void RaisePurchaseFailedEvent(Popup infoPopup)
	{
		purchaseInfoPopup = infoPopup;

		if (OnPurchaseFailed != null)
		{
			OnPurchaseFailed(popup, infoPopup);
		}
	}

	private void RaisePurchaseCanceledEvent()
	{
		if (OnPurchaseCanceled != null)
		{
			OnPurchaseCanceled(popup);
		}
	}

	/// <summary>
	/// Chains the stored info popup as the next popup, closes the store and forgets the info popup.
	/// It behaves the same as ItemPurchaseFailed. It relies on a purchase event having stored the
	/// popup first.
	/// </summary>
	public void ItemPurchaseSuccessfuly()
	{
		popup.SetNextPopup(purchaseInfoPopup);
		popup.Close(true, true);
		purchaseInfoPopup = null;
	}

	public void ItemPurchaseFailed()
	{
		popup.SetNextPopup(purchaseInfoPopup);
		popup.Close(true, true);
		purchaseInfoPopup = null;
	}

	/// <summary>
	/// Reports the transition as complete at once, with no animation of its own. The disappear
	/// override does the same.
	/// </summary>
	public override void OnPopupContentShowAnimStart(TransactionAnimAction onTransactionComplete)
	{
		base.OnPopupContentShowAnimStart(onTransactionComplete);

		if (onTransactionComplete != null)
		{
			onTransactionComplete();
		}
	}

	public override void OnPopupContentDisappearAnimStart(TransactionAnimAction onTransactionComplete)
	{
		base.OnPopupContentDisappearAnimStart(onTransactionComplete);

		if (onTransactionComplete != null)
		{
			onTransactionComplete();
		}
	}

	public override void OnWillEnterScreen()
	{
		base.OnWillEnterScreen();

		if (_subContent != null)
		{
			_subContent.OnWillEnterScreen();
		}
	}

	public override void OnEnterScreen()
	{
		base.OnEnterScreen();

		if (_subContent != null)
		{
			_subContent.OnEnterScreen();
		}
	}

	public override void OnWillExitScreen()
	{
		base.OnWillExitScreen();

		if (_subContent != null)
		{
			_subContent.OnWillExitScreen();
		}
	}

	public override void OnExitScreen()
	{
		base.OnExitScreen();

		if (_subContent != null)
		{
			_subContent.OnExitScreen();
		}
	}

	public override void OnPhysicalBackButtonPressed()
	{
		// The physical back button closes the store only while the sub-content accepts
		// interaction; otherwise it is ignored.
		if (_subContent != null && _subContent.isInteractionEnabled)
		{
			popup.Close(true, true);
		}
	}

	public void OnTransactionButtonPressed(string name)
	{
		int count = _transactionButtons.ContainsKey(name) ? _transactionButtons[name] : 0;
		_transactionButtons[name] = count + 1;
	}

	public void OnTransactionButtonCompleted(string name)
	{
		int count = _transactionCompleted.ContainsKey(name) ? _transactionCompleted[name] : 0;
		_transactionCompleted[name] = count + 1;
	}

	public override void OnButtonStatusChanged(bool enabled)
	{
		base.OnButtonStatusChanged(enabled);

		// The tab buttons follow the popup's button state unless tabs are disabled. The
		// sub-content's input always follows it.
		if (!_isTabsDisabled)
		{
			foreach (TabButton tabButton in tabButtons)
			{
				tabButton.isActive = enabled;
			}
		}

		if (_subContent != null)
		{
			_subContent.SetInputEnabled(enabled);
		}
	}

	/// <summary>
	/// The sub-content hears about the close first, then the purchase-canceled event is raised. The
	/// dashboard close path does the same.
	/// </summary>
	public override void OnCloseButtonPressed()
	{
		base.OnCloseButtonPressed();

		if (_subContent != null)
		{
			_subContent.OnCloseButtonPressed();
		}

		RaisePurchaseCanceledEvent();
	}

	public override void OnDashboardCloseButtonPressed()
	{
		base.OnDashboardCloseButtonPressed();

		if (_subContent != null)
		{
			_subContent.OnDashboardCloseButtonPressed();
		}

		RaisePurchaseCanceledEvent();
	}
}
