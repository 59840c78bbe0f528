/*
 * Fixed build identity values: product name, version, build number, and version numbers of the
 * built-in level data and game settings.
 */
using UnityEngine;

public static class BundleInfo
{
	public static readonly string productName = "iSlash DOJO";
	public static readonly string version = "1.1";
	public static readonly int buildNumber = 107;
	
	public static readonly int builtInLevelDataVersion = 1;
	public static readonly int builtInGameSettingsVersion = 0;
}
