/*
 * Destroys its game object once a watched renderer has left the camera view, calling onDestroyed
 * first so an owner can track the removal. Without a model it watches its own renderer and starts
 * checking only after becoming visible and then invisible; with a model it checks from the first
 * frame. A game reset destroys it through the same path.
 */
using UnityEngine;

/// <summary>
/// Destroys the game object as soon as it becomes invisible
/// </summary>
public class Remover : MonoBehaviour
{
	public delegate void ActionDelegate (GameObject obj);
	
	public GameObject model;
	
	public ActionDelegate onDestroyed;
	
	Camera cam;
	Vector3 position;
	bool hasBecomeVisible = false;
	bool checkPosition = false;
	Renderer renderer;

	void Start()
	{
		cam = GameController.cameraPerspective ? GameController.cameraPerspective : Camera.main;

		if (model == null)
		{
			renderer = GetComponent<Renderer>();
		}
		else
		{
			renderer = model.GetComponent<Renderer>();
			checkPosition = true;
		}
		
		if (renderer == null)
		{
			Debug.LogWarning ("Remover: Renderer not found!");
		}
	}

	void Update()
	{
		if (checkPosition)
		{
			position = transform.position;
			// Raising the test point by the renderer's height means removal waits until the
			// object's top drops below the screen bottom, or until it reaches the camera's z.
			position.y += renderer.bounds.size.y;

			// Remove the object once it is out of the camera
			if (cam.WorldToScreenPoint (position).y < 0 || position.z <= cam.transform.position.z)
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
		if (onDestroyed != null) {
			onDestroyed (gameObject);
		}
		
		Destroy (gameObject);
	}

	void OnEnable ()
	{
		EventManager.OnGameReset += DestroyGameObject;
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
		EventManager.OnGameReset -= DestroyGameObject;
	}
}
