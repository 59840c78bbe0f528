using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// An obstacle on a shape: its kind, its outline (points relative to its position), its angle and
/// rotation, and what it does on its own (blink or burn).
/// </summary>
[System.Serializable]
public class LevelObstacleData : LevelObjectData
{
	public Obstacle.ObstacleType type = Obstacle.ObstacleType.Iron;
	public List<Vector3> points = new List<Vector3>();
	public float angle;
	public MoveableRotateType rotateType;
	public LevelObjectActionSettings actionSettings;

	public LevelObstacleData(){}

	/// <summary>
	/// "ps" is a flat list of x,y pairs; a count that is not even makes i+1 run past the end and
	/// throw. "as" holds the action settings; without it they stay null.
	/// </summary>
	public LevelObstacleData(XmlNodeList xmlNodes): base(xmlNodes)
	{
		foreach (XmlNode xmlNode in xmlNodes)
		{
			switch (xmlNode.Name)
			{
				case "t":
					type = (Obstacle.ObstacleType)int.Parse(xmlNode.InnerText);
					break;
				case "ps":
					string content = xmlNode.InnerText;
					if (!string.IsNullOrEmpty(content))
					{
						string[] pointsDataString = content.Split(new char[]{','});
						for (int i = 0; i < pointsDataString.Length; i+=2)
						{
							points.Add(new Vector3(float.Parse(pointsDataString[i], CultureInfo.InvariantCulture), float.Parse(pointsDataString[i+1], CultureInfo.InvariantCulture), 0));
						}
					}
					break;
				case "a":
					angle = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "rt":
					rotateType = (MoveableRotateType)int.Parse(xmlNode.InnerText);
					break;
				case "as":
					actionSettings = new LevelObjectActionSettings(xmlNode.ChildNodes);
					break;
			}
		}
	}

	#region Serialize
	public string GetXMLString(Vector2 origin, bool forLevelEditor)
	{
		string xmlString = "<ob>";
		xmlString += GetXMLString(origin, false, forLevelEditor);
		xmlString += "<t>" + (int)type + "</t>";
		// The outline is relative to the obstacle's own position, so origin does not apply to it.
		if (points.Count > 0)
		{
			xmlString += "<ps>";
			for (int i = 0; i < points.Count; i++)
			{
				if (i > 0)
					xmlString += ",";
				xmlString += points[i].x.ToString(CultureInfo.InvariantCulture) + "," + points[i].y.ToString(CultureInfo.InvariantCulture);
			}
			xmlString += "</ps>";
		}
		if (angle != 0)
			xmlString += "<a>" + angle.ToString(CultureInfo.InvariantCulture) + "</a>";
		if (rotateType != 0)
			xmlString += "<rt>" + (int)rotateType + "</rt>";
		if (actionSettings != null && actionSettings.actionMode != LevelObjectActionSettings.ActionMode.None)
			xmlString += actionSettings.GetXMLString(forLevelEditor);
		xmlString += "</ob>";
		return xmlString;
	}
	#endregion

	public new LevelObstacleData Clone()
	{
		LevelObstacleData obstacleData = new LevelObstacleData();
		obstacleData.name = _name;
		obstacleData.position = _position;
		obstacleData.unbinded = _unbinded;
		if (_pathData != null)
			obstacleData.pathData = _pathData.Clone();

		obstacleData.type = type;
		obstacleData.points = new List<Vector3>(points);
		obstacleData.angle = angle;
		obstacleData.rotateType = rotateType;
		if (actionSettings != null)
			obstacleData.actionSettings = actionSettings.Clone();
		return obstacleData;
	}
}
