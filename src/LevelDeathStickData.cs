using System.Xml;
using UnityEngine;

/// <summary>
/// A death stick in a formation: where it stands and the path it follows.
/// It holds only the shared object tags ("p", "path", "ub").
/// </summary>
[System.Serializable]
public class LevelDeathStickData : LevelObjectData
{
	public LevelDeathStickData(){}

	public LevelDeathStickData(XmlNodeList xmlNodes): base(xmlNodes){}

	#region Serialize
	public string GetXMLString(Vector2 origin, bool forLevelEditor)
	{
		return "<ds>" + GetXMLString(origin, false, forLevelEditor) + "</ds>";
	}
	#endregion

	public new LevelDeathStickData Clone()
	{
		LevelDeathStickData deathStickData = new LevelDeathStickData();
		deathStickData.name = _name;
		deathStickData.position = _position;
		deathStickData.unbinded = _unbinded;
		if (_pathData != null)
			deathStickData.pathData = _pathData.Clone();
		return deathStickData;
	}
}
