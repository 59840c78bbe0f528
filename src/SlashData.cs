/*
 * Wraps one slash style's settings, registers its trail particle file for download through
 * GameAssetData, and reports the style's id once loading finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlashData : GameAssetData
{
    SlashSettingsData _data;
    public SlashData(SlashSettingsData data)
    {
        _data = data;
        _gameAssets = new List<GameAssetData.AssetItem>();
        // The key slash_trail_particle names this single asset; its file name comes from the
        // settings.
        _gameAssets.Add(new GameAssetData.AssetItem("slash_trail_particle", _data.trailParticleFilename, DownloadManager.ResourceType.GameObject));
    }

   public string name
    {
        get { return _data.name; }
    }

   public string id
    {
        get { return _data.id; }
    }

   public Color[] trailColors
   {
       get { return _data.trailColors; }
   }

   public bool randomTrailColor
   {
       get { return _data.randomTrailColor; }
   }

   public Color[] rayColors
   {
       get { return _data.rayColors; }
   }

   public bool randomRayColor
   {
       get { return _data.randomRayColor; }
   }

   /// <summary>
   /// A colour for a new trail or ray: one of the colours given, any colour when random, white
   /// when none is given.
   /// </summary>
   public static Color PickColor(Color[] colors, bool random)
   {
       if (random)
       {
           // Random takes precedence over any given colours; each channel is drawn from 0 to 1 and
           // alpha is 1.
           return new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
       }

       // The integer Random.Range excludes the upper bound, so the index always falls inside the
       // array.
       return (colors != null && colors.Length > 0) ? colors[Random.Range(0, colors.Length)] : Color.white;
   }

   protected override void OnGameAssetLoaded()
   {
       base.OnGameAssetLoaded();

       //Notify that this asset is ready
       EventManager.SlashAssetReady(_data.id);
   }

   protected override void OnGameAssetLoadFailed()
   {
       base.OnGameAssetLoadFailed();
       Debug.LogWarning("Slash Assets Failed: " + _data.id);
   }
}
