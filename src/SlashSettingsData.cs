/*
 * Reads one slash style from an XML element: an id attribute plus name, trail particle file and
 * two colour lists, each of which can be the word random instead. The parsed values are exposed
 * read-only, and SlashData uses them for asset loading and colour picks.
 */
using UnityEngine;
using System.Xml;

public class SlashSettingsData
{
    string _id;
    string _name;
    
    string _trailParticleFilename;
    
    Color[] _trailColors;
    bool _randomTrailColor;

    Color[] _rayColors;
    bool _randomRayColor;

    public SlashSettingsData(XmlNode xmlNode)
    {
        // A null node leaves every field null or false.
        if(xmlNode == null)
            return;

        // The element must carry an id attribute, since GetNamedItem returns null otherwise.
        _id = xmlNode.Attributes.GetNamedItem("id").Value;

        foreach (XmlNode level1Node in xmlNode.ChildNodes)
        {
            string level1Name = level1Node.Name;

            if (level1Name == "name")
            {
                _name = level1Node.InnerText;
            }
            else if (level1Name == "trailParticle")
            {
                _trailParticleFilename = level1Node.InnerText;
            }
            else if (level1Name == "trailColors")
            {
                // InnerText joins all descendant text, so only an element whose whole text is
                // random switches to random colours; otherwise each child is parsed as one colour.
                if (level1Node.InnerText == "random")
                {
                    _randomTrailColor = true;
                }
                else
                {
                    XmlNodeList colorNodes = level1Node.ChildNodes;
                    int trailsCount = colorNodes.Count;
                    // An element without children leaves the array null, which PickColor treats as
                    // white.
                    if (trailsCount > 0)
                    {
                        _trailColors = new Color[trailsCount];
                        for (int i = 0; i < trailsCount; i++)
                        {
                            Color32 cl32 = Ixtefen.Utils.ParseColor32(colorNodes[i].InnerText);
                            // Channels go from 0-255 to 0-1: 255 becomes 1 and 51 becomes 0.2.
                            _trailColors[i] = new Color(cl32.r / 255f, cl32.g / 255f, cl32.b / 255f, cl32.a / 255f);
                        }
                    }
                }
            }
            else if (level1Name == "rayColor")
            {
                // Same rules as trailColors, read from the element named rayColor.
                if (level1Node.InnerText == "random")
                {
                    _randomRayColor = true;
                }
                else
                {
                    XmlNodeList colorNodes = level1Node.ChildNodes;
                    int raysCount = colorNodes.Count;
                    if (raysCount > 0)
                    {
                        _rayColors = new Color[raysCount];
                        for (int i = 0; i < raysCount; i++)
                        {
                            Color32 cl32 = Ixtefen.Utils.ParseColor32(colorNodes[i].InnerText);
                            _rayColors[i] = new Color(cl32.r / 255f, cl32.g / 255f, cl32.b / 255f, cl32.a / 255f);
                        }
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

    public string trailParticleFilename
    {
        get { return _trailParticleFilename; }
    }

    public Color[] trailColors
    {
        get { return _trailColors; }
    }

    public bool randomTrailColor
    {
        get { return _randomTrailColor; }
    }

    public Color[] rayColors
    {
        get { return _rayColors; }
    }

    public bool randomRayColor
    {
        get { return _randomRayColor; }
    }
}
