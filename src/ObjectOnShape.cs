using UnityEngine;

public class ObjectOnShape : MonoBehaviour 
{
	#region Base Members
	/// <summary>
	/// Structure details:
	/// parts = [0] is the main root GameObject (model)
	/// parts = [n] is the parts of the main root GameObject (model)
	/// </summary>
	[Header("Base Settings")]
	[SerializeField]
	protected GameObject[] _parts;

	// -----------------------------------------------------------------------------------------------
	protected int _formationId = -1;			// if -1, it is not in formation and not in pool

	protected GameController _gameController;
	protected BoundaryShape _boundaryShape;
	protected SoundManager _soundManager;

	protected GameObject shadow;
	[SerializeField]
	protected Sprite shadowSprite;
	[SerializeField]
	protected float shadowScale = 1f;
	[SerializeField]
	protected float shadowAlpha = 0.6f;
	[SerializeField]
	protected float shadowDistanceFromStar = 0.001f;
	[SerializeField]
	protected float distanceFromShape = 0.02f;

	protected Vector3 _size;								// Local size of render model
	protected Vector3 _pivot;
	protected Vector3 _center;

	protected bool _unbinded;

	private bool isDestroyed;
	#endregion

	#region Base Getters

	/* [ParentDeveloper] What we do is **only** concern the general -
	 * part within this function call.
	 * Defining it a getter does not depict that matter anymore
	 * because this type of getter can return something before it is
	 * actually ready.
	 * eg: Define [_size] in LateUpdate, and then able to get it back
	 * in this function member before all LateUpdate are called
	 */
	public GameObject[] parts { get { return _parts; } }
	public Vector3 size { get { return _size; } }
	public Vector3 pivot { get { return _pivot; } }
	public virtual Vector3 center { get { return _center; } }
	public bool unbinded { get { return _unbinded; } }
	// -----------------------------------------------------------------------------------------------
	public int formationId { get { return _formationId; } }

	public GameController gameController { get { return _gameController; } }
	public BoundaryShape boundaryShape { get { return _boundaryShape; } }
	public SoundManager soundManager { get { return _soundManager; } }
	#endregion

	#region Instance Initial Methods
	protected virtual ObjectOnShape Init (GameController controller, BoundaryShape shape, Transform parent, int formationId, 
	                                      Vector2 position, Quaternion rotation, bool unbinded = false)
	{
		_gameController = controller;
		_boundaryShape = shape;

		_soundManager = controller != null ? controller.soundManager : SoundManager.Instance;

		_formationId = formationId;

		_unbinded = unbinded;

		// The layer comes from the shape when there is one, otherwise from the parent; parent must
		// then be non-null or this throws.
		gameObject.layer = (shape != null ? shape.gameObject.layer : parent.gameObject.layer);

		transform.parent = parent;

		if (!_unbinded) 
		{
			// A shadow is built only at Best quality with a sprite assigned, and never for
			// unbinded objects.
			if (QualityManager.qualitySettings.gameQuality == QualityManager.QualityLevel.High && shadowSprite != null) 
			{
				shadow = new GameObject ("Shadow");

				shadow.layer = gameObject.layer;

				SpriteRenderer sp = shadow.AddComponent<SpriteRenderer>();
				sp.sprite = shadowSprite;
				sp.material.color = new Color (1, 1, 1, shadowAlpha);

				Transform shadowTransform = shadow.transform;
				shadowTransform.parent = transform;
				shadowTransform.localScale = new Vector3 (shadowScale, shadowScale, 1f);
				// The shadow sits behind the model by shadowDistanceFromStar, measured from the
				// pivot-scaled depth; _size and _pivot must already be set or this puts it at
				// -shadowDistanceFromStar.
				shadowTransform.localPosition = new Vector3 (0 , 0, _size.z * _pivot.z - shadowDistanceFromStar);
			}
		}

		// Since i am not sure whether this class is inherited and not using [_boundaryShape]
		// it is best to define the Z axis independently here
		if (_boundaryShape != null)
			transform.localPosition = new Vector3 (position.x, position.y, GetShapeOnZ ());
		else // with Obstacle initiation we do not have a BoundryShape.
			transform.localPosition = new Vector3 (position.x, position.y, -0.2f);
		
		transform.localRotation = rotation;

		return this;
	}
	#endregion

	#region MonoBehaviour
	// IMPORTANT: Do not use Awake() or Start() to initialise parameters
	protected virtual void Awake ()
	{
		// Try to search model objects
		if (_parts == null || _parts.Length == 0) 
		{
			return;
		}
		
		// In-case that the main root GameObject (model) is not ready in this instance, it can be
		// IMPORTANT, however, this method is better not gettering the value from Awake because 
		// of dynamically instantiated objects
		if (_parts [0] == null) 
		{
			// Falls back to a child named "model", or to this GameObject itself when none exists.
			_parts [0] = FindModel ();
		}
		
		// ------------------------------------------------------
		// Set Size
		/* [ParentDeveloper] This does not work on just Awake() */
		UpdateSizes ();
	}
	
	protected virtual void Start ()
	{
		
	}

	protected virtual void Update ()
	{
	}

	public virtual void UpdateSizes ()
	{
		// Set Size
		if (_parts [0] != null) 
		{
			MeshRenderer mr = _parts [0].GetComponent<MeshRenderer> ();
			if (mr != null) 
			{
				// Bounds are in world space, so x and y are divided by local scale to get a local
				// size; z keeps the world depth.
				_size = mr.bounds.size;
				Vector3 localScale = transform.localScale;
				_size.x /= localScale.x;
				_size.y /= localScale.y;
			}
			
			MeshFilter mf = _parts [0].GetComponent<MeshFilter> ();
			if (mf != null && mf.sharedMesh != null) 
			{
				_center = mf.sharedMesh.bounds.center;
				// Pivot is the fraction of size from the mesh center to the half-extent; a zero
				// size on any axis divides by zero.
				_pivot = new Vector3 (
					(_size.x * 0.5f - _center.x) / _size.x, 
					(_size.y * 0.5f - _center.y) / _size.y, 
					(_size.z * 0.5f - _center.z) / _size.z
				);
			}
		}
	}
	#endregion

	#region Support Methods
	// Update the Z depth of the GameObject
	protected float GetShapeOnZ ()
	{
		// With no boundary shape, _gameController must be set, since defaultShapeZ is read from
		// it.
		var frontZ = _boundaryShape != null ? _boundaryShape.frontZ : _gameController.defaultShapeZ;

		// We have to include shrink() to size z
		float z = frontZ - (_size.z * _pivot.z) - distanceFromShape;
		
		if(shadow != null)
		{
			// Moves the object back by the same gap the shadow uses, so the shadow stays in front
			// of the board.
			z -= shadowDistanceFromStar;
		}

		return z;
	}

	public Vector3 ConvertLocalPointToWorldPoint (Vector2 localPoint)
	{
		var parent = transform.parent;
		if (parent != null) 
			return parent.localToWorldMatrix.MultiplyPoint3x4 (new Vector3 (localPoint.x, localPoint.y, transform.localPosition.z - _size.z));
		else
			return Vector3.zero;
	}

	private GameObject FindModel()
	{
		// Loop through the available Transform under this GameObject
		// Find [model] GameObject ONLY
		GameObject model = null;
		foreach (Transform trans in transform) 
		{
			if(trans.name == "model")
			{
				model = trans.gameObject;
				break;
			}
		}
		
		// If not exist, use itself (local) IMPORTANT!!
		if(model == null)
			model = gameObject;
		
		return model;
	}

	public void Destroy ()
	{
		// Guards against running cleanup twice when Destroy is called again before Unity removes
		// the object.
		if (isDestroyed) return;

		PrepareForDestroy(true);

		Destroy (gameObject);
	}
	#endregion

	#region MonoBehaviour
	protected virtual void PrepareForDestroy (bool triggeredByGame)
	{
		if (isDestroyed) return;

		isDestroyed = true;
	}

	protected virtual void OnEnable ()
	{

	}

	protected virtual void OnDisable ()
	{

	}

	protected virtual void OnDestroy ()
	{
		// Unity-driven destruction still runs cleanup, flagged as not triggered by the game.
		if (!isDestroyed) 
			PrepareForDestroy (false);
	}
	#endregion
}
