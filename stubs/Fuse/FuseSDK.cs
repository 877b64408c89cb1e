// Stand-in for the Fuse ads SDK (FuseSDK, FuseMisc): no ad network here. No ad is ever available or
// shown and no reward is granted: a preload answers "not available", and showing an ad fails to
// display and closes unrewarded, each on the next frame. Purchase registration (analytics) only logs.
using System;
using System.Collections.Generic;
using FuseMisc;
using UnityEngine;

namespace FuseMisc
{
	public enum IAPState
	{
		PURCHASED,
		CANCELED
	}

	public enum FuseError
	{
		NOT_CONNECTED
	}

	public struct RewardedInfo
	{
	}

	public struct IAPOfferInfo
	{
	}

	public struct VGOfferInfo
	{
	}

	public static class Constants
	{
		public const string RewardedAdOptionKey_ShowPreRoll = "FuseRewardedAdOptionKey_ShowPreRoll";
		public const string RewardedAdOptionKey_ShowPostRoll = "FuseRewardedAdOptionKey_ShowPostRoll";
	}
}

public static class FuseSDK
{
	// Some events answer device events that never happen here, so nothing raises them.
#pragma warning disable 0067
	public static event Action SessionStartReceived;
	public static event Action<FuseError> SessionLoginError;
	public static event Action<bool, FuseError> AdAvailabilityResponse;
	public static event Action AdWillClose;
	public static event Action<RewardedInfo> RewardedAdCompletedWithObject;
	public static event Action<IAPOfferInfo> IAPOfferAcceptedWithObject;
	public static event Action<VGOfferInfo> VirtualGoodsOfferAcceptedWithObject;
	public static event Action GameConfigurationReceived;
	public static event Action AdFailedToDisplay;
	public static event Action<int, int> AdDidShow;
#pragma warning restore 0067

	static readonly Dictionary<string, string> gameConfiguration = new Dictionary<string, string>();

	public static void SetRewardedVideoUserID(string userID)
	{
	}

	public static void PreloadAdForZoneID(string zoneID)
	{
		Device.Post(() => {
			if (AdAvailabilityResponse != null) {
				AdAvailabilityResponse(false, FuseError.NOT_CONNECTED);
			}
		});
	}

	public static void ShowAdForZoneID(string zoneID, Dictionary<string, string> options)
	{
		Debug.Log("[Fuse] no ad to show for zone " + zoneID);
		Device.Post(() => {
			if (AdFailedToDisplay != null) {
				AdFailedToDisplay();
			}
			if (AdWillClose != null) {
				AdWillClose();
			}
		});
	}

	// The configuration the server sent; none is received here.
	public static Dictionary<string, string> GetGameConfiguration()
	{
		return gameConfiguration;
	}

	public static void RegisterAndroidInAppPurchase(IAPState purchaseState, string purchaseToken, string productId, string orderId, DateTime purchaseTime, string developerPayload, double price, string currency)
	{
		Debug.Log("[Fuse] purchase " + purchaseState + ": " + productId + " " + price + " " + currency);
	}
}
