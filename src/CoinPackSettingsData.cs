using System.Xml;
using UnityEngine;

/// <summary>
/// A coin pack sold through in-app purchase, read from one XML node: its product id, name, coin
/// amount, store thumbnail and badge.
/// </summary>
public class CoinPackSettingsData
{
    private string _id;
    private string _name;
    private int _coinAmount;
    private string _spritePath;
    private string _badgeText;
    private Color _badgeColor = Color.white;

    public CoinPackSettingsData(XmlNode node)
    {
        if (node == null)
            return;

        XmlAttributeCollection attr = node.Attributes;
        if (attr != null)
            _id = attr.GetNamedItem("id").Value;

        foreach (XmlNode childNode in node.ChildNodes)
        {
            string name = childNode.Name;
            if (name == "name")
            {
                _name = childNode.InnerText;
            }
            else if (name == "coinAmount")
            {
                // A malformed amount becomes 0, and a pack of 0 coins grants nothing.
                int.TryParse(childNode.InnerText, out _coinAmount);
            }
            else if (name == "storeThumb")
            {
                _spritePath = childNode.InnerText;
            }
            else if (name == "badgeText")
            {
                _badgeText = childNode.InnerText;
            }
            else if (name == "badgeColor")
            {
                _badgeColor = Ixtefen.Utils.ParseColor32(childNode.InnerText);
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

    public int coinAmout
    {
        get { return _coinAmount; }
    }

    public string spritePath
    {
        get { return _spritePath; }
    }

    public string badgeText
    {
        get { return _badgeText; }
    }

    public Color badgeColor
    {
        get { return _badgeColor; }
    }
}
