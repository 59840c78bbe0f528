/*
 * Build switches and shared constants. The build type decides which test-only features are on, and
 * the rest are layer names, sorting layer names, data paths and tuning values.
 */
using UnityEngine;

namespace iSlash
{
	public static class Config
	{
		public enum BuildType
		{
			InternalTest, ExternalTest, FinalRelease
		}

		/// <summary>
		/// With FinalRelease, ALL_LEVELS_IS_UNLOCKED, LOAD_DATA_FROM_DOCUMENTS and TestBuild are
		/// all false. InternalTest turns on all three, and ExternalTest turns on only TestBuild.
		/// </summary>
		public static readonly BuildType BUILD_TYPE = BuildType.FinalRelease;

		public static bool SEND_ANALYTICS_DATA { get { return true; } }
		public static bool ALL_LEVELS_IS_UNLOCKED { get { return BUILD_TYPE == BuildType.InternalTest; } }
		public static bool LOAD_DATA_FROM_DOCUMENTS { get { return BUILD_TYPE == BuildType.InternalTest; } }

		public static bool TestBuild { get { return BUILD_TYPE != BuildType.FinalRelease; } }
		
		public static readonly bool TEST_ADS = false;
		public static readonly float decalDistanceFromShape = 0.0001f;
		/// <summary>
		/// 0.01 world units per pixel, so 100 pixels make one unit.
		/// </summary>
		public static readonly float pixelToPointRatio = 0.01f;

		public static readonly int tweenIdGame = 100;
		/// <summary>
		/// Read from Screen.width once, when Config's static fields are initialized; a
		/// 1000-pixel-wide screen gives 40.
		/// </summary>
		public static readonly float dashlineThickness = Screen.width / 25f;

		public static readonly string layerName3D = "3D";
		public static readonly string layerName3DFront = "3D Front";
		public static readonly string layerNameUI = "UI";

		public static readonly string sortinglayerNameGameGUI = "Game GUI";
		public static readonly string sortingLayerNameGUI = "GUI";
		public static readonly string sortingLayerNameBackground = "Background";

		public static readonly string profilePictureCachePath = "Cache/ProfilePics/"; //the folder that is used to cache profile pictures
		public static readonly int profilePictureExpireDays = 3; //cached picture delete after X days

        public static readonly float uiContentMargin = 0.120f;

		public static readonly string rawDataPath = "Assets/_RawData/";
		public static readonly string levelDataFilename = "LevelData";
		public static readonly string gameSettingsFilename = "GameSettings";

		public static readonly bool FORCE_TO_USE_LOCAL_GAME_DATA = false;
	}
}
