/*
 * Destroys a shape once it has been seen and then dropped below the bottom of the perspective
 * camera's view, or when the game restarts. If gameObjectWillDestroy is set, that object is
 * destroyed instead of this one. It raises no callback and always waits for a
 * visible-then-invisible sequence before checking position.
 */
using UnityEngine;

/// <summary>
/// Destroys the game object as soon as it becomes invisible.
/// It does NOT use the call back for tracking deleted objects. 
/// </summary>
public class ShapeRemover : MonoBehaviour
{
	public GameObject gameObjectWillDestroy;

	private Renderer renderer;
	private Vector3 position;
	private bool hasBecomeVisible = false;
	private bool checkPosition = false;

	/// <summary>
	/// Assigned when the component is constructed, from whatever GameController.cameraPerspective
	/// holds at that moment.
	/// </summary>
	private Camera cam = GameController.cameraPerspective;

	void Awake ()
	{
		renderer = GetComponent<Renderer>();
	}

	void Update()
	{
		if (checkPosition)
		{
			position = transform.position;
			position.y += renderer.bounds.size.y;
			
			if (cam.WorldToScreenPoint (position).y < 0)
				DestroyGameObject ();
		}
	}
	
	void OnBecameVisible ()
	{
		hasBecomeVisible = true;
	}
		
	void OnBecameInvisible ()
	{
		if (hasBecomeVisible)
		{
			checkPosition = true;
		}		
	}
	
	void DestroyGameObject()
	{
		if (gameObjectWillDestroy != null) 
		{
			Destroy (gameObjectWillDestroy);
		}
		else
		{
			Destroy (gameObject);
		}
	}

	void OnGameRestart()
	{
		DestroyGameObject ();
	}

	void OnEnable ()
	{
		EventManager.OnGameRestart += OnGameRestart;
	}

	void OnDisable()
	{
		UnregisterEvents();
	}
	
	void OnDestroy()
	{
		UnregisterEvents();
	}

	void UnregisterEvents()
	{
		EventManager.OnGameRestart -= OnGameRestart;
	}
}
