/*
 * Square store item for a real-money product. Its button shows the localized store price once IAP
 * is initialized and the product is found, and a gray "-.--" placeholder otherwise. If IAP is not
 * initialized when the product id is set, the item subscribes to OnIAPReady to redraw itself and
 * unsubscribes on destroy. Once the item is marked purchased, the button is hidden behind a
 * "PURCHASED" label and later price redraws are ignored.
 */
using UnityEngine;

public class StoreSquareItem : StoreItem
{	
	#region members
	
	[Header("Linked Objects - Square")]
    public TextBadge textBadge;
	public GameObject info;
	public TMPro.TextMeshPro infoLabel;
    
    bool _isPurchased;
    public bool isPurchased
    {
    	get { return _isPurchased; }
    }
    
    string _productId;
    /// <summary>
    /// True only after SetProductId has subscribed to IAPManager.OnIAPReady; OnDestroy checks it
    /// before removing that handler.
    /// </summary>
    bool _isRegisteredIAP;
    
	#endregion
	
	#region init
	
	public void Init ( string id, string title, Sprite thumbnail, OnButtonAction onButtonClick )
	{		
		base.Init( id, title, thumbnail, onButtonClick);
		
		textBadge.gameObject.SetActive( false );
		button.gameObject.SetActive( false );
		info.SetActive( false );
	}
	
	public void SetProductId ( string productId )
	{
		// A null or empty id leaves the previous id and the button untouched.
		if ( string.IsNullOrEmpty( productId ) )
    	{
			return;
        }
        _productId = productId;
		// Drawn at once so the item shows either the price or the placeholder right away, then
		// redrawn through OnIAPReady if IAP was not ready yet.
		UpdateIAPButton();
		
		if ( !IAPManager.Instance.IsInitialized() )
        {
            _isRegisteredIAP = true;
            IAPManager.OnIAPReady += UpdateIAPButton;
        }
	}
	
    /// <summary>
    /// The green price button appears only when IAP is initialized, a product id is set and the
    /// product is found. Every other case falls back to the gray placeholder. A purchased item
    /// keeps its purchased state.
    /// </summary>
    void UpdateIAPButton ()
	{
		// Keeps the purchased view set by SetAsPurchased, even when the OnIAPReady handler fires
		// afterwards.
		if ( _isPurchased )
		{
			return;
		}

		bool set = false;

        IAPManager iapManager = IAPManager.Instance;

		if ( iapManager.IsInitialized() && !string.IsNullOrEmpty( _productId ) )
		{
			UnityEngine.Purchasing.Product product = iapManager.GetProduct( _productId );
			if ( product != null )
			{
				SetButton( product.metadata.localizedPriceString, StandardButton.ButtonType.Green );
                set = true;
			}
		}

		if ( !set )
        {
            SetButton( "-.--", StandardButton.ButtonType.Gray, true );
        }
	}
    
    public void SetButton ( string buttonText, StandardButton.ButtonType buttonType = StandardButton.ButtonType.Green, bool isEnabled = true )
	{
		button.gameObject.SetActive( true );
		button.text = buttonText;
		button.buttonType = buttonType;
		info.SetActive( false );
		
		SetButtonEnabled( isEnabled );
	}
	
	public void SetAsPurchased ( bool withAnimation )
	{		
		info.SetActive( true );
		infoLabel.text = "PURCHASED";
		button.gameObject.SetActive( false );
		
		SetButtonEnabled( false );
		
		// Set here so that later UpdateIAPButton calls return early instead of replacing the
		// purchased view with a price button.
		_isPurchased = true;
			
		if ( withAnimation )
		{
			PlayGlowAnimation();
			PlayPurchaseSound();
		}	
	}
	
	public void SetBadge ( string text, Color color, float scale=0.75f )
	{
		if ( !string.IsNullOrEmpty( text ) )
        {
            textBadge.gameObject.SetActive( true );
    		textBadge.Init( text, scale, color, Color.white );
        }
		else
        {
            textBadge.gameObject.SetActive( false );
        }
    }
    
	public void StartBadgeShaking ()
	{
		textBadge.StartShaking( uiScaleAssist:true, uiScaleAssistRefScale:1f );
	}
	
	#endregion
    
    #region events
    
    void OnDestroy ()
    {
        if ( _isRegisteredIAP )
        {
            IAPManager.OnIAPReady -= UpdateIAPButton;
        }
    }
	
	#endregion
}
