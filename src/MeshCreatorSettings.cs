using System.Globalization;
using System.Xml;

/// <summary>
/// The profile of a shape's extruded mesh, from the top down: the upper part (its height and how
/// far its top is inset from the outline), the bevel under it, the base, and the bevel of the
/// corners. Read from a theme's "mesh" element or set on an obstacle in the inspector.
/// </summary>
[System.Serializable]
public class MeshCreatorSettings
{
	public float upperHeight;
	public float upperInset;
	public float bevelHeight;
	public float baseHeight;
	public float cornerBevel;

	public MeshCreatorSettings(){}

	/// <summary>
	/// Elements are named after the fields. Unknown names are ignored and an absent one keeps 0.
	/// float.Parse takes a decimal point whatever the culture and throws on malformed text.
	/// </summary>
	public MeshCreatorSettings(XmlNodeList nodeList)
	{
		foreach (XmlNode node in nodeList)
		{
			switch (node.Name)
			{
				case "upperHeight":
					upperHeight = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
					break;
				case "upperInset":
					upperInset = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
					break;
				case "bevelHeight":
					bevelHeight = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
					break;
				case "baseHeight":
					baseHeight = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
					break;
				case "cornerBevel":
					cornerBevel = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
					break;
			}
		}
	}
}
