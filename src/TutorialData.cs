using System.Xml;

/// <summary>
/// One tutorial from the level data: its name (the name the profile records it under when it is
/// completed).
/// </summary>
public class TutorialData
{
    string _name;

    /// <summary>
    /// The name is the "name" attribute; a node without it (a comment, or an element missing the
    /// attribute) leaves the name null, and DataManager skips such an entry.
    /// </summary>
    public TutorialData(XmlNode node)
    {
        if (node.Attributes == null)
            return;

        XmlNode nameAttr = node.Attributes.GetNamedItem("name");
        if (nameAttr != null)
            _name = nameAttr.Value;
    }

    public string name
    {
        get { return _name; }
    }
}
