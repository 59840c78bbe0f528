/*
 * Holds lists of assets assigned in the inspector and looks entries up by name or by enum type.
 * The lists cover prefabs, sprites, textures and materials, plus star, obstacle and bonus prefabs.
 * Each lookup scans its list in order and returns the first match, or null when nothing matches.
 * Awake publishes the component as the static Instance. It then warms every game-object and star
 * entry flagged cache by instantiating a copy and destroying it at once. Instance stays null until
 * an AssetManager has run Awake, and a later Awake replaces it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AssetManager : MonoBehaviour
{
	private static AssetManager _instance;

	[SerializeField]
	private List<GameObjectAsset> gameObjects;
	
	[SerializeField]
	private List<SpriteAsset> sprites;
	
	[SerializeField]
	private List<Texture2DAsset> textures;
	
	[SerializeField]
	private List<MaterialAsset> materials;
	
	[SerializeField]
	private List<StarAsset> stars;
		
	[SerializeField]
	private List<ObstacleAsset> obstacles;
	
	[SerializeField]
	private List<BonusAsset> bonuses;

	public static AssetManager Instance
	{
		get { return _instance; }
	}

	private void Awake()
	{
		_instance = this;
		
		// Only flagged entries are warmed here; CacheGameObject(string) and CacheStar can warm
		// other entries later on demand.
		foreach (var goAsset in gameObjects)
		{
			if (goAsset.cache)
			{
				CacheGameObject(goAsset.obj);
			}
		}
		
		foreach (var starAsset in stars)
		{
			if (starAsset.cache)
			{
				CacheGameObject(starAsset.obj);
			}
		}
	}

#region Object Assets
	
	public GameObject GetGameObject(string name)
	{
		return FindGameObject(name);
	}

	/// <summary>
	/// Compares names exactly and is case-sensitive. With duplicate names the earliest entry in
	/// list order wins, and an unknown name yields null.
	/// </summary>
	private GameObject FindGameObject(string name)
	{
		foreach (var goAsset in gameObjects)
		{
			if (goAsset.name == name)
			{
				return goAsset.obj;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Warms a prefab on demand by name. An unknown name only logs an error; nothing is thrown and
	/// nothing is instantiated.
	/// </summary>
	public void CacheGameObject(string name)
	{
		var gameObject = FindGameObject(name);

		if (gameObject != null)
		{
			CacheGameObject(gameObject);
		}
		else
		{
			Debug.LogError("Cache: Object not found - "+name);
		}
	}

	[Serializable]
	public class GameObjectAsset
	{
		public string name;
		public GameObject obj;
		public bool cache;
	}
	
	/// <summary>
	/// Instantiate builds a full clone of the prefab and Destroy removes it. Unity defers Destroy
	/// to the end of the current frame, so the clone exists briefly but is never handed out.
	/// </summary>
	private void CacheGameObject(GameObject gameObject)
	{
		var go = Instantiate(gameObject);
		Destroy(go);
	}

#endregion

#region Sprite Assets

	public Sprite GetSprite(string name)
	{
		foreach (var sAsset in sprites)
		{
			if (sAsset.name == name)
			{
				return sAsset.obj;
			}
		}
		return null;
	}

	[Serializable]
	public class SpriteAsset
	{
		public string name;
		public Sprite obj;
	}
	
#endregion
	
#region Texture2D Assets
	
	public Texture2D GetTexture2D(string name)
	{
		foreach (var tAsset in textures)
		{
			if (tAsset.name == name)
			{
				return tAsset.obj;
			}
		}
		return null;
	}
	
	[Serializable]
	public class Texture2DAsset
	{
		public string name;
		public Texture2D obj;
	}
	
#endregion

#region Material Assets
	
	public Material GetMaterial(string name)
	{
		foreach (var mAsset in materials)
		{
			if (mAsset.name == name)
			{
				return mAsset.obj;
			}
		}
		return null;
	}

	[Serializable]
	public class MaterialAsset
	{
		public string name;
		public Material obj;
	}
	
#endregion

#region Star Assets
	
	public GameObject GetStarPrefab(Star.StarType type)
	{
		return FindStar(type);
	}
	
	/// <summary>
	/// As with names, the first entry whose type matches is returned, so a type listed twice leaves
	/// the later entry unreachable.
	/// </summary>
	private GameObject FindStar(Star.StarType type)
	{
		foreach (var starAsset in stars)
		{
			if (starAsset.type == type)
			{
				return starAsset.obj;
			}
		}
		return null;
	}
	
	public void CacheStar(Star.StarType type)
	{
		var star = FindStar(type);
		
		if (star != null)
		{
			CacheGameObject(star);
		}
		else
		{
			Debug.LogError("Cache: Object not found - "+type);
		}
	}
	
	[Serializable]
	public class StarAsset
	{
		public Star.StarType type;
		public GameObject obj;
		public bool cache;
	}
	
#endregion

#region Obstacle Assets

	/// <summary>
	/// Returns null when no entry has this type, and logs nothing, unlike CacheStar.
	/// </summary>
	public GameObject GetObstaclePrefab(Obstacle.ObstacleType type)
	{
		foreach (var obstacleAsset in obstacles)
		{
			if (obstacleAsset.type == type)
			{
				return obstacleAsset.obj;
			}
		}
		return null;
	}
	
	[Serializable]
	public class ObstacleAsset
	{
		public Obstacle.ObstacleType type;
		public GameObject obj;
	}
	
#endregion

#region Bonus Assets
	
	public GameObject GetBonusPrefab(BonusType type)
	{
		foreach (var bonusAsset in bonuses)
		{
			if (bonusAsset.type == type)
			{
				return bonusAsset.obj;
			}
		}
		return null;
	}
	
	[Serializable]
	public class BonusAsset
	{
		public BonusType type;
		public GameObject obj;
	}
	
#endregion
}
