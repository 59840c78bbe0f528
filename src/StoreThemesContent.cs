/*
 * Store tab for themes, built like the slashes tab. It lists the "Themes" virtual goods and marks
 * and selects them through the theme manager. On exit it reloads theme assets and saves
 * preferences only if the theme differs from the one active at Init.
 */
using UnityEngine;

public class StoreThemesContent : StoreVGoodContent
{	
    ThemeManager _themeManager;
    string _selectedThemeId;
		
	#region init and getters
	
	public override bool Init ( StoreContent aStoreContent, string aRefererInfo, Vector2 visibleArea, string extraData = null)
	{
        _themeManager = ThemeManager.Instance;
        // Read before base.Init so that OnWillExitScreen can compare it with the theme active when
        // the tab closes.
        _selectedThemeId = _themeManager.currentThemeId;

        base.Init(aStoreContent, aRefererInfo, visibleArea, extraData);
        InitVGoods(_vGoodManager.GetVGoods("Themes"), "Themes");
        return true;
    }
    
    #endregion
        
    #region events
    
    protected override bool IsVGoodSelected ( string id )
    {
        return _themeManager.currentThemeId == id;
	}
	
	protected override void OnItemSelectButtonPressed ( StoreVGoodItem item )
    {
      	base.OnItemSelectButtonPressed(item);
        _themeManager.SelectTheme( item.id, false );
	}

	public override void OnWillExitScreen ()
    {
        base.OnWillExitScreen();

        if ( _selectedThemeId != _themeManager.currentThemeId )
        {
			string prevSceneName = SceneController.currentSceneName;
            // True only when a scene name is set and it isn't "Game"; a null name gives false and
            // "Menu" gives true. The result is passed as LoadGameAssets' second argument.
            bool reLoadGamePlayAssets = !string.IsNullOrEmpty( prevSceneName ) && prevSceneName != "Game";

			_themeManager.currentThemeData.LoadGameAssets( false, reLoadGamePlayAssets );
            _themeManager.SaveUserPreferences();
        }
	}
	
	#endregion
}
