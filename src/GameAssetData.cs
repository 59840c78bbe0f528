using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of assets (a theme's or a slash's) loaded from the bundled resources by file name and
/// kept by key until the cache is cleared. Subclasses fill _gameAssets and hear when the whole
/// set has loaded or failed.
/// </summary>
public class GameAssetData
{
    public enum AssetStatus
    {
        NotLoaded,
        Loading,
        Ready,
        Failed
    }

    public delegate void GameAssetAction(bool success);

    public class AssetItem
    {
        public string key;
        public string filename;
        public DownloadManager.ResourceType type;

        public AssetItem(string key, string filename, DownloadManager.ResourceType type)
        {
            this.key = key;
            this.filename = filename;
            this.type = type;
        }
    }

    protected List<AssetItem> _gameAssets;

    private AssetStatus _gameAssetStatus = AssetStatus.NotLoaded;
    private Dictionary<string, object> _loadedAssets = new Dictionary<string, object>();
    private List<AssetItem> _itemsToLoad;
    private bool _anyAssetMissing;
    private GameAssetAction _onComplete;

    public AssetStatus gameAssetStatus
    {
        get { return _gameAssetStatus; }
    }

    /// <summary>
    /// Loads every asset of the set but those whose keys are in exclude, at once or one by one
    /// through the DownloadManager. onComplete gets true when all of them loaded. Returns false,
    /// and does nothing, while a load of this set is already running.
    /// </summary>
    public bool LoadGameAssets(bool loadAsync = true, GameAssetAction onComplete = null, string[] exclude = null)
    {
        if (_gameAssetStatus == AssetStatus.Loading)
        {
            return false;
        }

        _gameAssetStatus = AssetStatus.Loading;
        _onComplete = onComplete;
        _anyAssetMissing = false;

        _itemsToLoad = new List<AssetItem>();
        foreach (AssetItem item in _gameAssets)
        {
            if (exclude == null || System.Array.IndexOf(exclude, item.key) < 0)
            {
                _itemsToLoad.Add(item);
            }
        }

        if (_itemsToLoad.Count == 0)
        {
            FinishLoading();
            return true;
        }

        // The list is copied because the callbacks remove items from _itemsToLoad.
        foreach (AssetItem item in _itemsToLoad.ToArray())
        {
            if (loadAsync)
            {
                DownloadManager.Instance.LoadResource(item.key, item.filename, item.type, OnResourceLoaded);
            }
            else
            {
                OnResourceLoaded(item.key, LoadResource(item));
            }
        }

        return true;
    }

    private object LoadResource(AssetItem item)
    {
        switch (item.type)
        {
            case DownloadManager.ResourceType.GameObject:
                return Resources.Load<GameObject>(item.filename);
            case DownloadManager.ResourceType.Sprite:
                return Resources.Load<Sprite>(item.filename);
            case DownloadManager.ResourceType.Texture:
                return Resources.Load<Texture>(item.filename);
            default:
                return Resources.Load<Object>(item.filename);
        }
    }

    private void OnResourceLoaded(string key, object asset)
    {
        // Nothing at the path loads as null.
        if (asset == null)
        {
            _anyAssetMissing = true;
        }
        else
        {
            _loadedAssets[key] = asset;
        }

        _itemsToLoad.RemoveAll(item => item.key == key);
        if (_itemsToLoad.Count == 0)
        {
            FinishLoading();
        }
    }

    private void FinishLoading()
    {
        bool success = !_anyAssetMissing;
        _gameAssetStatus = success ? AssetStatus.Ready : AssetStatus.Failed;

        if (success)
        {
            OnGameAssetLoaded();
        }
        else
        {
            OnGameAssetLoadFailed();
        }

        if (_onComplete != null)
        {
            GameAssetAction onComplete = _onComplete;
            _onComplete = null;
            onComplete(success);
        }
    }

    /// <summary>
    /// The loaded asset under the key, or null when it is not loaded.
    /// </summary>
    public object GameAsset(string key)
    {
        object asset;
        return _loadedAssets.TryGetValue(key, out asset) ? asset : null;
    }

    /// <summary>
    /// Drops the loaded assets; the set has to be loaded again before use.
    /// </summary>
    public void ClearCache()
    {
        _loadedAssets.Clear();
        _gameAssetStatus = AssetStatus.NotLoaded;
    }

    protected virtual void OnGameAssetLoaded()
    {
    }

    protected virtual void OnGameAssetLoadFailed()
    {
    }
}
