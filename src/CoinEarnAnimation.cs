using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

/// <summary>
/// Coins flying from a point of the screen to the dashboard's coin counter: one coin per coin
/// earned, up to maxCoinCount, one after the other. When the last coin has arrived the counter shows
/// the profile's coins, the callback runs and the animation destroys itself.
/// </summary>
public class CoinEarnAnimation : MonoBehaviour
{
	public delegate void AnimationAction();

	[Header("Settings")]
	public int maxCoinCount = 10;
	public float coinInterval = 0.05f;
	public float flyTime = 0.5f;

	[Header("Prefabs")]
	public GameObject coinPrefab;

	private AnimationAction _onComplete;
	private int _flyingCoinCount;

	public void Init(int coinAmount, Vector3 fromPosition, float delay, AnimationAction onComplete = null)
	{
		_onComplete = onComplete;

		Vector3 toPosition = Dashboard.Instance.coinIconPosition;

		_flyingCoinCount = (coinAmount < maxCoinCount) ? coinAmount : maxCoinCount;
		for (int i = 0; i < _flyingCoinCount; i++)
		{
			GameObject coin = Instantiate(coinPrefab);
			coin.transform.parent = transform;
			coin.transform.position = fromPosition;

			HOTween.To(coin.transform, flyTime, new TweenParms().Delay(delay + i * coinInterval).Prop("position", toPosition).Ease(EaseType.EaseInSine).OnComplete(OnCoinArrived, new object[] { coin }));
		}
	}

	private void OnCoinArrived(TweenEvent e)
	{
		GameObject coin = (GameObject)e.parms[0];
		Destroy(coin);

		_flyingCoinCount--;
		if (_flyingCoinCount == 0)
		{
			Dashboard.Instance.UpdateCoinCount();
			if (_onComplete != null)
			{
				_onComplete();
			}

			Destroy(gameObject);
		}
	}
}
