using UnityEngine;

/// <summary>
/// The Loader scene's controller: behind the loader animation it opens the scene SceneController
/// keeps to load next, whose arguments stay for that scene to read.
/// </summary>
public class LoaderController : MonoBehaviour {

	public LoaderAnimation loaderAnimation;

	void Start()
	{
		loaderAnimation.Show();
		// The target loads over the loader, which then hides to uncover it.
		SceneController.LoadSceneAsync(SceneController.GetSceneNameToLoad(), true);
		loaderAnimation.Hide();
	}
}
