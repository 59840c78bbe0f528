/*
 * A popup content type whose constructor and Init do nothing.
 */
using UnityEngine;

public class DataSaveFailedContent : PopupContent {

	public DataSaveFailedContent() {
	}

	public void Init() {
	}
}
