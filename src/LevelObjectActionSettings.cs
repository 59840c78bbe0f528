using System.Globalization;
using System.Xml;

/// <summary>
/// What an iron edge or obstacle does on its own during play: nothing, blink invisible, or burn.
/// The mode switches on and off every modeInterval seconds after modeDelay, starting on when
/// isModeOn is set.
/// </summary>
[System.Serializable]
public class LevelObjectActionSettings
{
	public enum ActionMode
	{
		None = 0,
		Invisible = 1,
		Fire = 2
	}

	public ActionMode actionMode;
	public float modeInterval;
	public float modeDelay;
	public bool isModeOn;

	public LevelObjectActionSettings(){}

	/// <summary>
	/// "m" is the mode as its integer, cast without a check; "i" and "d" the interval and delay;
	/// only the exact text "1" in "on" turns the mode on at start.
	/// </summary>
	public LevelObjectActionSettings(XmlNodeList xmlNodes)
	{
		foreach (XmlNode xmlNode in xmlNodes)
		{
			switch (xmlNode.Name)
			{
				case "m":
					actionMode = (ActionMode)int.Parse(xmlNode.InnerText);
					break;
				case "i":
					modeInterval = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "d":
					modeDelay = float.Parse(xmlNode.InnerText, CultureInfo.InvariantCulture);
					break;
				case "on":
					isModeOn = xmlNode.InnerText == "1";
					break;
			}
		}
	}

	#region Serialize
	/// <summary>
	/// One "as" element: the readers pass its child nodes to the constructor. Only the mode is
	/// always written; the rest only when set, and read back as defaults otherwise.
	/// </summary>
	public string GetXMLString(bool forLevelEditor)
	{
		string xmlString = "<as>";
		xmlString += "<m>" + (int)actionMode + "</m>";
		if (modeInterval > 0)
			xmlString += "<i>" + modeInterval.ToString(CultureInfo.InvariantCulture) + "</i>";
		if (modeDelay > 0)
			xmlString += "<d>" + modeDelay.ToString(CultureInfo.InvariantCulture) + "</d>";
		if (isModeOn)
			xmlString += "<on>1</on>";
		xmlString += "</as>";
		return xmlString;
	}
	#endregion

	public LevelObjectActionSettings Clone()
	{
		LevelObjectActionSettings settings = new LevelObjectActionSettings();
		settings.actionMode = actionMode;
		settings.modeInterval = modeInterval;
		settings.modeDelay = modeDelay;
		settings.isModeOn = isModeOn;
		return settings;
	}
}
