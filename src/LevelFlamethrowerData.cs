/*
 * Holds a flamethrower's level settings (size, angle, rotate type and flame timing) on top of the
 * shared level-object data. An instance comes from the field-by-field constructor, from a list of
 * XML child nodes, or from Clone. GetXMLString writes an <ft> element whose tags match those the
 * XML constructor reads, so a saved object loads back with equal values.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;

[System.Serializable]
public class LevelFlamethrowerData : LevelObjectData
{
	/// <summary>
	/// 1.5 remains only when a node list has no &lt;s&gt;; GetXMLString always writes &lt;s&gt;, so
	/// saved data sets it.
	/// </summary>
	public float size = 1.5f;
	public float angle;
	public MoveableRotateType rotateType;
	
	public bool flameOn;
	public float flameDelay;
	public float flameDurationOn;
	public float flameDurationOff;
	
	public LevelFlamethrowerData()
	{
	}
	
	public LevelFlamethrowerData(string name, Vector2 aPosition, MoveableRotateType aRotateType, float aSize, float anAngle, 
		bool aFlameOn, float aFlameDelay, float aFlameDurationOn, float aFlameDurationOff, bool unbinded)
		:base(name, aPosition)
	{
		size = aSize;
		angle = anAngle;
		rotateType = aRotateType;
		flameOn = aFlameOn;
		flameDelay = aFlameDelay;
		flameDurationOn = aFlameDurationOn;
		flameDurationOff = aFlameDurationOff;
		
		_unbinded = unbinded;
	}
	
	public LevelFlamethrowerData(XmlNodeList xmlNodes)
		:base(xmlNodes)
	{
		foreach(XmlNode node in xmlNodes)
		{
			// The same node list has already gone to the base constructor; names not matched here
			// are skipped.
			switch(node.Name)
			{
			case "s":
				size = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
				break;
			case "a":
				angle = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
				break;
			case "rt":
				rotateType = (MoveableRotateType)int.Parse(node.InnerText);
				break;
			case "fon":
				// Only the exact text "1", as written by GetXMLString, sets the flag; any other
				// text leaves it false.
				flameOn = node.InnerText == "1";
				break;
			case "fd":
				flameDelay = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
				break;
			case "fdon":
				flameDurationOn = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
				break;
			case "fdoff":
				flameDurationOff = float.Parse(node.InnerText, CultureInfo.InvariantCulture);
				break;
			}
		}
	}
	
	/// <summary>
	/// Optional elements are written only when positive or set, and the XML constructor leaves
	/// absent ones at their field defaults. Both sides write and read floats with a decimal point,
	/// whatever the culture.
	/// </summary>
	public string GetXMLString(Vector2 origin, bool forLevelEditor)
	{
		string res = "<ft>";
		// Base fields come first inside <ft>, produced by the three-argument overload.
		res += GetXMLString(origin, false, forLevelEditor);
		res += "<s>" + size.ToString(CultureInfo.InvariantCulture) + "</s>";
		if(angle != 0)
			res += "<a>" + angle.ToString(CultureInfo.InvariantCulture) + "</a>";
		if(rotateType != 0)
			res += "<rt>" + (int)rotateType + "</rt>";
		if(flameOn)
			res += "<fon>1</fon>";
		// A negative delay such as -1 is not written and so reloads as 0.
		if(flameDelay > 0)
			res += "<fd>" + flameDelay.ToString(CultureInfo.InvariantCulture) + "</fd>";
		if(flameDurationOn > 0)
			res += "<fdon>" + flameDurationOn.ToString(CultureInfo.InvariantCulture) + "</fdon>";
		if(flameDurationOff > 0)
			res += "<fdoff>" + flameDurationOff.ToString(CultureInfo.InvariantCulture) + "</fdoff>";
		res += "</ft>";
		return res;
	}
	
	public LevelFlamethrowerData Clone()
	{
		LevelFlamethrowerData newData = new LevelFlamethrowerData();
		
		newData.name = _name;
		newData.position = _position;
		newData.unbinded = _unbinded;
		// The copy gets its own path from _pathData.Clone() instead of sharing the reference; a
		// null path stays null.
		if(_pathData != null)
			newData.pathData = _pathData.Clone();
		
		newData.size = size;
		newData.angle = angle;
		newData.rotateType = rotateType;
		newData.flameOn = flameOn;
		newData.flameDelay = flameDelay;
		newData.flameDurationOn = flameDurationOn;
		newData.flameDurationOff = flameDurationOff;
		
		return newData;
	}
}
