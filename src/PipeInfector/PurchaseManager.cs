/*
 * Sells shop items for the coins kept in PlayerPrefs under Golds. Awake gathers every
 * InAppPurchaseItem beneath this object, inactive ones too, and gives each a reference back to
 * this manager. PurchaseByCoin checks the money type and the balance, takes the price, raises the
 * counts that the item type stands for, and then has every gathered item refresh what it shows.
 */
using UnityEngine;

namespace Mivalix.PipeInfector {
	/// <summary>
	/// Buys shop items with coins.
	/// </summary>
	public class PurchaseManager : MonoBehaviour {

		private InAppPurchaseItem[] items;

		protected void Awake(){
			items = GetComponentsInChildren<InAppPurchaseItem>(true);
			foreach(var item in items){
				item.purchaseManager = this;
			}
		}

		/// <summary>
		/// Takes the price from the coins, adds one to the item's count and refreshes every item's
		/// count. Too few coins changes nothing.
		/// </summary>
		public void PurchaseByCoin(InAppPurchaseItem item){
			int coins = PlayerPrefs.GetInt("Golds", Constants.defaultCoinCount);
			// A REAL_MONEY item never buys here. With 800 coins, an 800 price passes and leaves 0,
			// while a 900 price changes nothing.
			if(item.inAppMoneyType == InAppMoneyType.GAME_MONEY && coins >= item.price){
				// The float price is truncated, so a price of 250.5 would take 250.
				PlayerPrefs.SetInt("Golds", coins - (int)item.price);
				switch(item.type){
					case InAppType.BOOSTER_PACK:
						Add("AutoResolve", Constants.defaultResolveCount);
						Add("Hints", Constants.defaultHintCount);
						Add("Pause", Constants.defaultPauseCount);
						Add("SlowMotion", Constants.defaultSlowCount);
						Add("PaidRevives", Constants.defaultReviveCount);
						break;
					case InAppType.DOUBLE_COINS:
						// This is a flag, not a count: it stays 1 however often the item is
						// bought.
						PlayerPrefs.SetInt("CoinBooster", 1);
						break;
					case InAppType.TOOLBOX_PACK:
						Add("ToolBox", Constants.defaultToolboxCount);
						break;
					case InAppType.ROSOLVE_BOOSTER:
						Add("AutoResolve", Constants.defaultResolveCount);
						break;
					case InAppType.HINT_BOOSTER:
						Add("Hints", Constants.defaultHintCount);
						break;
					case InAppType.PAUSE_BOOSTER:
						Add("Pause", Constants.defaultPauseCount);
						break;
					case InAppType.SLOW_MOTION_BOOSTER:
						Add("SlowMotion", Constants.defaultSlowCount);
						break;
					case InAppType.REVIVE_BOOSTER:
						Add("PaidRevives", Constants.defaultReviveCount);
						break;
				}
				// Every item refreshes, not only the one bought, since the booster pack raises
				// counts that other items show.
				foreach(var shown in items){
					shown.UpdateAmount();
				}
			}
		}

		/// <summary>
		/// A key never saved starts from its default, so a default of 3 is saved as 4.
		/// </summary>
		private void Add(string key, int def){
			PlayerPrefs.SetInt(key, PlayerPrefs.GetInt(key, def) + 1);
		}
	}
}
