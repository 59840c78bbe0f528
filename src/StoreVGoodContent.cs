/*
 * Base store tab that builds a scrollable vertical list of virtual-good items under level titles,
 * then sends each item click to either purchase or selection. Subclasses call InitVGoods after
 * base.Init has cached the VGoodManager. They override IsVGoodSelected and
 * OnItemSelectButtonPressed to tie selection to their own manager. The summed layout height goes
 * to SetContentHeight, which decides whether scrolling is on. Opening, purchases, selections and
 * closing without a purchase are reported to analytics through LogEvent.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreVGoodContent : StoreSubContent
{	
	#region members
	
	[Header("Prefabs")]
	public GameObject storeVGoodItemPrefab;
	public GameObject storeLevelTitlePrefab;
	
	protected VGoodManager _vGoodManager;
	
	// List of Items in this tab for easy reference
	List<StoreVGoodItem> _items = new List<StoreVGoodItem>();
	
	string _vGoodKey;
    /// <summary>
    /// Set on the first completed purchase; OnWillExitScreen logs "ClosedWithoutAction" only while
    /// this is still false.
    /// </summary>
    bool _isUserPurchasedAnyItem;
	
	#endregion
	
	#region init and getters
	
	public override bool Init ( StoreContent aStoreContent, string aRefererInfo, Vector2 visibleArea, string extraData = null)
	{
        base.Init(aStoreContent, aRefererInfo, visibleArea, extraData);
		
		_vGoodManager = VGoodManager.Instance;
		return true;
    }
    
    /// <summary>
    /// currentY is the top edge of the next element, moving down, and each element is placed at its
    /// centre. A title is added whenever an item's reqLevel exceeds the highest level seen so far.
    /// Example with contentScale 1 and two level-1 items: currentY starts at visibleHeight/2 - 0.4,
    /// the first item is centred 1 below that, the second at visibleHeight/2 - 3.65, and
    /// contentHeight ends at 2 + 2 + 0.25 = 4.25.
    /// </summary>
    protected void InitVGoods ( VGoodSettingsData[] vGoods, string vGoodKey )
    {
		_vGoodKey = vGoodKey;
		
		UserData userData = DataManager.Instance.userData;
		
		float contentScale = Device.contentScale;
		
		float itemOffset = 2f;
		float itemPadding = 0.25f;
		
		float levelTitleHeight = 0.6f;
		float levelTitlePadding = 0.35f;
		
		float topPadding = 0.35f;		// 0.35 for Ipads, other devices are 0.4f; If there is no levelTitle
		
		
		if ( contentScale == 1f )
		{
			topPadding = 0.4f;
		}		
		
		
		long currentLevel = PlayerXpManager.Instance.playerLevel;
		// Starting at 1 means items with reqLevel 1 or less get no title, and the first item above
		// 1 opens one.
		long nextCurrentLevel = 1;			// Make 1 to get the first item to be on a level. 
		
		float contentHeight = 0f;
		
		float currentY = _visibleArea.y * 0.5f - topPadding;
		
		
		bool systemNotified = false;
		
		for ( int i = 0; i < vGoods.Length; ++i )
		{
			VGoodSettingsData item = vGoods[ i ];
			
			if ( item.reqLevel > nextCurrentLevel )
			{
				nextCurrentLevel = item.reqLevel;

				// Add level title
				currentY -= levelTitleHeight * 0.5f * contentScale;
                
				// Item step padding
				if ( i > 0 )
				{
					// The gap before a title is skipped for the first element, matching the
					// contentHeight addition below, so there is no gap above the list.
					currentY -= levelTitlePadding * contentScale;
				}

				// Create level title
				GameObject obj = Instantiate( storeLevelTitlePrefab );				
				StoreLevelTitle levelTitle = obj.GetComponent<StoreLevelTitle>();
				levelTitle.Init( nextCurrentLevel, nextCurrentLevel <= currentLevel );
				levelTitle.transform.parent = content;
				levelTitle.transform.localScale = new Vector3( contentScale, contentScale, 1f );
				levelTitle.transform.localPosition = new Vector3( 0f, currentY, -0.1f );
				
				currentY -= levelTitleHeight * 0.5f * contentScale;
				contentHeight += levelTitleHeight * contentScale;
                
                // Item step padding
				if ( i > 0 )
				{
					contentHeight += levelTitlePadding * contentScale;
				}
				

			}
			
			// Uses the level of the title the item falls under, so the item is unlocked once the
			// player has reached that level.
			bool isLevelUnlocked = nextCurrentLevel <= currentLevel;
			
			
			// Create item
			GameObject newItemObj = Instantiate( storeVGoodItemPrefab );			
			StoreVGoodItem newItem = newItemObj.GetComponent< StoreVGoodItem >();
            // Purchased means the user owns more than zero of the item; selection comes from the
            // subclass's IsVGoodSelected.
            newItem.Init( item, _vGoodManager.GetUserVGoodCount( item.id ) > 0, isLevelUnlocked, IsVGoodSelected(item.id), OnItemClicked );
			
			currentY -= itemOffset * 0.5f * contentScale;
            
			// Item step padding
            if ( i > 0 )
            {
                currentY -= itemPadding * contentScale;
			}
            newItem.transform.parent = content;
            newItem.transform.localScale = new Vector3( contentScale, contentScale, 1f );
            newItem.transform.localPosition = new Vector3( 0f, currentY, -0.1f );

            currentY -= itemOffset * 0.5f * contentScale;
            contentHeight += itemOffset * contentScale;
            
            // Item step padding
            if ( i > 0 )
            {
				contentHeight += itemPadding * contentScale;
			}



			// Remember new VGood
            if ( isLevelUnlocked )
            {
                // If either check returns true, one save and one notification follow after the
                // loop. The money check runs only when hardCoin covers the item's cost.
                if ( userData.VGoodSeen( item.id, false ) )
                {
                    systemNotified = true;
                }
                if ( userData.hardCoin >= newItem.cost && userData.VGoodSeenWhenHasEnoughMoney( item.id, false ) )
                {
                    systemNotified = true;
                }
            }

			// Add item
			_items.Add( newItem );
        }
		
		// At most one save and one VGoodSeenStatusChanged event per build, however many items
		// reported true.
		if ( systemNotified )
		{
			userData.Save();
			
			// Let's say people only really care about ONE global notification
			EventManager.VGoodSeenStatusChanged( vGoodKey );
        }
		
		// The height excludes the top padding; SetContentHeight turns scrolling on only when the
		// height exceeds the visible height.
		SetContentHeight( contentHeight );
		
		LogEvent( "Open", null );
	}
	
	protected virtual bool IsVGoodSelected ( string id )
	{
		return false;
	}
	
	#endregion
	
	#region events
	
	protected override void OnScrollerStart ()
	{
		base.OnScrollerStart();
		// We don't only reset the scaled buttons, but we also have to reset the ones when switching the pages
		ReleaseAllButtons();
    }
    
    protected override void OnScrollerEnd ()
    {
        base.OnScrollerEnd();
		
		// We don't only reset the scaled buttons, but we also have to reset the ones when switching the pages
		ReleaseAllButtons();
    }
	
	void OnItemClicked ( StoreItem item )
	{
		StoreVGoodItem clickedItem = (StoreVGoodItem) item;
		
		// If it's a locked and selected item (for debug purposes), we don't want to let the users purchase it or try to select it
		if ( !clickedItem.isUnlocked && clickedItem.isSelected )
        {
			return;
        }

		if ( clickedItem.isPurchased )
		{
			OnItemSelectButtonPressed( clickedItem );
		}
		else
		{
			OnItemPurchaseButtonPressed( clickedItem );
		}
	}
	
	protected virtual void OnItemSelectButtonPressed ( StoreVGoodItem item )
	{
		SetItemAsSelected( item );
	}
	
	protected virtual void OnItemPurchaseButtonPressed ( StoreVGoodItem item )
	{

		
		if ( !item.isPurchased )
		{
			// Only Completed marks the item purchased and logs it; NotEnoughCoin opens the coin
			// popup, and any other status shows the error popup.
			VGoodManager.VGoodPurchaseStatus result = _vGoodManager.TryToPurchaseVGood( item.id );

			if ( result == VGoodManager.VGoodPurchaseStatus.Completed )		// BUY BUTTON SUCCESS
			{
				item.SetPurchased( true, true );
				LogEvent( "Purchased", item.id );
				
				_isUserPurchasedAnyItem = true;
			}
			else
			{
				if ( result == VGoodManager.VGoodPurchaseStatus.NotEnoughCoin )		// BUY BUTTON FAILED : NOT ENOUGH COINS
				{
					ShowNotEnoughCoinPopup( item );
				}
				else														// BUY BUTTON : ERROR
				{
					ShowErrorPopup();
				}
			}
		}
	}
	
	private void ReleaseAllButtons ()
	{
		foreach ( StoreVGoodItem item in _items )
		{
			item.ReleaseButton();
		}
	}
	
	private void SetItemAsSelected ( StoreVGoodItem item )
	{
		if ( item == null )
        {
			return;
        }
		
		// Unselect all other items
		foreach ( StoreVGoodItem anItem in _items )
		{
			// Other selected items are cleared without animation, leaving the given item as the
			// only selected one in the list.
			if ( anItem.isSelected && anItem != item )
			{
				anItem.SetSelected( false, false );
			}
		}

		item.SetSelected( true, true );
		LogEvent( "Selected", item.id );
	}
		
	public override void OnButtonStatusChanged ( bool enabled )
	{
		base.OnButtonStatusChanged( enabled );
			
		// Through SetInputEnabled the flag already equals enabled, so this branch runs; a direct
		// call with true while input is disabled leaves the item buttons as they are.
		if ( _isInputEnabled || !enabled )
		{
			foreach ( StoreVGoodItem item in _items )
			{
				item.SetButtonActive( enabled );
			}
		}
	}
	
	public override void OnContentClosed ()
	{
		base.OnContentClosed();
	}
	
	public override void OnCloseButtonPressed ()
	{
		base.OnCloseButtonPressed();
	}
    
    public override void OnDashboardCloseButtonPressed ()
    {
        base.OnDashboardCloseButtonPressed();
    }
	
	#endregion
	
	#region popups

	void ShowNotEnoughCoinPopup ( StoreVGoodItem itemToTryToBuy )
	{
		
		// The coin shortfall: cost 120 with 100 coins gives 20. Zero or less opens no popup.
		int coinNeeded = itemToTryToBuy.cost - DataManager.Instance.userData.hardCoin;
		
		if ( coinNeeded > 0 )
		{
			Popup popup = PopupManager.NotEnoughCoin( coinNeeded, SwitchToCoinContent );
			popup.Show();
		}
	}
	
	void SwitchToCoinContent ()
	{
		_storeContent.SelectTab(StoreContent.TAB_COINS);
	}
	
	void ShowErrorPopup ()
	{
		Popup popup = PopupManager.CreateError();
		popup.Show();
	}

	#endregion

	#region transition
	
	public override void OnWillExitScreen ()
	{
		base.OnWillExitScreen();
        
		if ( !_isUserPurchasedAnyItem )
		{
			LogEvent( "ClosedWithoutAction" );
		}
	}

	#endregion

	protected void LogEvent ( string eventName, string itemName = null)
	{
		// Builds "Purchase:key:event:", then "item:" when an item name is given, then the referer.
		// For example, key Themes, event Selected, item t1 and referer Menu give
		// "Purchase:Themes:Selected:t1:Menu".
		string itemText = "Purchase:" + _vGoodKey + ":" + eventName + ":";
			
		if ( !string.IsNullOrEmpty( itemName ) )
		{
			itemText += itemName + ":";
		}
        
        itemText += _refererInfo;
        
		AnalyticsManager.LogEvent(itemText);
	}
}
