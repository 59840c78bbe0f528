using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// A star on a shape: its kind, how its start direction is chosen (any angle, a range from
/// angleStart over angle degrees, or exactly angle), whether it starts changing, and its scale.
/// </summary>
[System.Serializable]
public class LevelStarData : LevelObjectData
{
	public Star.StarType type = Star.StarType.Standard;
	public Star.StarAngleType angleType;
	public float angle;
	public float angleStart;
	public bool changing;
	public float scale = 1;

	public LevelStarData(){}

	/// <summary>
	/// "a1" is read into angle and "a2" into angleStart, as for electric pods. Only the exact text
	/// "1" in "ch" counts as changing.
	/// </summary>
	public LevelStarData(XmlNodeList xmlNodes): base(xmlNodes)
	{
		foreach (XmlNode xmlNode in xmlNodes)
		{
			switch (xmlNode.Name)
			{
				case "t":
					type = (Star.StarType)int.Parse(xmlNode.InnerText);
					break;
				case "at":
					angleType = (Star.StarAngleType)int.Parse(xmlNode.InnerText);
					break;
				case "a1":
					angle = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "a2":
					angleStart = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "ch":
					changing = xmlNode.InnerText == "1";
					break;
				case "s":
					scale = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
			}
		}
	}

	#region Serialize
	public string GetXMLString(Vector2 origin, bool forLevelEditor)
	{
		string xmlString = "<str>";
		xmlString += GetXMLString(origin, false, forLevelEditor);
		xmlString += "<t>" + (int)type + "</t>";
		if (angleType != Star.StarAngleType.Random)
		{
			xmlString += "<at>" + (int)angleType + "</at>";
			xmlString += "<a1>" + angle.ToString(CultureInfo.InvariantCulture) + "</a1>";
			// The start of the range is only used by Range.
			if (angleType == Star.StarAngleType.Range)
				xmlString += "<a2>" + angleStart.ToString(CultureInfo.InvariantCulture) + "</a2>";
		}
		if (changing)
			xmlString += "<ch>1</ch>";
		if (scale != 1)
			xmlString += "<s>" + scale.ToString(CultureInfo.InvariantCulture) + "</s>";
		xmlString += "</str>";
		return xmlString;
	}
	#endregion

	public new LevelStarData Clone()
	{
		LevelStarData starData = new LevelStarData();
		starData.name = _name;
		starData.position = _position;
		starData.unbinded = _unbinded;
		if (_pathData != null)
			starData.pathData = _pathData.Clone();

		starData.type = type;
		starData.angleType = angleType;
		starData.angle = angle;
		starData.angleStart = angleStart;
		starData.changing = changing;
		starData.scale = scale;
		return starData;
	}
}
