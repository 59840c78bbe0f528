using TMPro;
using UnityEngine;

namespace Duello
{
	/// <summary>
	/// Small helpers shared by the game's screens and profile code.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// -1 or 1 with even odds, to flip a value to a random side.
		/// </summary>
		public static int PlusOrMinus()
		{
			return Ixtefen.Utils.PlusOrMinus();
		}

		/// <summary>
		/// Shrinks the label's font size so its text fits on one line in the given width; a text
		/// that already fits keeps its size.
		/// </summary>
		public static void FitTextToWidth(TextMeshPro label, float width)
		{
			float textWidth = label.preferredWidth;
			if (textWidth > width && textWidth > 0)
			{
				label.fontSize *= width / textWidth;
			}
		}

		/// <summary>
		/// A user name for a new guest profile: "Player" and eight random digits.
		/// </summary>
		public static string RandomUserName()
		{
			string name = "Player";
			for (int i = 0; i < 8; i++)
			{
				name += Random.Range(0, 10);
			}
			return name;
		}

		/// <summary>
		/// A password for a new guest profile: twelve random letters and digits.
		/// </summary>
		public static string RandomPassword()
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			string password = string.Empty;
			for (int i = 0; i < 12; i++)
			{
				password += chars[Random.Range(0, chars.Length)];
			}
			return password;
		}
	}
}
