using UnityEngine;
using TMPro;

/// <summary>
/// Badge on a store tab that counts the goods of its category the player has not seen yet: the
/// unlocked ones never seen, and the ones now affordable not seen since. It hides when there are
/// none, and recounts when the seen status, the coins or the player level change.
/// </summary>
public class StoreNewItemBadge : MonoBehaviour
{
	[Header("Linked Objects")]
	public GameObject content;
	public TextMeshPro label;

	private string _category;

	/// <summary>
	/// The category is the vgood key (the store tab name); a key with no goods shows no badge.
	/// </summary>
	public void SetCategory(string category)
	{
		_category = category;
		UpdateBadge();
	}

	private void UpdateBadge()
	{
		int count = NewItemCount();

		content.SetActive(count > 0);
		label.text = count.ToString();
	}

	private int NewItemCount()
	{
		VGoodManager vGoodManager = VGoodManager.Instance;
		VGoodSettingsData[] vGoods = vGoodManager.GetVGoods(_category);
		if (vGoods == null)
		{
			return 0;
		}

		UserData userData = DataManager.Instance.userData;
		int count = 0;

		foreach (VGoodSettingsData vGood in vGoods)
		{
			if (!vGoodManager.IsVGoodUnlocked(_category, vGood.id))
			{
				continue;
			}

			bool isOwned = vGoodManager.GetUserVGoodCount(vGood.id) > 0;

			if (!userData.IsVGoodSeen(vGood.id))
			{
				count++;
			}
			else if (!isOwned && userData.hardCoin >= vGood.cost && !userData.IsVGoodSeenWhenHasEnoughMoney(vGood.id))
			{
				count++;
			}
		}

		return count;
	}

	#region Events

	private void OnVGoodSeenStatusChanged(string vGoodKey)
	{
		if (vGoodKey == _category)
		{
			UpdateBadge();
		}
	}

	private void OnStatusChanged()
	{
		// Not counted before SetCategory
		if (_category != null)
		{
			UpdateBadge();
		}
	}

	private void OnEnable()
	{
		EventManager.OnVGoodSeenStatusChanged += OnVGoodSeenStatusChanged;
		EventManager.OnHardCoinCountChanged += OnStatusChanged;
		EventManager.OnPlayerXpChanged += OnStatusChanged;
	}

	private void OnDisable()
	{
		UnsubscribeEvents();
	}

	private void OnDestroy()
	{
		UnsubscribeEvents();
	}

	private void UnsubscribeEvents()
	{
		EventManager.OnVGoodSeenStatusChanged -= OnVGoodSeenStatusChanged;
		EventManager.OnHardCoinCountChanged -= OnStatusChanged;
		EventManager.OnPlayerXpChanged -= OnStatusChanged;
	}

	#endregion
}
