/*
 * Wraps a theme's settings, registers its ten art files with GameAssetData under fixed keys, and
 * announces the theme id through EventManager once they load. The remaining members pass colours,
 * flags and mesh settings straight through from ThemeSettingsData.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThemeData : GameAssetData
{
    ThemeSettingsData _data;
    public ThemeData(ThemeSettingsData data)
    {
        _data = data;

        // Each key names one asset slot and is paired with the file name and resource type it is
        // loaded as; balloon_full_sprite is also the key the overload below passes.
        _gameAssets = new List<GameAssetData.AssetItem>();
        _gameAssets.Add(new GameAssetData.AssetItem("game_bg", _data.gameBgFilename, DownloadManager.ResourceType.GameObject));
        _gameAssets.Add(new GameAssetData.AssetItem("shape_texture", _data.shapeTextureFilename, DownloadManager.ResourceType.Texture));
        _gameAssets.Add(new GameAssetData.AssetItem("balloon_sprite", _data.gameBalloonSpriteFilename, DownloadManager.ResourceType.Sprite));
        _gameAssets.Add(new GameAssetData.AssetItem("balloon_full_sprite", _data.gameBalloonFullSpriteFilename, DownloadManager.ResourceType.Sprite));
        _gameAssets.Add(new GameAssetData.AssetItem("balloon_bg_sprite", _data.gameBalloonBgSpriteFilename, DownloadManager.ResourceType.Sprite));
        _gameAssets.Add(new GameAssetData.AssetItem("score_bg_sprite", _data.gameScoreBgSpriteFilename, DownloadManager.ResourceType.Sprite));
        _gameAssets.Add(new GameAssetData.AssetItem("coin_sprite", _data.gameCoinIconSpriteFilename, DownloadManager.ResourceType.Sprite));
        _gameAssets.Add(new GameAssetData.AssetItem("coin_bg_sprite", _data.gameCoinBgSpriteFilename, DownloadManager.ResourceType.Sprite));
        _gameAssets.Add(new GameAssetData.AssetItem("damage_on_sprite", _data.gameDamageIconOnSpriteFilename, DownloadManager.ResourceType.Sprite));
        _gameAssets.Add(new GameAssetData.AssetItem("damage_off_sprite", _data.gameDamageIconOffSpriteFilename, DownloadManager.ResourceType.Sprite));
    }

    /// <summary>
    /// Passes an array holding balloon_full_sprite as the third argument when loadBalloonFullSprite
    /// is false, and null when it is true; the result is whatever the base LoadGameAssets returns.
    /// </summary>
    public bool LoadGameAssets(bool loadAsync, bool loadBalloonFullSprite, GameAssetData.GameAssetAction onComplete = null)
    {
        return LoadGameAssets(loadAsync, onComplete, loadBalloonFullSprite ? null : new string[] { "balloon_full_sprite" });
    }

    public string name
    {
        get { return _data.name; }
    }

    public string id
    {
        get { return _data.id; }
    }

    public Color32 gameBalloonColor
    {
        get { return _data.gameBalloonColor; }
    }

    public Color32 slashParticleColor1
    {
        get { return _data.slashParticleColor1; }
    }

    public Color32 slashParticleColor2
    {
        get { return _data.slashParticleColor2; }
    }

    /// <summary>
    /// Null when the theme XML has no such colour, so callers can tell a missing colour from black.
    /// </summary>
    public Color? ironStarColor
    { 
        get {  return _data.ironStarColor;  } 
    }

    public Color? ironEdgeColor
    {
        get { return _data.ironEdgeColor; }
    }

    public Color? ironObstacleColor
    {
        get { return _data.ironObstacleColor; }
    }

    public bool disableShapeShadows
    {
        get { return _data.disableShapeShadows; }
    }

    public MeshCreatorSettings meshSettings
    {
        get { return _data.meshSettings; }
    }

    protected override void OnGameAssetLoaded()
    {
        // Base handling runs first, so it has finished by the time listeners receive the theme id.
        base.OnGameAssetLoaded();

        //Notify that this asset is ready
        EventManager.ThemeAssetsReady(_data.id);
    }

    protected override void OnGameAssetLoadFailed()
    {
        base.OnGameAssetLoadFailed();
        Debug.LogWarning("Theme Assets Failed: " + _data.id);
    }
}
