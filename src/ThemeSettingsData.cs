/*
 * Parses one theme element into read-only values: the id attribute and name, asset file names
 * under assets, and under shape an fx block of colours and a shadow flag plus a mesh block handed
 * to MeshCreatorSettings. The walk goes three levels deep, matches names exactly and ignores
 * anything it does not know, so absent entries keep their defaults. ThemeData builds its download
 * list and its pass-through properties from these values.
 */
using UnityEngine;
using System.Xml;

public class ThemeSettingsData
{
    string _id;
    string _name;
    
    string _shapeTextureFilename;
    string _gameBgFilename;

    string _gameBalloonSpriteFilename;
    string _gameBalloonFullSpriteFilename;
    string  _gameBalloonBgSpriteFilename;
    Color32 _gameBalloonColor;
    
    string _gameScoreBgSpriteFilename;

    string _gameCoinIconSpriteFilename;
    string _gameCoinBgSpriteFilename;

    string _gameDamageIconOnSpriteFilename;
    string _gameDamageIconOffSpriteFilename;

    Color32 _slashParticleColor1;
    Color32 _slashParticleColor2;

    /// <summary>
    /// Nullable so a theme without the node yields null rather than a default colour.
    /// </summary>
    Color? _ironStarColor;
    Color? _ironEdgeColor;
    Color? _ironObstacleColor;
   
    bool _disableShapeShadows;

    /// <summary>
    /// Null when the shape block has no mesh element.
    /// </summary>
    MeshCreatorSettings _meshSettings;
    
    public ThemeSettingsData(XmlNode xmlNode)
    {
        // A null node leaves every string and the mesh settings null and the colours at their
        // defaults.
        if(xmlNode == null)
            return;

        // The element must carry an id attribute, since GetNamedItem returns null otherwise.
        _id = xmlNode.Attributes.GetNamedItem("id").Value;

        // A repeated element overwrites the value read from an earlier one.
        foreach (XmlNode level1Node in xmlNode.ChildNodes)
        {
            string level1Name = level1Node.Name;

            if (level1Name == "name")
            {
                _name = level1Node.InnerText;
            }
            else if(level1Name == "assets")
            {
                // These file names are what ThemeData registers for download under its own keys.
                foreach (XmlNode level2Node in level1Node.ChildNodes)
                {
                    string level2Name = level2Node.Name;

                    // Names are case-sensitive, so a child named shapetexture is ignored.
                    if (level2Name == "shapeTexture")
                    {
                        _shapeTextureFilename = level2Node.InnerText;
                    }
                    else if (level2Name == "gameBg")
                    {
                        _gameBgFilename = level2Node.InnerText;
                    }
                    else if (level2Name == "gameBalloonSprite")
                    {
                        _gameBalloonSpriteFilename = level2Node.InnerText;
                    }
                    else if (level2Name == "gameBalloonFullSprite")
                    {
                        _gameBalloonFullSpriteFilename = level2Node.InnerText;
                    }
                    else if (level2Name == "gameBalloonBgSprite")
                    {
                        _gameBalloonBgSpriteFilename = level2Node.InnerText;
                    }
                    else if (level2Name == "gameBalloonColor")
                    {
                        // The balloon colour keeps the 0-255 Color32 form, unlike the iron colours
                        // below.
                        _gameBalloonColor = Ixtefen.Utils.ParseColor32(level2Node.InnerText);
                    }
                    else if (level2Name == "gameScoreBgSprite")
                    {
                        _gameScoreBgSpriteFilename = level2Node.InnerText;
                    }
                    else if (level2Name == "gameCoinBgSprite")
                    {
                        _gameCoinBgSpriteFilename = level2Node.InnerText;
                    }
                    else if (level2Name == "gameCoinIconSprite")
                    {
                        _gameCoinIconSpriteFilename = level2Node.InnerText;
                    }
                    else if (level2Name == "gameDamageIconOnSprite")
                    {
                        _gameDamageIconOnSpriteFilename = level2Node.InnerText;
                    }
                    else if (level2Name == "gameDamageIconOffSprite")
                    {
                        _gameDamageIconOffSpriteFilename = level2Node.InnerText;
                    }
                }

            }
            else if (level1Name == "shape")
            {
                foreach (XmlNode level2Node in level1Node.ChildNodes)
                {
                    string level2Name = level2Node.Name;

                    // Only fx and mesh are read inside shape; any other child is ignored.
                    if (level2Name == "fx")
                    {
                        foreach (XmlNode level3Node in level2Node.ChildNodes)
                        {
                            string level3Name = level3Node.Name;

                            if (level3Name == "slashParticle1")
                            {
                                // Slash particle colours also stay Color32 and are all zero when
                                // absent.
                                _slashParticleColor1 = Ixtefen.Utils.ParseColor32(level3Node.InnerText);
                            }
                            else if (level3Name == "slashParticle2")
                            {
                                _slashParticleColor2 = Ixtefen.Utils.ParseColor32(level3Node.InnerText);
                            }
                            else if (level3Name == "ironStarColor")
                            {
                                Color32 cl32 = Ixtefen.Utils.ParseColor32(level3Node.InnerText);
                                // Converted to a 0-1 Color by dividing each channel by 255, so 255
                                // gives 1 and 102 gives 0.4.
                                _ironStarColor = new Color(cl32.r / 255f, cl32.g / 255f, cl32.b / 255f, cl32.a / 255f);
                            }
                            else if (level3Name == "ironEdgeColor")
                            {
                                Color32 cl32 = Ixtefen.Utils.ParseColor32(level3Node.InnerText);
                                _ironEdgeColor = new Color(cl32.r / 255f, cl32.g / 255f, cl32.b / 255f, cl32.a / 255f);
                            }
                            else if (level3Name == "ironObstacleColor")
                            {
                                Color32 cl32 = Ixtefen.Utils.ParseColor32(level3Node.InnerText);
                                _ironObstacleColor = new Color(cl32.r / 255f, cl32.g / 255f, cl32.b / 255f, cl32.a / 255f);
                            }
                            else if (level3Name == "disableShapeShadows")
                            {
                                // Only the exact text 1 sets the flag; an fx block without this
                                // node leaves it false.
                                _disableShapeShadows = level3Node.InnerText == "1";
                            }
                        }
                    }
                    else if (level2Name == "mesh")
                    {
                        // The mesh element's children are passed as one list; if the block
                        // repeats, the last one wins.
                        _meshSettings = new MeshCreatorSettings(level2Node.ChildNodes);
                    }
                }
            } 
        }
    }

    public string id
    {
        get { return _id; }
    }
    
    public string name
    {
        get { return _name; }
    }

    public string shapeTextureFilename
    {
        get { return _shapeTextureFilename; }
    }

    public string gameBgFilename
    {
        get { return _gameBgFilename; }
    }

    public string gameBalloonSpriteFilename
    {
        get { return _gameBalloonSpriteFilename; }
    }

    public string gameBalloonFullSpriteFilename
    {
        get { return _gameBalloonFullSpriteFilename; }
    }

    public string gameBalloonBgSpriteFilename
    {
        get { return _gameBalloonBgSpriteFilename; }
    }

    public Color32 gameBalloonColor
    {
        get { return _gameBalloonColor; }
    }

    public string gameScoreBgSpriteFilename
    {
        get { return _gameScoreBgSpriteFilename; }
    }

    public string gameCoinIconSpriteFilename
    {
        get { return _gameCoinIconSpriteFilename; }
    }

    public string gameCoinBgSpriteFilename
    {
        get { return _gameCoinBgSpriteFilename; }
    }

    public string gameDamageIconOnSpriteFilename
    {
        get { return _gameDamageIconOnSpriteFilename; }
    }

    public string gameDamageIconOffSpriteFilename
    {
        get { return _gameDamageIconOffSpriteFilename; }
    }

    public Color32 slashParticleColor1
    {
        get { return _slashParticleColor1; }
    }

    public Color32 slashParticleColor2
    {
        get { return _slashParticleColor2; }
    }

    public Color? ironStarColor
    { 
        get {  return _ironStarColor;  } 
    }

    public Color? ironEdgeColor
    {
        get { return _ironEdgeColor; }
    }

    public Color? ironObstacleColor
    {
        get { return _ironObstacleColor; }
    }

    public bool disableShapeShadows
    {
        get { return _disableShapeShadows; }
    }

    public MeshCreatorSettings meshSettings
    {
        get { return _meshSettings; }
    }
}
