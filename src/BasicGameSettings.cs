/*
 * Holds tuning values read once from a list of XML elements. The constructor switches on each
 * element's name and parses its text into a private field. Read-only properties and two per-type
 * lookup methods then return those fields. Nothing changes a value after construction, so an
 * element missing from the list leaves its field at the initializer value.
 */
using UnityEngine;
using System.Xml;
using System.Globalization;

public class BasicGameSettings
{
    /// <summary>
    /// Each initializer is the value kept when its element is absent, and every scalar here starts
    /// at zero.
    /// </summary>
    private int _comboUnlockLevel = 0;
    private float _comboMinSlicePercent = 0;
    private float _comboTimeOutInSeconds = 0;
    private float _powerComboTimeOutInSeconds = 0;
    private int _powerComboMinSlashCount = 0;

    /// <summary>
    /// These arrays stay null until the matching element is read, and a lookup on a null array
    /// throws NullReferenceException.
    /// </summary>
    private float[] _defaultObstacleSpeeds;
    private float[] _defaultObstacleRotationSpeeds;

    /// <summary>
    /// This count defaults to 1, unlike the other counts.
    /// </summary>
    private int _damageCountForGameOver = 1;

    private float _interstitialNeededTimeToFirstShow = 0;
    private float _interstitialNeededTimeToSecondShow = 0;
    
    private int _askForNotificationRegisterAfterGameCount = 0;
    private int _askForStoreReviewAfterGameCount = 0;

    /// <summary>
    /// Matches on element name. Unknown names are ignored, and a repeated name keeps its last
    /// value. int.Parse and float.Parse throw on non-numeric text; decimals take a point whatever the
    /// device's culture.
    /// </summary>
    public BasicGameSettings(XmlNodeList nodeList)
    {
        // Only the list's own nodes are visited; elements nested inside a matched node become part
        // of its InnerText and are not matched by name.
        foreach(XmlNode basicGameSetting in nodeList)
        {
            // The comparison is exact and case-sensitive, so an element named "ComboUnlockLevel"
            // falls through and is ignored.
            switch(basicGameSetting.Name)
            {
                case "comboUnlockLevel":
                    _comboUnlockLevel = int.Parse(basicGameSetting.InnerText);
                    break;
                case "comboMinSlicePercent":
                    _comboMinSlicePercent = float.Parse(basicGameSetting.InnerText, CultureInfo.InvariantCulture);
                    break;
                case "comboTimeOutInSeconds":
                    _comboTimeOutInSeconds = float.Parse(basicGameSetting.InnerText, CultureInfo.InvariantCulture);
                    break;
                case "powerComboTimeOutInSeconds":
                    _powerComboTimeOutInSeconds = float.Parse(basicGameSetting.InnerText, CultureInfo.InvariantCulture);
                    break;
                // The XML label here is comboPowerSlashMinSlashCount while the field and property
                // say powerComboMinSlashCount, so a rename on either side must keep this string
                // matching the data.
                case "comboPowerSlashMinSlashCount":
                    _powerComboMinSlashCount = int.Parse(basicGameSetting.InnerText);
                    break;
                case "damageCountForGameOver":
                    _damageCountForGameOver = int.Parse(basicGameSetting.InnerText);
                    break;
                // The whole comma-style list is converted by Ixtefen.Utils, with one entry per
                // obstacle type in type order.
                case "obstacleSpeed":
                    _defaultObstacleSpeeds = Ixtefen.Utils.ConvertToFloatArray(basicGameSetting.InnerText);
                    break;
                case "obstacleRotationSpeed":
                    _defaultObstacleRotationSpeeds = Ixtefen.Utils.ConvertToFloatArray(basicGameSetting.InnerText);
                    break;
                case "interstitialTimeToFirstShow":
                    _interstitialNeededTimeToFirstShow = float.Parse(basicGameSetting.InnerText, CultureInfo.InvariantCulture);
                    break;
                case "interstitialTimeToSecondShow":
                    _interstitialNeededTimeToSecondShow = float.Parse(basicGameSetting.InnerText, CultureInfo.InvariantCulture);
                    break;
                case "askForNotificationRegisterAfterGameCount":
                    _askForNotificationRegisterAfterGameCount = int.Parse(basicGameSetting.InnerText);
                    break;
                case "askForStoreReviewAfterGameCount":
                    _askForStoreReviewAfterGameCount = int.Parse(basicGameSetting.InnerText);
                    break;
            }
        }
    }

    public int comboUnlockLevel
    {
        get { return _comboUnlockLevel; }
    }

    public float comboMinSlicePercent
    {
        get { return _comboMinSlicePercent; }
    }

    public float comboTimeOutInSeconds
    {
        get { return _comboTimeOutInSeconds; }
    }

    public float powerComboTimeOutInSeconds
    {
        get { return _powerComboTimeOutInSeconds; }
    }

    public int powerComboMinSlashCount
    {
        get { return _powerComboMinSlashCount; }
    }

    public int damageCountForGameOver
    {
        get { return _damageCountForGameOver; }
    }

    /// <summary>
    /// Enum values are read as 1-based: the type whose underlying value is 1 reads index 0, and
    /// value 3 reads index 2, the third list entry. Value 0, or a value above the list length,
    /// throws IndexOutOfRangeException.
    /// </summary>
    public float DefaultObstacleSpeed(Obstacle.ObstacleType type)
    {
        return _defaultObstacleSpeeds[(int)type - 1];
    }

    /// <summary>
    /// This uses the same 1-based mapping as DefaultObstacleSpeed, so both lists need one entry per
    /// type in the same order.
    /// </summary>
    public float DefaultObstacleRotationSpeed(Obstacle.ObstacleType type)
    {
        return _defaultObstacleRotationSpeeds[(int)type - 1];
    }

    public float interstitialNeededTimeToFirstShow
    {
        get { return _interstitialNeededTimeToFirstShow; }
    }

    public float interstitialNeededTimeToSecondShow
    {
        get { return _interstitialNeededTimeToSecondShow; }
    }

    public int askForNotificationRegisterAfterGameCount
    {
        get { return _askForNotificationRegisterAfterGameCount; }
    }

    public int askForStoreReviewAfterGameCount
    {
        get { return _askForStoreReviewAfterGameCount; }
    }
}
