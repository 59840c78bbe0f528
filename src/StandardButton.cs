/*
 * Drives a sprite-based button whose look comes from a type and a size. Each setter stores its
 * serialized value, returns early when nothing changed, and then reruns the shared refresh steps.
 * UpdateSprite loads background and shadow sprites by name from AssetManager, UpdateFontWidth fits
 * the TextMeshPro label into the width left after margins and the icon, and
 * UpdateIconAndTextPosition places icon and label inside the background. Colors flow from SetColor
 * to every renderer, and to the label through UpdateTextColor. The attraction glow is tweened with
 * HOTween.
 */
using UnityEngine;
using Duello;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using TMPro;

/// <summary>
/// Standard game button supports different style and size.
/// </summary>
[ExecuteInEditMode]
public class StandardButton : Button {
	/// <summary>
	/// The member names are joined into sprite and glow asset names (for example "ButtonShadow" +
	/// Small), so renaming a member changes which asset is looked up.
	/// </summary>
	public enum ButtonSize {
		Mega = 0,
		Big,
		Normal,
		Small,
		Mini
	}

	/// <summary>
	/// The member names are joined into sprite names ("Button" + type + size) and label material
	/// names ("ButtonFont" + type), so renaming one breaks those lookups.
	/// </summary>
	public enum ButtonType {
		Green = 0,
		Blue,
		Red,
		Purple,
		Gray
	}

	public enum TextAlignment {
		Left = 0,
		Center,
	}

	public enum IconAlignment {
		Left = 0,
		Right,
	}

	private const float defaultTextLabelX = 0.01f;
	private const float defaultTextLabelY = -0.01f;
	private const float defaultIconY = 0;
	/// <summary>
	/// Gap in local units between the icon's inner edge and the label, used by both the layout and
	/// the text-width calculation.
	/// </summary>
	private const float defaultIconTextSpace = 0.065f;

	// a reference for _assetManager singleton
	private AssetManager _assetManager;

	// Button type private properties
	[SerializeField] private ButtonSize _buttonSize = ButtonSize.Normal;

	[SerializeField] private ButtonType _buttonType;
	[SerializeField] private string _text = string.Empty;
	[SerializeField] private TextAlignment _textAlignment;

	[SerializeField] private bool _useCustomTextMargin;
	[SerializeField] private float _customTextMargin;

	[SerializeField] private float _fontSize = 3.2f;
	[SerializeField] private Sprite _overlayIconSprite;
	[SerializeField] private bool _isOverlayIconVisible;

	[SerializeField] private Sprite _iconSprite;
	[SerializeField] private float _iconScale = 1;
	/// <summary>
	/// Fraction of the background width kept free between the button edge and the icon. For
	/// example, 0.14 on a 2.3-wide background gives 0.322.
	/// </summary>
	[SerializeField] private float _iconEdgeMarginRatio = 0.14f;
	[SerializeField] private IconAlignment _iconAlignment = IconAlignment.Left;

	[SerializeField] private bool _useStencilBuffer;

	private Color _color = Color.white;

	private Color _textColor = Color.white;

	private Renderer labelRenderer;

	private SpriteRenderer iconRenderer;

	// reference game properties
	public SpriteRenderer bg;
	public SpriteRenderer shadow, glow;
	public TextMeshPro label;
	public GameObject icon;
	public SpriteRenderer overlayIcon;
	public TextBadge badge;

	// Accessors
	public ButtonType buttonType {
		get { return _buttonType; }
		set {
			SetButtonType( value );
		}
	}

	public ButtonSize buttonSize {
		get { return _buttonSize; }
		set {
			SetButtonSize( value );
		}
	}

	public string text {
		get { return _text; }
		set {
			SetText( value );
		}
	}

	public TextAlignment textAlignment {
		get { return _textAlignment; }
		set {
			SetTextAlignment( value );
		}
	}

	public bool useCustomTextMargin {
		get { return _useCustomTextMargin; }
		set {
			SetUseCustomTextMargin( value );
		}
	}

	public float customTextMargin {
		get { return _customTextMargin; }
		set {
			SetCustomTextMargin( value );
		}
	}

	public float fontSize {
		get { return _fontSize; }
		set {
			SetFontSize( value );
		}
	}

	public Sprite iconSprite {
		get { return _iconSprite; }
		set {
			SetIcon( value );
		}
	}

	public Sprite overlayIconSprite {
		get { return _overlayIconSprite; }
		set {
			SetOverlayIcon( value );
		}
	}

	public bool overlayIconVisible {
		get { return _isOverlayIconVisible; }
		set {
			SetOverlayIconVisible( value );
		}
	}

	public float iconScale {
		get { return _iconScale; }
		set {
			SetIconScale( value );
		}
	}

	public float iconEdgeMarginRatio {
		get { return _iconEdgeMarginRatio; }
		set {
			SetIconEdgeMarginRatio( value );
		}
	}

	public IconAlignment iconAlignment {
		get { return _iconAlignment; }
		set {
			SetIconAlignment( value );
		}
	}

	public Color color {
		get { return _color; }
		set {
			SetColor( value );
		}
	}

	public bool useStencilBuffer {
		get { return _useStencilBuffer; }
		set {
			SetUseStencilBuffer( value );
		}
	}

	// Singleton variable getter assetManager
	// getter makes sure the value is assigned before use
	private AssetManager assetManager {
		get {
			// CAREFUL:
			// For some reason, the engine assigns null to the variable after a playmode change
			// We thus need to use this weird syntax that forces a check for != null...
			if (_assetManager == null) {
				_assetManager = AssetManager.Instance;
				if (_assetManager == null) { // Still no AM, was the object on the scene ? use FindObjectOfType which finds also inactive ones
					_assetManager = (AssetManager) GameObject.FindObjectOfType (typeof(AssetManager));
				}
			}
			return _assetManager;
		}
	}

	/// <summary>
	/// Caches the label and icon renderers. Setters that touch labelRenderer or iconRenderer need
	/// Awake to have run first.
	/// </summary>
	protected override void Awake () {
		base.Awake();

		// Set references.
		this.labelRenderer = label.GetComponent<Renderer>();
		this.iconRenderer = icon.GetComponent<SpriteRenderer>();

		// Overlay icon default visibility.
		if (this.overlayIcon != null) {
			this.overlayIcon.gameObject.SetActive(_isOverlayIconVisible);
		}
	}

	public void SetButtonType( ButtonType buttonType ) {
		if( _buttonType == buttonType ) {
			return ;
		}
		_buttonType = buttonType;

		// The label material depends on both type and stencil use, so it is reloaded whenever
		// either changes.
		labelRenderer.material = assetManager.GetMaterial( GetLabelMaterialName() );

		// Purple and Blue allow only Normal or Small; Red and Gray allow only Normal. A forced
		// size change runs its own refresh with the new type already stored, and the refresh below
		// then runs again.
		if( _buttonType == ButtonType.Purple &&
			_buttonSize != ButtonSize.Normal && _buttonSize != ButtonSize.Small ) {
			SetButtonSize( ButtonSize.Normal );
		}
		else if( _buttonType == ButtonType.Blue &&
				 _buttonSize != ButtonSize.Normal && _buttonSize != ButtonSize.Small ) {
			SetButtonSize( ButtonSize.Normal );
		}
		else if( _buttonType == ButtonType.Red && _buttonSize != ButtonSize.Normal ) {
			SetButtonSize( ButtonSize.Normal );
		}
		else if( _buttonType == ButtonType.Gray && _buttonSize != ButtonSize.Normal ) {
			SetButtonSize( ButtonSize.Normal );
		}
		UpdateSprite();
		UpdateIconAndTextPosition();
		UpdateFontWidth();
	}

	/// <summary>
	/// Because of the early return, assigning the size the field already holds leaves the collider
	/// untouched. A fresh button keeps the default Normal this way.
	/// </summary>
	public void SetButtonSize( ButtonSize buttonSize ) {
		if( _buttonSize == buttonSize ) {
			return ;
		}
		_buttonSize = buttonSize ;

		Vector2 collidersize;
		if( _buttonSize == ButtonSize.Mega ) {
			collidersize = new Vector2(3.06f, 1.2f);
		}
		else if( _buttonSize == ButtonSize.Big ) {
			collidersize = new Vector2( 2.5f, 0.8f);
		}
		else if( _buttonSize == ButtonSize.Normal ) {
			collidersize = new Vector2( 2.3f, 0.67f );
		}
		else if( _buttonSize == ButtonSize.Small ) {
			collidersize = new Vector2( 1.6f, 0.67f );
		}
		else {
			// The else branch covers Mini.
			collidersize = new Vector2( 1.0f, 0.67f );
		}
		BoxCollider2D col = GetComponent<BoxCollider2D>();
		col.size = collidersize;

		UpdateSprite();
		UpdateIconAndTextPosition();
		UpdateFontWidth();
	}

	public void SetText( string text ) {
		if( _text == text ) {
			return ;
		}
		_text = text;
		this.label.text = text;

		// Width is fitted before positioning because a centered label's offset is read from its
		// rect width.
		UpdateFontWidth();
		UpdateIconAndTextPosition();
	}

	public void SetTextAlignment( TextAlignment alignment ) {
		if( _textAlignment == alignment ) {
			return ;
		}
		_textAlignment = alignment ;

		RectTransform labelRect = label.rectTransform;

		// The pivot decides whether the label's x position marks its left edge or its centre.
		// UpdateIconAndTextPosition adds half the width only in the centre case.
		if( alignment == TextAlignment.Left ) {
			label.alignment = TextAlignmentOptions.Left;
			labelRect.pivot = new Vector2( 0, 0.5f);
		}
		else {
			label.alignment = TextAlignmentOptions.Center;
			labelRect.pivot = new Vector2( 0.5f, 0.5f);
		}
		UpdateIconAndTextPosition();
	}

	public void SetUseCustomTextMargin( bool use ) {
		if( _useCustomTextMargin == use ) {
			return ;
		}
		_useCustomTextMargin = use ;
		UpdateFontWidth();
		UpdateIconAndTextPosition();
	}

	public void SetCustomTextMargin( float margin ) {
		if( _customTextMargin == margin ) {
			return ;
		}
		_customTextMargin = margin;

		UpdateFontWidth();
		UpdateIconAndTextPosition();
	}

	public void SetFontSize( float size ) {
		if( _fontSize == size ) {
			return ;
		}
		_fontSize = size;
		label.fontSize = size;

		UpdateFontWidth();
	}

	public void SetIcon( Sprite sprite ) {
		if( _iconSprite == sprite ) {
			return ;
		}
		_iconSprite = sprite;

		// A null sprite hides the icon, and the layout then switches to the no-icon label
		// position.
		if( sprite != null ) {
			this.icon.SetActive( true );
			this.iconRenderer.sprite = sprite;
		}
		else {
			this.icon.SetActive( false );
			this.iconRenderer.sprite = null;
		}
		UpdateIconAndTextPosition();
		UpdateFontWidth();
	}

	public void SetOverlayIcon( Sprite sprite ) {
		if( _overlayIconSprite == sprite ) {
			return ;
		}
		_overlayIconSprite = sprite;

		// The sprite is stored even when no overlay renderer is assigned.
		if( this.overlayIcon != null ) {
			if( _overlayIconSprite != null ) {
				this.overlayIcon.gameObject.SetActive( true );
				this.overlayIcon.sprite = sprite;
			}
			else {
				this.overlayIcon.gameObject.SetActive( false );
				this.overlayIcon.sprite = null;
			}
		}
	}

	public void SetIconScale( float scale ) {
		if( _iconScale == scale ) {
			return ;
		}
		_iconScale = scale;

		Transform iconTransform = this.icon.transform;
		// The overlay gets the same scale as the icon so that it keeps covering it.
		Vector3 newScale = new Vector3( scale, scale, 1 );
		if( this.overlayIcon != null ) {
			this.overlayIcon.transform.localScale = newScale;
		}
		iconTransform.localScale = newScale;

		UpdateIconAndTextPosition();
		UpdateFontWidth();
	}

	public void SetIconEdgeMarginRatio( float ratio ) {
		if( _iconEdgeMarginRatio == ratio ) {
			return ;
		}
		_iconEdgeMarginRatio = ratio;

		UpdateIconAndTextPosition();
	}

	public void SetIconAlignment( IconAlignment align ) {
		if( _iconAlignment == align ) {
			return ;
		}
		_iconAlignment = align;

		UpdateIconAndTextPosition();
	}

	private void UpdateSprite() {
		string buttonSpriteName = null;
		string shadowSpriteName = null;

		Vector3 bgNewScale = Vector3.one;
		Vector3 shadowNewScale = Vector3.one;

		// Red ignores size and always uses the normal sprite with unit background scale.
		// SetButtonType keeps Red at Normal size anyway.
		if( _buttonType == ButtonType.Red ) {
			buttonSpriteName = "ButtonRedNormal";
			shadowSpriteName = "ButtonShadowBig";
			shadowNewScale = new Vector3( 0.9f, 0.9f, 1 );
		}
		else if( _buttonSize == ButtonSize.Mega ) {
			buttonSpriteName = "Button" + _buttonType + "Mega";
			shadowSpriteName = "ButtonShadowMega";
			shadowNewScale = new Vector3(1.0f, 1.0f, 1 );

			bgNewScale = shadowNewScale;
		}
		else if( _buttonSize == ButtonSize.Normal ) {
			buttonSpriteName = "Button" + _buttonType + "Big";
			shadowSpriteName = "ButtonShadowBig";
			shadowNewScale = new Vector3( 0.9f, 0.9f, 1 );

			bgNewScale = shadowNewScale;
		}
		else {
			// Small and Mini use their own art, for example "ButtonGreenSmall" with
			// "ButtonShadowSmall", at unit scale.
			buttonSpriteName = "Button" + _buttonType + _buttonSize;
			shadowSpriteName = "ButtonShadow" + _buttonSize;
		}

		Sprite buttonSprite = assetManager.GetSprite( buttonSpriteName );
		// If the lookup returns null, the old background sprite stays and the shadow is left
		// unchanged.
		if( buttonSprite != null ) {
			bg.sprite = buttonSprite;
		}
		bg.transform.localScale = bgNewScale;

		// Shadow.
		if( buttonSprite != null ) {
			if( shadowSpriteName != null ) {
				shadow.sprite = assetManager.GetSprite( shadowSpriteName );
				shadow.transform.localScale = shadowNewScale;
				shadow.transform.localPosition = new Vector3( 0, -0.1f, 0 );
				shadow.gameObject.SetActive( true );
			}
			else {
				shadow.sprite = null;
				shadow.gameObject.SetActive( false );
			}
		}
	}

	private void UpdateFontWidth() {
		// With no text, the label keeps its previous width.
		if( string.IsNullOrEmpty( text ) ) {
			return ;
		}

		float textMargin = GetTextMargin();

		float buttonLossyScale = transform.lossyScale.x;
		// Renderer bounds are in world units, so dividing by the button's x scale gives widths in
		// the button's local units.
		float bgSpriteWidth = bg.bounds.size.x / buttonLossyScale;

		float textFieldWidth = 0;
		if( _iconSprite == null ) {
			// Without an icon, the margin applies on both sides. For example, a 2.3 background
			// with a 0.215 margin leaves 1.87.
			textFieldWidth = bgSpriteWidth - (textMargin*2);
		}
		else {
			float iconSpriteWidth = this.iconRenderer.bounds.size.x / buttonLossyScale;
			// With an icon, the icon side uses the edge ratio instead of the text margin. For
			// example, a 2.3 background, a 0.5 icon and ratio 0.14 give 2.3 - 0.5 - 0.322 - 0.065
			// - 0.215 = 1.198.
			textFieldWidth = bgSpriteWidth - iconSpriteWidth - (bgSpriteWidth * _iconEdgeMarginRatio) - defaultIconTextSpace - textMargin;
		}

		label.rectTransform.sizeDelta = new Vector2( textFieldWidth, label.rectTransform.rect.height );
		// Sets the rect width first, then lets the shared helper fit the text to that width.
		Utils.FitTextToWidth( this.label, textFieldWidth );
	}

	/// <summary>
	/// Mega, Big and Normal use 0.215 and Small and Mini use 0.230, unless a custom margin is
	/// enabled, which replaces both.
	/// </summary>
	private float GetTextMargin() {
		if( !_useCustomTextMargin ) {
			float textMargin = 0;

			if( _buttonSize == ButtonSize.Mega || _buttonSize == ButtonSize.Big ) {
				textMargin = 0.215f;
			}
			else if( _buttonSize == ButtonSize.Normal ) {
				textMargin = 0.215f;
			}
			else if( _buttonSize == ButtonSize.Small ) {
				textMargin = 0.230f;
			}
			else if( _buttonSize == ButtonSize.Mini ) {
				textMargin = 0.230f;
			}

			return textMargin;
		}
		else {
			return _customTextMargin;
		}
	}

	private void UpdateIconAndTextPosition() {
		if( _iconSprite != null ) {
			if( !string.IsNullOrEmpty( text ) ) {
				float buttonLossyScale = transform.lossyScale.x;
				float bgSpriteWidth = bg.bounds.size.x / buttonLossyScale;
				float iconSpriteWidth = this.iconRenderer.bounds.size.x / buttonLossyScale;

				// A centered label has its pivot in the middle, so it is shifted by half its width
				// to keep its left edge at the computed start.
				float textFieldXOffset = _textAlignment == TextAlignment.Center ? label.rectTransform.rect.width * 0.5f : 0;

				if( _iconAlignment == IconAlignment.Left ) {
					// For example, background 2.3, ratio 0.14 and icon 0.5 give iconX = -(1.15 -
					// 0.322 - 0.25) = -0.578. The label then starts at -0.578 + 0.25 + 0.065 =
					// -0.263.
					float iconX = -(bgSpriteWidth*0.5f - (bgSpriteWidth * _iconEdgeMarginRatio) - iconSpriteWidth*0.5f );
					this.icon.transform.localPosition = new Vector3( iconX, defaultIconY, -0.1f );
					this.label.transform.localPosition = new Vector3( iconX + iconSpriteWidth*0.5f + defaultIconTextSpace + textFieldXOffset, defaultTextLabelY, -0.1f);
				}
				else {
					// The icon is mirrored to +0.578 in the same example. The label starts at the
					// left background edge plus the text margin: -1.15 + 0.215 = -0.935.
					float iconX = bgSpriteWidth*0.5f - (bgSpriteWidth * _iconEdgeMarginRatio) - iconSpriteWidth*0.5f;
					this.icon.transform.localPosition = new Vector3( iconX, defaultIconY, -0.1f );
					this.label.transform.localPosition = new Vector3( -bgSpriteWidth*0.5f + GetTextMargin() + textFieldXOffset, defaultTextLabelY, -0.1f);
				}
			}
			else {
				// An icon without text is centred.
				this.icon.transform.localPosition = new Vector3( 0, defaultIconY, -0.1f );
			}

			if( this.overlayIcon != null ) {
				Vector3 overlayIconPosition = this.icon.transform.localPosition;
				// The overlay takes the icon's position with z reduced by 0.01.
				overlayIconPosition.z -= defaultTextLabelX;
				this.overlayIcon.transform.localPosition = overlayIconPosition;
			}
		}
		else {
			// Without an icon, the label returns to its fixed default offset whatever the text
			// alignment is.
			this.label.transform.localPosition = new Vector3( defaultTextLabelX, defaultTextLabelY, -0.1f );
		}
	}

	public override Vector3 size {
		get {
			// The button bg region.
			return this.bg.GetComponent<SpriteRenderer>().bounds.size;
		}
	}

	public override void SetAttractionAnimation( bool enabled ) {
		// The one-argument form reuses the last glow choice, which starts as true.
		SetAttractionAnimation( enabled, isAttractionGlowEnabled );
	}

	bool isAttractionGlowEnabled = true;
	public void SetAttractionAnimation( bool enabled, bool useGlow ) {
		base.SetAttractionAnimation( enabled );
		isAttractionGlowEnabled = useGlow;

		// For a Normal button with background scale 0.9, this gives 0.81, so the glow rests at
		// 1.62.
		Vector3 bgScale = bg.transform.localScale * 0.9f;

		// The glow's running pulse or shrink ends before the next one starts, so they never pile up.
		HOTween.Kill( glow.transform );

		if( enabled ) {
			if( useGlow ) {
				string glowSpriteName = null;
				if( _buttonSize == ButtonSize.Mega ) {
					glowSpriteName = "ButtonGlowMega";
				}
				else if( _buttonSize == ButtonSize.Normal ) {
					glowSpriteName = "ButtonGlowBig";
				}
				else {
					glowSpriteName = "ButtonGlow" + _buttonSize;
				}

				glow.gameObject.SetActive( true );
				glow.sprite = assetManager.GetSprite( glowSpriteName );
				Color c = new Color( 1f, 1f, 0.309f, 0.4f );
				glow.color = c;

				// Fades the glow in from alpha 0 to the yellowish 0.4 alpha over 0.25 seconds.
				HOTween.From( glow,	0.25f, new TweenParms().Prop( "color", new Color( c.r, c.g, c.b, 0f ) ).Ease( EaseType.EaseOutSine ) );

				glow.transform.localScale = bgScale * 2;
				// Pulses the scale between 1.15 times the rest size and the rest size, 0.75
				// seconds each way, looping without end.
				HOTween.From( glow.transform, 0.75f, new TweenParms().Prop( "localScale", bgScale*2 * 1.15f ).Ease( EaseType.EaseInOutSine ).Loops( -1, LoopType.Yoyo ) );
			}
		}
		else {
			// When turning off, a visible glow shrinks to half the scaled background over 0.2
			// seconds and is then deactivated. A hidden glow is left alone.
			if( glow.gameObject.activeSelf ) {
				HOTween.To( glow.transform, 0.2f,
				              new TweenParms().Prop( "localScale", bgScale * 0.5f )
				              .OnComplete( OnAttractionAnimDidFinish ) );
			}
		}
	}

	private void OnAttractionAnimDidFinish() {
		glow.gameObject.SetActive( false );
	}

	/// <summary>
	/// Disabled buttons go to half alpha when changeAlpha is set. The alpha only changes when it
	/// differs from the target.
	/// </summary>
	public void SetActive( bool active, bool changeAlpha, bool withAnimation ) {
		this.SetActive( active );

		// Inactive buttons target half alpha and active ones full alpha. The RGB values are kept.
		float targetAlpha = active ? 1.0f : 0.5f;
		if( changeAlpha && _color.a != targetAlpha ) {
			if( withAnimation ) {
				// Tweens the public color property over 0.35 seconds, and its setter routes each
				// step through SetColor.
				HOTween.To( this, 0.35f, new TweenParms()
				              .Prop( "color",new Color(_color.r, _color.g, _color.b, targetAlpha) )
				              .OnUpdate( UpdateColor ) );
			}
			else {
				SetColor( new Color(_color.r, _color.g, _color.b, targetAlpha) );
			}
		}
	}

	public void SetColor( Color c ) {
		if( _color == c ) {
			return ;
		}
		_color = c;

		// Background and shadow always share the button color. The badge follows only the alpha.
		bg.color = shadow.color = c;

		if( this.iconRenderer != null ) {
			this.iconRenderer.color = c;
		}

		if( this.overlayIcon != null ) {
			this.overlayIcon.color = c;
		}

		if( this.badge != null ) {
			badge.SetAlpha( c.a );
		}

		UpdateTextColor();
	}

	private void UpdateColor() {
		SetColor( _color );
	}

	public void SetTextColor( Color c ) {
		if( _textColor == c ) {
			return ;
		}
		_textColor = c;
		UpdateTextColor();
	}

	private void UpdateTextColor() {
		// The label color is the component-wise product, so for example a button alpha of 0.5 with
		// white text gives the label alpha 0.5.
		this.label.color = _color * _textColor;
	}

	/// <summary>
	/// Unlike the other setters, this has no early return, so it always reapplies the visibility.
	/// </summary>
	public void SetOverlayIconVisible( bool visible ) {
		_isOverlayIconVisible = visible;
		if( this.overlayIcon != null ) {
			this.overlayIcon.gameObject.SetActive( visible );
		}
	}

	private void SetUseStencilBuffer( bool use ) {
		if( _useStencilBuffer == use ) {
			return ;
		}
		_useStencilBuffer = use;

		labelRenderer.material = assetManager.GetMaterial( GetLabelMaterialName() );
		Material spriteMaterial = _useStencilBuffer ? assetManager.GetMaterial( "SpriteStencil" ) : assetManager.GetMaterial( "SpriteDefault" );
		// One material, stencil or default, is shared by the icon, background, shadow and glow.
		iconRenderer.material = bg.material = shadow.material = glow.material = spriteMaterial;
	}

	private string GetLabelMaterialName() {
		// For example, a Blue button with stencil use gives "ButtonFontBlueStencil".
		string materialName = "ButtonFont" + _buttonType;
		if( _useStencilBuffer ) {
			materialName += "Stencil";
		}
		return materialName;
	}
}
