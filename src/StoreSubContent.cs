using UnityEngine;

/// <summary>
/// Store part to display a certain VGood group (Once a week, previous weeks, currency bundles, 
/// </summary>
public class StoreSubContent : MonoBehaviour
{	
	#region members

	[Header("Linked Objects")]
    public Transform content;
		
	protected StoreContent _storeContent;
	protected string _refererInfo;

	#endregion
	
	#region public methods
	
	public StoreContent storeContent
    {
        get { return _storeContent; }
    }
	
	protected bool _isInputEnabled = true;
	public bool isInteractionEnabled
	{
		get { return _isInputEnabled; }
	}
	
	#endregion

	#region init and setters

	protected Vector2 _visibleArea = Vector2.zero;
	Vector3 _contentPosition = Vector3.zero;
	
	/// <summary>
	/// Both the camera size and the content position are captured here. Init must run before any
	/// drag or Update scroll happens.
	/// </summary>
	public virtual bool Init ( StoreContent aStoreContent, string aRefererInfo, Vector2 visibleArea, string extraData = null)
	{
    	_storeContent = aStoreContent;
        _refererInfo = aRefererInfo;
		_visibleArea = visibleArea;
	
		// Twice the orthographic size is the screen height in world units. It converts pixel drags
		// to content units: with size 5 (10 units), a 192 px drag on a 1920 px screen moves 1
		// unit.
		_scrollerOrthoCamSize2 = Camera.main.orthographicSize * 2f;
		// Keeps the content's x and z. SetScroll changes only y.
		_contentPosition = content.localPosition;
    	return true;
    }

	public float bottomPadding = 0.5f;

	// Called once per frame; animates the scroll inertia and the bounce back into the limits
	void Update ()
	{
		// There are two phases. Inertia runs while _isScrollAnimPlaying is set, and the ease back
		// into limits runs while _isScrollBack is set. The inertia phase always takes precedence.
		if ( _isScrollerEnabled )
		{
			if ( _isScrollAnimPlaying )
			{
				float tAbsSpeed = Mathf.Abs( _scrollerSpeed );
				if ( tAbsSpeed > 0.01f )
				{
					// Unscaled time keeps the list scrolling even when the game time scale is
					// paused.
					float newScrollerPos = _scrollerPos + _scrollerSpeed * Time.unscaledDeltaTime;
					if ( _isOnOffsetZone )
					{
						// Speed is zeroed only when the position lands exactly on the outer
						// padding edge. Otherwise TrimScrollPos clamps it there.
						if ( newScrollerPos == _scrollerMax + scrollOffScreenPadding || newScrollerPos == _scrollerMin - scrollOffScreenPadding )
						{
							_scrollerSpeed = 0f;
						}
						else if ( newScrollerPos > _scrollerMax || newScrollerPos < _scrollerMin )
						{
							// With the default 0.8, only 20% of the speed survives each frame past
							// the limits.
							_scrollerSpeed *= ( 1f - scrollOffScreenFriction );
						}
					}
					else
					{
						// On the first frame past a limit, the position snaps to the limit, the
						// speed is capped and the offset-zone damping takes over.
						if ( newScrollerPos > _scrollerMax || newScrollerPos < _scrollerMin )
						{
							// When got out of, limit friction until we reach the right padding and bounce to center
							_scrollerPos = ( newScrollerPos > _scrollerMax ) ? _scrollerMax : _scrollerMin;
							_scrollerSpeed = Mathf.Clamp( _scrollerSpeed, -scrollOffScreenMaxSpeed, scrollOffScreenMaxSpeed );
							
							// When went out of, set our new speed limits according to scrollOffScreenMaxSpeed variable
							_isOnOffsetZone = true;
						}
						else
						{
							// With the default 0.1, 90% of the speed survives each frame. A 50
							// unit/s flick falls below the 0.01 stop threshold after about 81
							// frames.
							_scrollerSpeed *= ( 1f - scrollFriction );
						}
					}
					
					SetScroll( newScrollerPos );
				}
				else
				{
					// When inertia stops outside the limits, control hands over to the bounce-back
					// toward the nearest limit.
					if ( _scrollerPos > _scrollerMax || _scrollerPos < _scrollerMin )
					{
                        _scrollerBackY = ( _scrollerPos > _scrollerMax ) ? _scrollerMax : _scrollerMin;	
						_isScrollBack = true;
						_scrollerSpeed = 0f;
					}
					
            		_isScrollAnimPlaying = false;
				}
			}
			else if ( _isScrollBack )
			{
				// Moves 1/scrollBackSpeed of the remaining distance each frame, which is 10% with
				// the default of 10. The easing depends on frame rate, not time.
				_scrollerPos += ( _scrollerBackY - _scrollerPos ) / scrollBackSpeed;
				// Snaps to the target within 0.01 so the easing terminates.
				if ( Mathf.Abs( _scrollerPos - _scrollerBackY ) < 0.01f )
				{
					_scrollerPos = _scrollerBackY;
					_isScrollBack = false;
				}

				SetScroll( _scrollerPos );
			}
		}
	}
	
    public delegate void PurchaseAction(Popup infoPopup );
    protected PurchaseAction _onPurchaseComplete;
    protected PurchaseAction _onPurchaseFailed;
    
    public void SetPurchaseActions ( PurchaseAction onPurchaseComplete, PurchaseAction onPurchaseFailed )
    {
        _onPurchaseComplete = onPurchaseComplete;
        _onPurchaseFailed = onPurchaseFailed;
    }

	#endregion

	#region scrolling

    private bool _isScrollerEnabled = false;
    private bool _isScrollAnimPlaying = false;
	private bool _isScrollBack = false;
    private bool _isOnOffsetZone = false;

    [Header("Scroller")]
    public float topPadding = 0f;
    public float scrollFriction = 0.1f;
    public float scrollMaxSpeed = 50f;
    
    public float scrollOffScreenPadding = 0.25f;
    public float scrollOffScreenFriction = 0.8f;
    public float scrollOffScreenMaxSpeed = 2f;
	public float scrollBackSpeed = 10f;

	// Scroller variables (always in y-axis)
	float _scrollerBackY = 0f;
    float _scrollerPos = 0f;
    float _scrollerMin = 0f;
    float _scrollerMax = 0f;

    float _scrollerSpeed = 0.0f;

    float _scrollerOrthoCamSize2 = 0f;
    float[] _scrollerDragDeltaPos;				// last moveSpeedBuffer `float`-points added in OnDrag()
    float _scrollerDragTime = 0f;				// Time in Real-Time when we last registered a swipe-force on the Up-Axis in OnDrag()
    int _scrollerDragDeltaPosCount = 5;			// # of moveSpeedBuffer `float` points saved
    int _scrollerDragDeltaPosIndex = 0;

	/// <summary>Enables Scroller offset</summary>
    protected void SetScrollerEnabled ( bool enabled )
    {
        _isScrollerEnabled = enabled;
        if ( enabled )
        {
            CreateDeltaPos();
        }
    }
    
	/// <summary>Updates the current Scroller; Saves the current _contentheight and recalculates all offsets and buffers according to the new height</summary>
    protected void SetContentHeight ( float height )
    {
        SetScrollerEnabled( height > _visibleArea.y );
        
        _scrollerMin = topPadding;
        _scrollerMax = height > _visibleArea.y ? height - _visibleArea.y + bottomPadding : 0f;
    }
    
	/// <summary>Sets a new Y-Pos for scrollerPos </summary>
    private void SetScroll ( float y, bool asyncLoad = true )
    {
        y = TrimScrollPos( y );
        _scrollerPos = y;
        _contentPosition.y = y;
        content.localPosition = _contentPosition;
    }

	/// <summary>Trims the Y-Pos of scrollerPos</summary>
	private float TrimScrollPos ( float pos )
	{
		// The overshoot allowance applies only while scrolling is enabled. Otherwise the position
		// is held strictly within the limits.
		float offSetDistance = _isScrollerEnabled ? scrollOffScreenPadding : 0f;
		if ( pos > _scrollerMax + offSetDistance )
		{
			pos = _scrollerMax + offSetDistance;
		}
		else if ( pos < _scrollerMin - offSetDistance )
		{
			pos = _scrollerMin - offSetDistance;
		}
		return pos;
	}

	/// <summary>Stops current scroll-speed animation</summary>
	void StopScroll ( bool stopBackAnimation = false )
	{
		// Does nothing when scrolling is disabled, because the speed buffer may not exist yet.
		if ( !_isScrollerEnabled )
		{
			return;
		}

		_isScrollAnimPlaying = false;
        _isOnOffsetZone = false;
		if ( stopBackAnimation )
		{
			_isScrollBack = false;
		}
		ClearDeltaPos();
	}

	// Virtual functions to be implemented in classes that inherit from this one
	protected virtual void OnScrollerStart ()
	{
	}
	
	protected virtual void OnScrollerEnd ()
	{
	}

    #endregion

    #region touch stuff

    // Event method called from EasyTouchListener sent by drag / swipe start
    private void OnDragStart ( Gesture gesture )
	{		
        if ( !_isInputEnabled || !_isScrollerEnabled )
        {
            return;
        }

        _isScrollBack = false;
		_isScrollAnimPlaying = false;
        _isOnOffsetZone = false;
        ClearDeltaPos();
		OnScrollerStart();
	}

	// Event method called from EasyTouchListener sent by flick finger up event
    private void OnDragEnd ( Gesture gesture )
	{
        if ( !_isInputEnabled || !_isScrollerEnabled )
        {
            return;
        }
        
		float deltaPos = gesture.deltaPosition.y;
		// Speed is measured against the time of the last OnDrag, so the final finger-up delta
		// joins the same buffer as the drag samples.
		float moveSpeed = deltaPos != 0f ? deltaPos / ( Time.unscaledTime - _scrollerDragTime ) : 0f;
		AddDeltaPos( moveSpeed );
		// The averaged pixel speed is converted to world units per second, then clamped to
		// ±scrollMaxSpeed.
		_scrollerSpeed = _scrollerOrthoCamSize2 * ( GetAverageDeltaPos() / Screen.height );
        
        // Stabilize the speeds
        if ( _scrollerSpeed > scrollMaxSpeed )
		{
			_scrollerSpeed = scrollMaxSpeed;
		}
		else if ( _scrollerSpeed < -scrollMaxSpeed )
		{
			_scrollerSpeed = -scrollMaxSpeed;
		}	
	
		_isScrollAnimPlaying = true;
        
		OnScrollerEnd();
  	}
	
    // Event method called from EasyTouchListener sent by drag-scroll move
    private void OnDrag ( Gesture gesture )
    {
        if ( !_isInputEnabled || !_isScrollerEnabled )
        {
            return;
        }

        float deltaPos = gesture.deltaPosition.y;
        float tNow = Time.unscaledTime;
        float deltaTime = tNow - _scrollerDragTime;
        // Guards against a zero time step when two events share a timestamp.
        float moveSpeed = deltaPos != 0f && deltaTime > 0 ? deltaPos / deltaTime : 0f;
        AddDeltaPos( moveSpeed );
        _scrollerDragTime = tNow;

        float newScrollPos = _scrollerPos + _scrollerOrthoCamSize2 * ( deltaPos / Screen.height );
        SetScroll( newScrollPos );
    }

	// Creates a new moveSpeedBuffer for moveSpeed checking
    void CreateDeltaPos ()
    {
        _scrollerDragDeltaPos = new float[ _scrollerDragDeltaPosCount ];
    }
    
	// Adds moveSpeed entry to moveSpeedBuffer
    void AddDeltaPos ( float pos )
    {
        // Ring buffer of recent drag speeds. New samples overwrite the oldest slots.
        _scrollerDragDeltaPos[ _scrollerDragDeltaPosIndex++ ] = pos;
        if ( _scrollerDragDeltaPosIndex == _scrollerDragDeltaPosCount )
        {
            _scrollerDragDeltaPosIndex = 0;
        }
    }

	// Sets each point in moveSpeedBuffer to 0
    void ClearDeltaPos ()
    {
        if ( _scrollerDragDeltaPos == null ) return;
        _scrollerDragDeltaPosIndex = 0;
        for ( int i = 0; i < _scrollerDragDeltaPosCount; i++ )
        {
            _scrollerDragDeltaPos[ i ] = 0f;
        }
    }

	// Accumulates points entry from moveSpeedBuffer and returns average
    float GetAverageDeltaPos ()
    {
        float avr = 0f;
        int count = 0;
        for ( int i = 0; i < _scrollerDragDeltaPosCount; i++ )
        {
            // Zero entries are skipped, so cleared slots do not pull the average down. A genuine
            // zero-speed sample is skipped as well.
            if ( _scrollerDragDeltaPos[ i ] != 0f )
            {
                avr += _scrollerDragDeltaPos[ i ];
                count++;
            }
        }
        return count == 0 ? 0f : avr / count;
    }
    
    // Sets whether this scene can listen button and touch events or not
	public void SetInputEnabled( bool enabled )
    {
        // Returns when the value is unchanged, so children are not notified twice for the same
        // state.
        if ( _isInputEnabled == enabled )
        {
            return;
        }

        _isInputEnabled = enabled;
		OnButtonStatusChanged( enabled );
    }

    // Sets the close button active. It can be overriden for custom effects
    protected void SetCloseButtonActive( bool isActive )
    {
        Dashboard.Instance.SetCloseButtonActive( isActive );
    }
	
	// Pass the button status update event to children
    public virtual void OnButtonStatusChanged ( bool enabled )
	{
        if ( _isInputEnabled || !enabled )
        {
            SetCloseButtonActive( enabled );
        }
    }
	
    public virtual void OnCloseButtonPressed ()
	{
	}
	
    public virtual void OnDashboardCloseButtonPressed ()
	{
	}

	public virtual void OnContentClosed ()
	{
		// Virtual function to be overriden in classes inheriting from this one
	}


	// Virtual functions to be implemented in classes that inherit from this one
	public virtual void OnWillEnterScreen ()
	{
	}
	
	public virtual void OnEnterScreen ()
	{
	}
	
	public virtual void OnWillExitScreen ()
	{
	}
	
	public virtual void OnExitScreen ()
	{
	}

    #endregion
	
	#region events
	
	/// <summary>
	/// Handlers are attached on enable and detached on disable and destroy. Removing an absent
	/// handler from a C# event is harmless.
	/// </summary>
	protected virtual void OnEnable ()
	{
		SubscribeEvents();
	}
	
	protected virtual void OnDisable ()
	{
		UnsubscribeEvents();
	}
	
	protected virtual void OnDestroy ()
	{
		UnsubscribeEvents();
	}
	
	protected virtual void SubscribeEvents ()
	{
		EasyTouch.On_Drag += OnDrag;
        EasyTouch.On_DragStart += OnDragStart;
        EasyTouch.On_DragEnd += OnDragEnd;
        // Swipes and drags feed the same handlers, so either gesture scrolls the list.
        EasyTouch.On_Swipe += OnDrag;
        EasyTouch.On_SwipeStart += OnDragStart;
        EasyTouch.On_SwipeEnd += OnDragEnd;
	}
	
	protected virtual void UnsubscribeEvents ()
	{
		EasyTouch.On_Drag -= OnDrag;
        EasyTouch.On_DragStart -= OnDragStart;
        EasyTouch.On_DragEnd -= OnDragEnd;
        EasyTouch.On_Swipe -= OnDrag;
        EasyTouch.On_SwipeStart -= OnDragStart;
        EasyTouch.On_SwipeEnd -= OnDragEnd;
	}
	
	#endregion
}
