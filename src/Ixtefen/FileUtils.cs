using System;
using System.IO;
using UnityEngine;

namespace Ixtefen
{
	/// <summary>
	/// Loads the game's encrypted data files, from the bundled resources or from the persistent
	/// data folder, and decrypts them with the key given.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// Decrypts the bundled resource at path (a TextAsset). Returns null when there is no such
		/// resource or it does not decrypt with the key.
		/// </summary>
		public static string LoadEncryptedResources(string path, string privateKeyXml)
		{
			TextAsset textAsset = Resources.Load<TextAsset>(path);
			if (textAsset == null)
			{
				return null;
			}

			return Decrypt(textAsset.bytes, privateKeyXml);
		}

		/// <summary>
		/// Decrypts the file at path under the persistent data folder. Returns null when there is
		/// no such file or it does not decrypt with the key.
		/// </summary>
		public static string LoadEncryptedFile(string path, string privateKeyXml)
		{
			string fullPath = Duello.FileUtils.GetFullPath(path);
			if (!File.Exists(fullPath))
			{
				return null;
			}

			return Decrypt(File.ReadAllBytes(fullPath), privateKeyXml);
		}

		private static string Decrypt(byte[] data, string privateKeyXml)
		{
			try
			{
				return Crypto.Decrypt(data, privateKeyXml);
			}
			catch (Exception e)
			{
				Debug.LogWarning("Decrypt Error: " + e.Message);
				return null;
			}
		}
	}
}
