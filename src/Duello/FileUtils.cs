using System.IO;
using UnityEngine;

namespace Duello
{
	/// <summary>
	/// Paths of the game's files, which all live in the persistent data folder.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// The path under Application.persistentDataPath for a relative file or folder name.
		/// </summary>
		public static string GetFullPath(string path)
		{
			return Path.Combine(Application.persistentDataPath, path);
		}
	}
}
