/*
 * Keeps a label showing the current money. It subscribes to LevelDataHelper.MoneyUpdated, shows
 * the existing amount at once when level data is present, and unsubscribes on destroy so the
 * static event holds no dead label.
 */
using com.drarezo.operator112.gamelogic;
using com.drarezo.operator112.managers;
using com.drarezo.operator112.utils;
using TMPro;
using UnityEngine;

namespace com.drarezo.operator112.UI.common
{
	public class TotalMoneyCounter : MonoBehaviour
	{
		public TextMeshProUGUI moneyAmount;

		private void Awake()
		{
			LevelDataHelper.MoneyUpdated += UpdateMoneyAmount;

			if (GameManager.instance != null && GameManager.instance.levelData != null)
			{
				UpdateMoneyAmount(GameManager.instance.levelData.Money);
			}
		}

		private void OnDestroy()
		{
			LevelDataHelper.MoneyUpdated -= UpdateMoneyAmount;
		}

		private void UpdateMoneyAmount(int money)
		{
			moneyAmount.text = CurrencyCharacters.GetFormattedAmount(money);
		}
	}
}
