/*
 * Full-screen popup that, once the base Popup has run its show or close, tells its content that
 * the content's show or disappear animation is starting and passes OnEnterScreen or OnExitScreen
 * as the callback.
 */
using UnityEngine;

public class FullScreenPopup : Popup 
{	
	#region init
	
	void Awake ()
	{
 	   	// Registers the full-screen type during Awake, before Show or Close can run.
 	   	Init( Popup.PopupType.FullScreen );
	}
	
	#endregion
	
	#region show
	
	public override void Show ( bool withBackgroundAnimation = true, bool withShowAnimation = true )
	{
    	base.Show( withBackgroundAnimation, withShowAnimation );

    	_content.OnPopupContentShowAnimStart( OnEnterScreen );
	}
	
    void OnPopupShowAnimComplete ()
	{
		_content.OnPopupContentShowAnimStart( OnEnterScreen );
    }

	#endregion
	
	#region close
	
	public override void Close ( bool destroy = true, bool withAnimation = true )
	{
    	base.Close( destroy, withAnimation );
    	
		_content.OnPopupContentDisappearAnimStart( OnExitScreen );
	}
	
    void OnPopupCloseAnimComplete ()
	{
		_content.OnPopupContentDisappearAnimStart( OnExitScreen );
    }
    
	#endregion
}
