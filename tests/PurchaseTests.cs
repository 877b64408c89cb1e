/*
 * Each test boots against the server fixture and initialises IAPManager with every id in iapIds
 * and offerIapIds. It then waits until initialisation reports Ok. Buy starts a purchase and runs
 * frames until its callback gives a result code. Dispose clears any receipt a test made up before
 * the fixture's own cleanup.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing;
using Xunit;

// Buying: in-game items for gold or gems (the shop's RequestPurchaseItem), and store items for real
// money through PurchaseManager and IAPManager as the boot sets them up. The billing stand-in
// declines every payment; a receipt a test makes up is refused by the server. Neither gives gems.
public class PurchaseTests : ServerFixture
{
	public PurchaseTests()
	{
		Assert.True(Boot());
		string[] ids = MetaConstsManager.metaConsts.iapIds.Concat(MetaConstsManager.metaConsts.offerIapIds).ToArray();
		MonoSingletonAuto<IAPManager>.Instance.Init(MonoSingletonAuto<PurchaseManager>.Instance.PurchaseEventHandler, ids, null, null);
		Assert.True(RunUntil(() => IAPManager.Instance.GetInitErrorCode() == IAPManager.ErrorCodes.Ok));
	}

	public override void Dispose()
	{
		UnityPurchasing.testReceipt = null;
		base.Dispose();
	}

	static PurchaseManager.PurchaseErrorCodes Buy(string productId)
	{
		PurchaseManager.PurchaseErrorCodes? result = null;
		// PrepareToPurchase comes before RequestPurchase. The callback fills a nullable, so the
		// wait can tell "no answer yet" from any code.
		PurchaseManager.Instance.PrepareToPurchase(0);
		PurchaseManager.Instance.RequestPurchase(IAPManager.Instance.Item(productId), (code, text) => result = code);
		Assert.True(RunUntil(() => result != null));
		return result.Value;
	}

	[Fact]
	public void AShopItemIsPaidForInGems()
	{
		PurchaseItem item = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem("buyGold");
		int gold = Profile.Gold();
		int gems = Profile.Gems();
		Assert.False(Request(del => Profile.RequestPurchaseItem(item.id, del)));
		// Costs and items are "commodity:amount" strings, so the number after the colon is the
		// change expected.
		Assert.Equal(gems - int.Parse(item.costs[0].Split(':')[1]), Profile.Gems());
		Assert.Equal(gold + int.Parse(item.items[0].Split(':')[1]), Profile.Gold());
	}

	[Fact]
	public void AStorePurchaseIsDeclinedAndGivesNoGems()
	{
		int gems = Profile.Gems();
		Assert.Equal(PurchaseManager.PurchaseErrorCodes.Failed, Buy(MetaConstsManager.metaConsts.iapIds[0]));
		Assert.False(PurchaseManager.Instance.IsValidating);
		// Twenty more frames, with the outcome ignored, give any late grant time to appear before
		// gems are compared.
		RunUntil(() => false, 20);
		Assert.Equal(gems, Profile.Gems());
	}

	[Fact]
	public void AReceiptTheServerCannotVerifyGivesNoGemsAndStaysPending()
	{
		// The made-up receipt makes the store report Completed. The server check then fails with
		// an app store error, and the purchase stays in validation.
		UnityPurchasing.testReceipt = "{\"Store\":\"GooglePlay\",\"Payload\":\"{\\\"json\\\":\\\"{}\\\",\\\"signature\\\":\\\"none\\\"}\"}";
		int gems = Profile.Gems();
		Assert.Equal(PurchaseManager.PurchaseErrorCodes.Completed, Buy(MetaConstsManager.metaConsts.iapIds[0]));
		Assert.True(RunUntil(() => Server.GetErrorType() == ServerDataManager.ServerErrorType.AppStoreError));
		Assert.True(PurchaseManager.Instance.IsValidating);
		Assert.Equal(gems, Profile.Gems());
	}
}
