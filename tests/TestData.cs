using System;
using System.IO;
using System.Reflection;
using System.Xml;
using UnityEngine;

/// <summary>
/// Test-side stand-in for the game data the encrypted load would give (the data stays
/// behind its key). Tests parse small XML of their own with the game's settings classes and put
/// the objects into DataManager's private fields, as LoadGameSettings and LoadMainLevels would.
/// </summary>
public static class TestData
{
    /// <summary>
    /// The child nodes of the given XML fragment, as the settings constructors take them.
    /// </summary>
    public static XmlNodeList Xml(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml("<root>" + xml + "</root>");
        return doc.DocumentElement.ChildNodes;
    }

    /// <summary>
    /// Sets a private field of DataManager: a static one (e.g. "_instance") on the class, an
    /// instance one (e.g. "_storeSettings") on DataManager.Instance.
    /// </summary>
    public static void SetDataManagerField(string fieldName, object value)
    {
        FieldInfo field = typeof(DataManager).GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
        field.SetValue(field.IsStatic ? null : DataManager.Instance, value);
    }

    /// <summary>
    /// Drops a lazily built manager's instance (its private static "_instance"), so the next use
    /// builds it again from what DataManager holds now.
    /// </summary>
    public static void ResetSingleton(Type managerType)
    {
        managerType.GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>
    /// Points the persistent data folder at a new empty folder and returns its path.
    /// </summary>
    public static string NewPersistentFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "iSlashTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Application.SetPersistentDataPath(folder);
        return folder;
    }
}
