/*
 * Reads one virtual good's store entry from an XML element: an id attribute plus name,
 * description, thumbnail path, cost and required level, all exposed read-only.
 */
using System.Xml;
using UnityEngine;

public class VGoodSettingsData
{
    #region Private Fields
    private string _id;
    private string _name;
    private string _desc;
    private string _storeThumbPath;
    private int _cost;
    private int _reqLevel;
    #endregion
    #region Constructors
    public VGoodSettingsData(XmlNode node)
    {
        // A null node leaves the strings null and both numbers 0.
        if (node == null)
            return;

        XmlAttributeCollection attr = node.Attributes;
        // Non-element nodes have no attribute collection, so _id stays null for them.
        if (attr != null)
            _id = attr.GetNamedItem("id").Value;

        foreach (XmlNode childNode in node.ChildNodes)
        {
            string name = childNode.Name;
            if (name == "name")
            {
                _name = childNode.InnerText;
            }
            else if (name == "desc")
            {
                _desc = childNode.InnerText;
            }
            else if (name == "storeThumb")
            {
                _storeThumbPath = childNode.InnerText;
            }
            else if (name == "cost")
            {
                // TryParse writes 0 when the text is not an integer, so a cost of abc reads as 0
                // instead of throwing.
                int.TryParse(childNode.InnerText, out _cost);
            }
            else if (name == "reqLevel")
            {
                // Same rule: an unreadable level requirement becomes 0.
                int.TryParse(childNode.InnerText, out _reqLevel);
            }
        }
    }
    #endregion
    #region Properties
    public string id
    {
        get { return _id; }
    }
    public string name
    {
        get { return _name; }
    }
    public string desc
    {
        get { return _desc; }
    }
    public string storeThumbPath
    {
        get { return _storeThumbPath; }
    }
    public int cost
    {
        get { return _cost; }
    }
    public int reqLevel
    {
        get { return _reqLevel; }
    }
    #endregion
}
