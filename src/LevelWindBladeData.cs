/*
 * Holds a wind blade's settings and carries them to and from level XML. The XML constructor lets
 * the base constructor take the nodes first, then reads "l", "a", "bc" and "rt". GetXMLString
 * writes them back inside "wnd". Clone copies every field.
 */
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// A wind blade on a shape: the length of its blades, its angle, how many blades it has and how it
/// turns.
/// </summary>
[System.Serializable]
public class LevelWindBladeData : LevelObjectData
{
	public float length = 1;
	public float angle;
	public int bladeCount = 5;
	public MoveableRotateType rotateType;

	public LevelWindBladeData(){}

	public LevelWindBladeData(XmlNodeList xmlNodes): base(xmlNodes)
	{
		foreach (XmlNode xmlNode in xmlNodes)
		{
			switch (xmlNode.Name)
			{
				case "l":
					// Unknown element names are skipped, and an absent element keeps its default:
					// length 1, bladeCount 5.
					length = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "a":
					angle = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "bc":
					bladeCount = int.Parse(xmlNode.InnerText);
					break;
				case "rt":
					rotateType = (MoveableRotateType)int.Parse(xmlNode.InnerText);
					break;
			}
		}
	}

	#region Serialize
	public string GetXMLString(Vector2 origin, bool forLevelEditor)
	{
		string xmlString = "<wnd>";
		xmlString += GetXMLString(origin, false, forLevelEditor);
		xmlString += "<l>" + length.ToString(CultureInfo.InvariantCulture) + "</l>";
		// Angle and rotateType are left out when 0, which reading gives back as their defaults.
		// For angle 0 and rotateType 0, this writes "<l>1</l><bc>5</bc>".
		if (angle != 0)
			xmlString += "<a>" + angle.ToString(CultureInfo.InvariantCulture) + "</a>";
		xmlString += "<bc>" + bladeCount + "</bc>";
		if (rotateType != 0)
			xmlString += "<rt>" + (int)rotateType + "</rt>";
		xmlString += "</wnd>";
		return xmlString;
	}
	#endregion

	public new LevelWindBladeData Clone()
	{
		LevelWindBladeData windBladeData = new LevelWindBladeData();
		windBladeData.name = _name;
		windBladeData.position = _position;
		windBladeData.unbinded = _unbinded;
		// The path is cloned so the copy's points can change apart from this object's points.
		if (_pathData != null)
			windBladeData.pathData = _pathData.Clone();

		windBladeData.length = length;
		windBladeData.angle = angle;
		windBladeData.bladeCount = bladeCount;
		windBladeData.rotateType = rotateType;
		return windBladeData;
	}
}
