/*
 * Serializable record linking a name and popup type to a content GameObject.
 */
using UnityEngine;

/// <summary>
/// Lets Unity save these public fields and show them in the Inspector.
/// </summary>
[System.Serializable]
public class PopupControllerItem
{
   	public string name;
   	public Popup.PopupType type;
   	public GameObject content;
}
