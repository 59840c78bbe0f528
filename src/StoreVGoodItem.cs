/*
 * Store list entry for one virtual good that keeps three flags (purchased, unlocked, selected) and
 * redraws itself from them. Init sets the flags in that order through their setters. Each setter
 * calls UpdateButton or UpdatePriceTag, which read every flag, so the final view reflects the
 * combination. A selected item shows a tag instead of its button, an unpurchased unlocked item
 * shows a price tag, and a locked item is greyed with its button disabled.
 */
using UnityEngine;

public class StoreVGoodItem : StoreItem
{	
	#region members

	[Header("Linked Objects - VGood")]
	public TMPro.TextMeshPro descLabel;
	public GameObject selectedTag;
	public TMPro.TextMeshPro selectedTagLabel;
	public SpriteRenderer thumbRenderer;
	
	public GameObject priceTag;
	public TMPro.TextMeshPro priceTagLabel;
	public GameObject priceCoinIcon;
	public SpriteRenderer priceCoinIconRenderer;
	public SpriteRenderer priceBgRenderer;
	
	/// <summary>
	/// Fixed base that bgRenderer is tinted from; unlike the other defaults, it isn't replaced in
	/// Awake by the prefab's own colour.
	/// </summary>
	Color _defaultBackgroundColor = new Color( 0.9882353f, 0.92156863f, 0.78039217f );
	Color _defaultTitleColor = Color.white;
	Color _defaultTitleOutlineColor = Color.white;
	Color _defaultDescColor = Color.white;
	Color _defaultPriceTagColor = Color.white;
	Color _defaultPriceTagOutlineColor = Color.white;
	Color _defaultButtonLabelOutlineColor = Color.white;
	
	int _cost;
    public int cost
    {
    	get { return _cost; }
    }
    
	long _reqLevel;
    public long reqLevel
    {
    	get { return _reqLevel; }
    }
	
	bool _isUnlocked;
    public bool isUnlocked
    {
    	get { return _isUnlocked; }
    }
    
	bool _isPurchased;
    public bool isPurchased
    {
    	get { return _isPurchased; }
    }
    
	bool _isSelected;
    public bool isSelected
    {
    	get { return _isSelected; }
    }

	#endregion
	
	#region init

	void Awake ()
	{
		// Caching the prefab colours lets SetUnlocked multiply from the originals each time, so
		// repeated calls don't keep darkening the item.
		_defaultTitleColor = titleLabel.color;
		_defaultTitleOutlineColor = titleLabel.outlineColor;
		_defaultDescColor = descLabel.color;
		_defaultPriceTagColor = priceTagLabel.color;
		_defaultPriceTagOutlineColor = priceTagLabel.outlineColor;
		_defaultButtonLabelOutlineColor = button.label.outlineColor;
	}
	
	// Sets up the view for corresponding item settings
	public void Init ( VGoodSettingsData settingsData, bool purchased, bool unlocked, bool selected, OnButtonAction onButtonClick )
	{
		base.Init( settingsData.id, settingsData.name, LoadSprite( settingsData.storeThumbPath ), onButtonClick );
		
		_cost = settingsData.cost;
		_reqLevel = settingsData.reqLevel;
		
		titleLabel.text = I2.Loc.LocalizationManager.GetTermTranslation( settingsData.name );
		descLabel.text = I2.Loc.LocalizationManager.GetTermTranslation( settingsData.desc );
		
		// SetSelected runs last so that the selected view wins over the buy or select button drawn
		// earlier.
		SetPurchased( purchased, false );
		SetUnlocked( unlocked );
		SetSelected( selected, false );
	}
	
	Sprite LoadSprite ( string spritePath )
    {
        return Resources.Load<Sprite>( spritePath );
    }

	#endregion
	
	#region actions
	
	// Manages selected status and widget visual objects (selected-unselected via button or tag)
	public void SetSelected ( bool selected, bool withAnimation )
	{
		_isSelected = selected;
		UpdateButton();
		
		if ( withAnimation )
		{
			PlayPushAnimation( false );		// VGood Selected!
		}
	}
	
	/// <summary>
	/// The glow and sound play only when asked for, as after a completed purchase; Init passes
	/// false.
	/// </summary>
	public void SetPurchased ( bool purchased, bool withAnimation )
	{
		_isPurchased = purchased;
		
		if ( withAnimation )
		{
			PlayGlowAnimation();
			PlayPurchaseSound();
		}
		
		UpdatePriceTag();
		UpdateButton();
	}
	
	// Manages locked and unlocked visual states
	private void SetUnlocked ( bool unlocked )
	{
		_isUnlocked = unlocked;
		
		// The three-argument Color has alpha 1, so only RGB is scaled: a white default becomes
		// (0.65, 0.65, 0.65) when locked and stays white when unlocked.
		Color c = unlocked ? Color.white : new Color(0.65f, 0.65f, 0.65f);
		
        priceBgRenderer.color = priceCoinIconRenderer.color = button.color = thumbRenderer.color = c;
        
		bgRenderer.color = _defaultBackgroundColor * c;
		
		titleLabel.color = _defaultTitleColor * c;
		titleLabel.outlineColor = _defaultTitleOutlineColor * c;
		
		descLabel.color = _defaultDescColor * c;
		priceTagLabel.color = _defaultPriceTagColor * c;

		priceTagLabel.outlineColor = _defaultPriceTagOutlineColor * c;
		button.label.outlineColor = _defaultButtonLabelOutlineColor * c;
		
		// Set button active / inactive
		SetButtonEnabled( _isUnlocked );
		
		UpdatePriceTag();
		UpdateButton();
	}
	
	// Updates button visual
	private void UpdateButton ()
	{
		// An unselected item shows BUY until purchased and SELECT after. The button is inactive
		// while the item is locked and otherwise follows the base class's _isButtonActive.
		if ( !_isSelected )
		{
			// Set up button text
			button.text = _isPurchased ? I2.Loc.LocalizationManager.GetTermTranslation( "BUTTON/SELECT" ) : I2.Loc.LocalizationManager.GetTermTranslation( "BUTTON/BUY" );
			// Set up button active / unactive according to locked / unlocked status
			button.isActive = _isUnlocked ? _isButtonActive : false;
			// Activate the button object
			button.gameObject.SetActive( true );
			
			// Unselect visual
			selectedTag.SetActive( false );
		}
		else
		{
			button.gameObject.SetActive( false );
			
			// Select visual
			selectedTag.SetActive( true );
			selectedTagLabel.text = I2.Loc.LocalizationManager.GetTermTranslation( "BUTTON/SELECTED" );
		}
	}
	
	// Updates price tag visual
	private void UpdatePriceTag ()
	{
		// Shown only for unpurchased, unlocked items. A cost of 0 shows the FREE text with no coin
		// icon and the label at x 0.26, and a positive cost shows the number beside the icon at x
		// -0.107.
		priceTag.SetActive( !_isPurchased && _isUnlocked );
		
		if ( !_isPurchased && _isUnlocked )
		{
            priceTagLabel.text = _cost > 0 ? _cost.ToString() : I2.Loc.LocalizationManager.GetTermTranslation( "BUTTON/FREE" );
			priceCoinIcon.SetActive( _cost > 0 );

			// Adjust x position of the label
			Vector3 labelPos = priceTagLabel.transform.localPosition;
			labelPos.x = _cost > 0 ? -0.107f : 0.26f;
			priceTagLabel.transform.localPosition = labelPos;
		}
	}
	
	#endregion
	
	bool CanLockButtons()
	{
        // True for every build type except InternalTest.
        return ( iSlash.Config.BUILD_TYPE != iSlash.Config.BuildType.InternalTest );
    }
}
