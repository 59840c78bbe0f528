/*
 * Describes a decal by name and texture file names, filled either directly or from child XML
 * elements matched by name.
 */
using UnityEngine;
using System.Xml;

[System.Serializable]
public class DecalData
{
    public string name;
    public string textureFilename;
    public string normalFilename;
    /// <summary>
    /// Neither constructor sets size, so it stays (0, 0) until assigned.
    /// </summary>
    public Vector2 size;

    /// <summary>
    /// This constructor leaves normalFilename null.
    /// </summary>
    public DecalData(string aName, string aFilename)
    {
        name = aName;
        textureFilename = aFilename;
    }
    /// <summary>
    /// Only elements named name, tex and nor are read; any field whose element is absent stays
    /// null.
    /// </summary>
    public DecalData(XmlNodeList xmlNodes)
    {
        foreach (XmlNode decalDatum in xmlNodes)
        {
            switch (decalDatum.Name)
            {
                case "name":
                    name = decalDatum.InnerText;
                    break;
                case "tex":
                    textureFilename = decalDatum.InnerText;
                    break;
                case "nor":
                    normalFilename = decalDatum.InnerText;
                    break;
            }
        }
    }
}
