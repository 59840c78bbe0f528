/*
 * Asks for the native iOS store review prompt through a plugin call, only on iPhone, and records
 * the request in DataManager. ShouldRequestForReview turns true once unasked and finished games
 * reach the threshold, for example 5 of 5.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class StoreReviewManager {
	[DllImport("__Internal")]
	private static extern string _RequestReview();

	public static void RequestReview() {
		if (Application.platform != RuntimePlatform.IPhonePlayer)
			return;

		_RequestReview();
		DataManager.Instance.storeReviewAsked = true;
	}

	public static bool ShouldRequestForReview() {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			DataManager dataManager = DataManager.Instance;
			return (!dataManager.storeReviewAsked &&
				!(dataManager.basicSettings.askForStoreReviewAfterGameCount > dataManager.userData.gameOverCount));
		}
		return false;
	}
}
