/*
 * Tells how a shop item is paid; PurchaseByCoin sells only GAME_MONEY items.
 */
namespace Mivalix.PipeInfector {
	public enum InAppMoneyType {
		GAME_MONEY,
		REAL_MONEY
	}
}
