/*
 * MonoBehaviour with empty Start and Update methods and no fields.
 */
using UnityEngine;

public class StoreNoAdsItem : MonoBehaviour
{
	void Start()
	{
	
	}

	void Update()
	{
	
	}
}
