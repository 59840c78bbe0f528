using System.Xml;
using UnityEngine;

/// <summary>
/// A death ring in a formation: where it stands and the path it follows.
/// It holds only the shared object tags ("p", "path", "ub").
/// </summary>
[System.Serializable]
public class LevelDeathRingData : LevelObjectData
{
	public LevelDeathRingData(){}

	public LevelDeathRingData(XmlNodeList xmlNodes): base(xmlNodes){}

	#region Serialize
	public string GetXMLString(Vector2 origin, bool forLevelEditor)
	{
		return "<dr>" + GetXMLString(origin, false, forLevelEditor) + "</dr>";
	}
	#endregion

	public new LevelDeathRingData Clone()
	{
		LevelDeathRingData deathRingData = new LevelDeathRingData();
		deathRingData.name = _name;
		deathRingData.position = _position;
		deathRingData.unbinded = _unbinded;
		if (_pathData != null)
			deathRingData.pathData = _pathData.Clone();
		return deathRingData;
	}
}
