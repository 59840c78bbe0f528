/*
 * Store tab for slashes. It lists the "Slashes" virtual goods and marks the slash manager's
 * current slash as selected. It forwards selections to the manager, and on exit it reloads assets
 * and saves preferences only when the slash has changed.
 */
using UnityEngine;

public class StoreSlashesContent : StoreVGoodContent
{	
    SlashManager _slashManager;
    string _selectedSlashId;
		
	#region init and getters
	
	public override bool Init ( StoreContent aStoreContent, string aRefererInfo, Vector2 visibleArea, string extraData = null)
	{
        _slashManager = SlashManager.Instance;
        // Read before base.Init so that OnWillExitScreen can tell whether the selection changed
        // while the tab was open.
        _selectedSlashId = _slashManager.currentSlashId;

        base.Init(aStoreContent, aRefererInfo, visibleArea, extraData);
        InitVGoods(_vGoodManager.GetVGoods("Slashes"), "Slashes");
        return true;
    }
    
    #endregion
        
    #region events
    
    protected override bool IsVGoodSelected ( string id )
    {
        return _slashManager.currentSlashId == id;
	}
	
	protected override void OnItemSelectButtonPressed ( StoreVGoodItem item )
    {
      	base.OnItemSelectButtonPressed(item);
        _slashManager.SelectSlash( item.id, false );
	}

	public override void OnWillExitScreen ()
    {
        base.OnWillExitScreen();

        if ( _selectedSlashId != _slashManager.currentSlashId )
        {
			_slashManager.currentSlashData.LoadGameAssets( false );
            _slashManager.SaveUserPreferences();
        }
	}
	
	#endregion
}
