/*
 * Wraps Unity scene loading with a tracked current-scene name and a static argument table.
 * LoadSceneWithLoader keeps the target and its arguments, then synchronously loads a scene named
 * Loader, which can read them back through GetSceneNameToLoad and GetSceneArguments. Each load
 * records the new name before loading, and EventManager.SceneChanged fires only when that name
 * changes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public static class SceneController {
	private static Hashtable sceneArguments;
	private static string sceneNameToLoad = null;

	public static string currentSceneName { get { return _currentSceneName; } }
	private static string _currentSceneName;

	public static void LoadSceneWithLoader(string sceneName, Hashtable arguments) {
		sceneNameToLoad = sceneName;
		sceneArguments = arguments;
		LoadScene("Loader");
	}

	public static void LoadGame() {
		EventManager.GameWillStart();

		LoadSceneWithLoader("Game", null);
	}

	public static void LoadMenu() {
		LoadSceneWithLoader("Menu", null);
	}
	
	public static void LoadScene(string sceneName) {
		ChangeCurrentSceneName(sceneName);
		SceneManager.LoadScene(sceneName);
	}

	public static void LoadSceneAsync(string sceneName, string referer, bool isAdditive = false) {
		// Replaces any earlier arguments with a one-entry table holding only the referer; the
		// overload below leaves them as they were.
		sceneArguments = Hash("scene_referer", referer);
		ChangeCurrentSceneName(sceneName);
		SceneManager.LoadSceneAsync(sceneName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
	}

	public static void LoadSceneAsync(string sceneName, bool isAdditive = false) {
		ChangeCurrentSceneName(sceneName);
		SceneManager.LoadSceneAsync(sceneName, isAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
	}

	

	public static string GetSceneReferer() {
		object referer = sceneArguments != null ? sceneArguments["scene_referer"] : null;
		return (string)referer;
	}

	public static Hashtable GetSceneArguments() {
		return sceneArguments;
	}

	public static string GetSceneNameToLoad() {
		return sceneNameToLoad;
	}

	/// <summary>
	/// Builds a table from key-value pairs, so Hash("a", 1, "b", 2) gives a to 1 and b to 2. An odd
	/// count logs and returns null, and a repeated key makes Hashtable.Add throw.
	/// </summary>
	public static Hashtable Hash(params object[] args) {
		Hashtable hashtable = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0) {
			Debug.LogError("Scene Manager Error: Hash requires an even number of arguments!");
			return null;
		} else {
			for (int i = 0; i < args.Length - 1; i += 2)
				hashtable.Add(args[i], args[i + 1]);
			return hashtable;
		}
	}

	// Events Handling
	private static void ChangeCurrentSceneName(string sceneName) {
		if (_currentSceneName == sceneName) {
			return;
		}
		_currentSceneName = sceneName;
		EventManager.SceneChanged(sceneName);
	}
}
