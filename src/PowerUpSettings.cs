using System.Globalization;
using System.Xml;

/// <summary>
/// Power-up tuning read from the settings XML: how long the buddha power-up lasts and how many
/// shields the player can hold.
/// </summary>
public class PowerUpSettings
{
    float _buddhaDuration;
    int _maxShieldCount;

    /// <summary>
    /// Unknown elements are ignored and missing ones leave 0; Parse throws on malformed text.
    /// </summary>
    public PowerUpSettings(XmlNodeList nodeList)
    {
        foreach (XmlNode node in nodeList)
        {
            switch (node.Name)
            {
                case "buddhaDuration":
                    _buddhaDuration = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
                    break;
                case "maxShieldCount":
                    _maxShieldCount = int.Parse(node.InnerText);
                    break;
            }
        }
    }

    public float buddhaDuration
    {
        get { return _buddhaDuration; }
    }

    public int maxShieldCount
    {
        get { return _maxShieldCount; }
    }
}
