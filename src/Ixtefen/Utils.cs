using System.Collections;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace Ixtefen
{
	/// <summary>
	/// Parsing of the settings' text values, random signs, coroutine waits and small scene helpers.
	/// </summary>
	public static class Utils
	{
		#region Parse & Convert

		/// <summary>
		/// "r,g,b" or "r,g,b,a" with each channel 0..255; alpha defaults to 255. Byte.Parse throws
		/// on malformed or out-of-range text.
		/// </summary>
		public static Color32 ParseColor32(string text)
		{
			string[] values = text.Split(',');
			byte alpha = values.Length > 3 ? byte.Parse(values[3]) : (byte)255;
			return new Color32(byte.Parse(values[0]), byte.Parse(values[1]), byte.Parse(values[2]), alpha);
		}

		/// <summary>
		/// "x,y", as LevelData writes it, with a decimal point whatever the device's culture.
		/// </summary>
		public static Vector2 ParseVector2(string text)
		{
			string[] values = text.Split(',');
			return new Vector2(float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// A comma separated list of numbers, e.g. "1.5,2,3" gives {1.5, 2, 3}.
		/// </summary>
		public static float[] ConvertToFloatArray(string text)
		{
			string[] values = text.Split(',');
			float[] result = new float[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				result[i] = float.Parse(values[i], CultureInfo.InvariantCulture);
			}
			return result;
		}

		/// <summary>
		/// A comma separated list of integers, as ConvertToString(int[]) writes it.
		/// </summary>
		public static int[] ConvertToIntArray(string text)
		{
			string[] values = text.Split(',');
			int[] result = new int[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				result[i] = int.Parse(values[i]);
			}
			return result;
		}

		/// <summary>
		/// The integers joined with commas, e.g. {3, 7} gives "3,7".
		/// </summary>
		public static string ConvertToString(int[] values)
		{
			return string.Join(",", values);
		}

		public static string ConvertToString(bool value)
		{
			return value ? "True" : "False";
		}

		/// <summary>
		/// "1" for true and "0" for false, the form the game stores flags in.
		/// </summary>
		public static string ConvertToShortString(bool value)
		{
			return value ? "1" : "0";
		}

		#endregion

		#region Random & Misc

		/// <summary>
		/// -1 or 1 with even odds, to flip a value to a random side.
		/// </summary>
		public static int PlusOrMinus()
		{
			return Random.Range(0, 2) == 0 ? -1 : 1;
		}

		public static void Swap<T>(ref T a, ref T b)
		{
			T temp = a;
			a = b;
			b = temp;
		}

		/// <summary>
		/// Waits the given seconds of real time, so it runs on while the game is paused with a time
		/// scale of 0. Run it as a coroutine or yield it from one.
		/// </summary>
		public static IEnumerator WaitForSecondsIgnoreTimeScale(float delay)
		{
			float endTime = Time.unscaledTime + delay;
			while (Time.unscaledTime < endTime)
			{
				yield return null;
			}
		}

		public static void SetLayerRecursively(GameObject gameObject, int layer)
		{
			gameObject.layer = layer;
			foreach (Transform child in gameObject.transform)
			{
				SetLayerRecursively(child.gameObject, layer);
			}
		}

		#endregion

		#region Text & GUI

		/// <summary>
		/// Width of the label's text in its local units.
		/// </summary>
		public static float GetTextWidth(TextMeshPro label)
		{
			label.ForceMeshUpdate();
			return label.textBounds.size.x;
		}

		/// <summary>
		/// Scales immediate-mode GUI laid out for a screen 640 pixels wide to the real screen width.
		/// </summary>
		public static Matrix4x4 GetGUIMatrix()
		{
			float scale = Screen.width / 640f;
			return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1f));
		}

		#endregion
	}
}
