using System.Xml;
using UnityEngine;

/// <summary>
/// A dragon in a formation: where it starts and the path it follows.
/// It holds only the shared object tags ("p", "path", "ub").
/// </summary>
[System.Serializable]
public class LevelDragonData : LevelObjectData
{
	public LevelDragonData(){}

	public LevelDragonData(XmlNodeList xmlNodes): base(xmlNodes){}

	#region Serialize
	public string GetXMLString(Vector2 origin, bool forLevelEditor)
	{
		return "<drg>" + GetXMLString(origin, false, forLevelEditor) + "</drg>";
	}
	#endregion

	public new LevelDragonData Clone()
	{
		LevelDragonData dragonData = new LevelDragonData();
		dragonData.name = _name;
		dragonData.position = _position;
		dragonData.unbinded = _unbinded;
		if (_pathData != null)
			dragonData.pathData = _pathData.Clone();
		return dragonData;
	}
}
