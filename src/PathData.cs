using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// The path a level object follows: its points (in the same space as the object's position), where
/// on the path the object starts (0..1), whether it starts in reverse and whether the points are
/// joined by a spline instead of straight lines.
/// </summary>
[System.Serializable]
public class PathData
{
	public List<Vector3> points = new List<Vector3>();
	public float positionOnPath;
	public bool reverseDir;
	public bool spline;

	public PathData(){}

	/// <summary>
	/// "ps" is a flat list of x,y pairs; "pop" the start position on the path; "rd" and "spl" are
	/// flags: their presence alone sets true.
	/// </summary>
	public PathData(XmlNodeList xmlNodes){
		foreach(XmlNode xmlNode in xmlNodes){
			switch (xmlNode.Name){
				case "ps":
					string content = xmlNode.InnerText;
					if (!string.IsNullOrEmpty(content)){
						string[] pointsDataString = content.Split(new char[]{','});
						for (int i = 0; i < pointsDataString.Length; i+=2) {
							points.Add(new Vector3(float.Parse(pointsDataString[i], CultureInfo.InvariantCulture), float.Parse(pointsDataString[i+1], CultureInfo.InvariantCulture), 0));
						}
					}
					break;
				case "pop":
					positionOnPath = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "rd":
					reverseDir = true;
					break;
				case "spl":
					spline = true;
					break;
			}
		}
	}

	/// <summary>
	/// Adds the offset in place to every point, as LevelBoundaryShapeData does with its points.
	/// </summary>
	public void UpdatePointsByPosition(Vector2 position){
		for (int i = 0; i < points.Count; i++) {
			Vector3 point = points[i];
			point.x += position.x;
			point.y += position.y;
			points[i] = point;
		}
	}

	#region Serialize
	/// <summary>
	/// Points are written relative to origin, like the object's own position.
	/// </summary>
	public string GetXMLString(Vector2 origin, bool forLevelEditor){
		string xmlString = "<path>";

		xmlString += "<ps>";
		for (int i = 0; i < points.Count; i++) {
			if (i > 0)
				xmlString += ",";
			xmlString += (points[i].x - origin.x).ToString(CultureInfo.InvariantCulture) + "," + (points[i].y - origin.y).ToString(CultureInfo.InvariantCulture);
		}
		xmlString += "</ps>";

		if (positionOnPath > 0)
			xmlString += "<pop>" + positionOnPath.ToString(CultureInfo.InvariantCulture) + "</pop>";
		if (reverseDir)
			xmlString += "<rd />";
		if (spline)
			xmlString += "<spl />";

		xmlString += "</path>";

		return xmlString;
	}
	#endregion

	public PathData Clone(){
		PathData pathData = new PathData();
		pathData.points = new List<Vector3>(points);
		pathData.positionOnPath = positionOnPath;
		pathData.reverseDir = reverseDir;
		pathData.spline = spline;
		return pathData;
	}
}
