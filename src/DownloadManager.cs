using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Duello;
using UnityEngine;

public class DownloadManager : MonoBehaviour
{
	[Header("Settings")]
	public bool showDebugLogs;
	
	/// <summary>
	/// Later instances leave this unchanged, so Instance is null before any Awake or after the
	/// owner is destroyed.
	/// </summary>
	private static DownloadManager _instance;
	/// <summary>
	/// Pending loads in request order; index 0 is the one in flight.
	/// </summary>
	private List<ResorceItem> _resourcesToLoad = new List<ResorceItem>();
	
	public static DownloadManager Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}
	}
	
	public void LoadResource(string name, string path, ResourceType type, ResourceAction onComplete)
	{
		var resourceItem = new ResorceItem(name,path,type,onComplete);
		this._resourcesToLoad.Add(resourceItem);
		//if no other resource is loading
		if(_resourcesToLoad.Count==1)
		{
			// A count of 1 after the Add means the list was empty, so nothing is loading yet;
			// otherwise the running chain reaches this item from OnResourceLoadComplete.
			this.LoadResource(resourceItem);
		}
	}
	
	void LoadResource(ResorceItem resorceItem)
	{
		StartCoroutine(LoadAsyncAssets(resorceItem));
	}
	
	IEnumerator LoadAsyncAssets(ResorceItem resourceItem)
	{
		ResourceRequest loadAsync = null;
		// The type picks the generic overload, so the asset comes back as that type; Object uses
		// the untyped load.
		if (resourceItem.type == ResourceType.GameObject)
		{
			loadAsync = Resources.LoadAsync<GameObject>(resourceItem.path);
		}
		else if (resourceItem.type == ResourceType.Sprite)
		{
			loadAsync = Resources.LoadAsync<Sprite>(resourceItem.path);
		}
		else if (resourceItem.type == ResourceType.Texture)
		{
			loadAsync = Resources.LoadAsync<Texture>(resourceItem.path);
		}
		else
		{
			loadAsync = Resources.LoadAsync(resourceItem.path);
		}
		
		// Polls once per frame; asset is null if nothing exists at the path.
		while (loadAsync.isDone == false)
		{
			yield return null;
		}
		OnResourceLoadComplete(resourceItem, loadAsync.asset);
	}
	
	void OnResourceLoadComplete(ResorceItem item, object asset)
	{
		if (this.showDebugLogs)
		{
			Debug.Log(" * Asset Loaded: "+item.name);
		}
		//if action is attached to resource
		if(item.onComplete!=null)
		{
			// The callback runs before removal, so a LoadResource call made inside it sees a count
			// above 1 and only queues, then gets started just below.
			item.onComplete(item.name, asset);
		}
		//remove resource from queue
		this._resourcesToLoad.Remove(item);
		
		//if there are other resources to load then
		if(_resourcesToLoad.Count>0)
		{	
			//load first item
			this.LoadResource(_resourcesToLoad[0]);
		}
	}
	
	
	
	public void DownloadFile(string url, string downloadPath, DownloadFileAction OnSuccess, DownloadFileAction OnFail)
	{
		StartCoroutine(_DownloadFile(url, downloadPath, OnSuccess, OnFail));
	}

	IEnumerator _DownloadFile(string url, string downloadPath, DownloadFileAction OnSuccess, DownloadFileAction OnFail)
	{
		// Only the last path segment is passed to the callbacks.
		var filename = Path.GetFileName(downloadPath);
		
		var www = new WWW(url);
		yield return www;
		
		// The write runs only when the request has no error and has bytes; a failed write also
		// goes to OnFail.
		if (string.IsNullOrEmpty(www.error) && www.bytes != null && WriteAllBytes(downloadPath, www.bytes))
		{
			OnSuccess(filename);
		}
		else
		{
			OnFail(filename);
		}
		www.Dispose();
	}
	
	public void DownloadImage(string url, string downloadPath, DownloadFileAction OnSuccess, DownloadFileAction OnFail)
	{
		StartCoroutine(_DownloadImage(url, downloadPath, OnSuccess, OnFail));
	}

	IEnumerator _DownloadImage(string url, string downloadPath, DownloadFileAction OnSuccess, DownloadFileAction OnFail)
	{
		var filename = Path.GetFileName(downloadPath);
		
		var www = new WWW(url);
		yield return www;
		
		if (string.IsNullOrEmpty(www.error) && www.bytes != null)
		{
			// A 1x1 placeholder, which LoadImageIntoTexture resizes to the image.
			var texture2D = new Texture2D(1, 1);
			www.LoadImageIntoTexture(texture2D);
			// Only the bytes are kept, so the texture is released.
			Destroy(texture2D);
			
			try
			{
				// No directory is created here, unlike in WriteAllBytes, so the target folder must
				// already exist or OnFail is called.
				File.WriteAllBytes(FileUtils.GetFullPath(downloadPath), www.bytes);
			}
			catch
			{
				// Disposed here because yield break skips the Dispose at the end.
				www.Dispose();
				OnFail(filename);
				yield break;
			}
			OnSuccess(filename);
		}
		else
		{
			OnFail(filename);
		}
		www.Dispose();
	}
	
	

	public void DownloadAssetBundle(string url, int version, DownloadAssetBundleSuccessAction OnSuccess, DownloadAssetBundleFailAction OnFail)
	{
		StartCoroutine(_DownloadAssetBundle(url, version, OnSuccess, OnFail));
	}

	IEnumerator _DownloadAssetBundle(string url, int version, DownloadAssetBundleSuccessAction OnSuccess, DownloadAssetBundleFailAction OnFail)
	{
		// LoadFromCacheOrDownload needs the cache system ready, so this waits a frame at a time.
		while (!Caching.ready)
		{
			yield return null;
		}
		
		// The url and version pair selects the cached copy; the using block disposes the request
		// after either callback.
		using (var www = WWW.LoadFromCacheOrDownload(url, version))
		{
			yield return www;
			
			if (www.error == null)
			{
				OnSuccess(url, version, www.assetBundle);
			}
			else
			{
				OnFail(url, version);
			}
		}
	}
	
	/// <summary>
	/// Catches every exception and reports it as false, so callers branch instead of handling
	/// errors.
	/// </summary>
	bool WriteAllBytes(string path, byte[] bytes)
	{
		var dir = Path.GetDirectoryName(path);
		
		try
		{
			// An empty directory means the path is a bare file name, so there is nothing to
			// create.
			if (!string.IsNullOrEmpty(dir))
			{
				// Ensure directory
				var fullDir = FileUtils.GetFullPath(dir);
				
				if (!Directory.Exists(fullDir))
				{
					Directory.CreateDirectory(fullDir);
				}
			}
			
			File.WriteAllBytes(FileUtils.GetFullPath(path), bytes);
		}
		catch (Exception)
		{
			return false;
		}
		
		return true;
	}
	
	#region Callbacks
	
		#region Load Resource

	public delegate void ResourceAction(string name, object asset);

	public enum ResourceType
	{
		Object,
		GameObject,
		Sprite,
		Texture
	}

	/// <summary>
	/// Being a struct, List.Remove matches it by field values.
	/// </summary>
	private struct ResorceItem
	{
		public string name;
		public string path;
		public ResourceType type;
		public ResourceAction onComplete;


		public ResorceItem(string name, string path, ResourceType type, ResourceAction onComplete)
		{
			this.name = name;
			this.path = path;
			this.type = type;
			this.onComplete = onComplete;
		}
	}
		#endregion
	
		#region Download File
	public delegate void DownloadFileAction(string filename);
	
	#endregion
	#region Download AssetBundle
	public delegate void DownloadAssetBundleSuccessAction(string url, int version, AssetBundle assetBundle);

	public delegate void DownloadAssetBundleFailAction(string url, int version);
	
	
	#endregion
	#endregion

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
