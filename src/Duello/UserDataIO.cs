using System;
using System.IO;
using UnityEngine;

namespace Duello
{
	/// <summary>
	/// Reads and writes the player profile as text in the persistent data folder.
	/// </summary>
	public static class UserDataIO
	{
		/// <summary>
		/// The file's text, or null when the file does not exist or cannot be read.
		/// </summary>
		public static string LoadFile(string filename)
		{
			string path = FileUtils.GetFullPath(filename);
			if (!File.Exists(path))
			{
				return null;
			}

			try
			{
				return File.ReadAllText(path);
			}
			catch (Exception e)
			{
				Debug.LogWarning("User Data Read Error: " + e.Message);
				return null;
			}
		}

		/// <summary>
		/// Writes the text to the file, replacing it unless append is set. Returns false when the
		/// write fails (a full disk, say), so the caller can tell the player.
		/// </summary>
		public static bool SaveFile(string text, string filename, bool append)
		{
			try
			{
				string path = FileUtils.GetFullPath(filename);
				if (append)
				{
					File.AppendAllText(path, text);
				}
				else
				{
					File.WriteAllText(path, text);
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("User Data Write Error: " + e.Message);
				return false;
			}

			return true;
		}
	}
}
