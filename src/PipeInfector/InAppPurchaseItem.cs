/*
 * A shop entry that shows how many of a booster the player owns and passes buy clicks to the
 * PurchaseManager. Owned counts come from a PlayerPrefs key per type, with defaults from
 * Constants. Items priced in game money also write their price onto the buy button's Price child.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mivalix.PipeInfector {
	public class InAppPurchaseItem : MonoBehaviour {

		public InAppType type = InAppType.BOOSTER_PACK;
		public InAppMoneyType inAppMoneyType;

		public int amount = 1;
		public bool showAmount = true;
		public float price = 0;

		public Image image;
		public Image check;

		public Text title;
		public Text info;

		public Text amountText;
		public Button buyButton;

		[HideInInspector]
		public PurchaseManager purchaseManager;

		private bool init = true;

		protected void Awake(){
			// With the amount hidden, UpdateAmount is not called here. The first later call
			// therefore counts as the initial one and plays no animation.
			if(!showAmount){
				amountText.transform.parent.gameObject.SetActive(false);
			} else {
				UpdateAmount();
			}

			if (inAppMoneyType == InAppMoneyType.GAME_MONEY) {
				buyButton.transform.FindChild("Price").GetComponent<Text>().text = price.ToString("N0");
			}
		}

		/// <summary>
		/// The amount field is overwritten with the stored count, and types not listed leave it at
		/// 0. After the first call, a change such as 3 to 5 hints plays the image's animation.
		/// </summary>
		public void UpdateAmount(){
			int currentAmount = amount;
			amount = 0;
			switch (type) {
				case InAppType.DOUBLE_COINS:
					amountText.enabled = false;
					amount = PlayerPrefs.GetInt("CoinBooster", Constants.defaultDoubleCoinCount);
				
					// Any stored double-coin count above 0 greys out and disables the buy button
					// and shows the check mark.
					if (amount > 0) {
						buyButton.GetComponent<Image>().color = Color.gray;
						buyButton.interactable = false;
						check.color = new Color(1, 1, 1, 1);
					}
					break;
				case InAppType.TOOLBOX_PACK:
					amount = PlayerPrefs.GetInt("ToolBox", Constants.defaultToolboxCount);
					break;
				case InAppType.ROSOLVE_BOOSTER:
					amount = PlayerPrefs.GetInt("AutoResolve", Constants.defaultResolveCount);
					break;
				case InAppType.HINT_BOOSTER:
					amount = PlayerPrefs.GetInt("Hints", Constants.defaultHintCount);
					break;
				case InAppType.PAUSE_BOOSTER:
					amount = PlayerPrefs.GetInt("Pause", Constants.defaultPauseCount);
					break;
				case InAppType.SLOW_MOTION_BOOSTER:
					amount = PlayerPrefs.GetInt("SlowMotion", Constants.defaultSlowCount);
					break;
				case InAppType.REVIVE_BOOSTER:
					amount = PlayerPrefs.GetInt("PaidRevives", Constants.defaultReviveCount);
					break;
			}
			amountText.text = amount.ToString();
			if (!init && currentAmount != amount){
				image.GetComponent<Animation>().Play(PlayMode.StopAll);
			}
			init = false;
		}

		public void Purchase(){
			purchaseManager.PurchaseByCoin(this);
		}
	}
}
