/*
 * Connects the ad manager to FuseSDK. Initialize reads the default zone from plugin settings,
 * subscribes handlers to the SDK's static events and passes the manager's CustomID as the rewarded
 * video user ID. Rewards are tracked with flags: a completed rewarded ad sets Rewarded, and when
 * the ad closes its value is reported through ZALVATIAAdManager.OnVideoFinished and then reset.
 * Interstitial methods do nothing and report no availability.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

public sealed class ZALVATIAAdProviderFuseboxx : ZALVATIAAdProvider 
{
	/// <summary>
	/// Updated from availability responses; IsVideoAvailable does not read it.
	/// </summary>
	private bool Available = false;
	/// <summary>
	/// Set by a completed rewarded ad and consumed when the ad closes.
	/// </summary>
	private bool Rewarded = false;
	private string FuseZoneID = string.Empty;
	private bool AdWatched = true;
	
	public void Initialize()
	{
		Debug.Log("ZALVATIAAdProviderFuseboxx :Init Fuseboxx");

		// Get Zone ID from plugin settings
		FuseZoneID = ZALVATIAPluginSettings.FuseAndroidZoneID;
		
		// Subscribing adds handlers, so calling Initialize twice makes each event run twice;
		// FuseboxxOnDisable removes the same set.
		FuseboxxOnEnable();

		// Optional Player ID (The game user’s ID needs to be set)
		FuseSDK.SetRewardedVideoUserID(MonoSingletonAuto<ZALVATIAAdManager>.Instance.CustomID);
	}
	
    public bool IsVideoAvailable(string zone)
    {
		// Always true, whatever the zone or the last availability response.
		return true;
    }

	public void ShowVideoAd(string zone)
	{
		// Turns off the pre-roll and post-roll screens; the SDK options take strings, so the
		// values are bool.ToString() text.
		Dictionary<string, string> Options = new Dictionary<string, string>(){{FuseMisc.Constants.RewardedAdOptionKey_ShowPreRoll, false.ToString()}, 
																			  {FuseMisc.Constants.RewardedAdOptionKey_ShowPostRoll, false.ToString()}};

		// A null or empty zone falls back to the zone from plugin settings.
		if(string.IsNullOrEmpty(zone))
		{
			zone = FuseZoneID;
		}

		Debug.Log("ZALVATIAAdProviderFuseboxx :Show Ad for Zone: " + zone);
		
		FuseSDK.ShowAdForZoneID(zone, Options);
	}

    public void CacheVideoAd(string zone)
    {
	    if(string.IsNullOrEmpty(zone))
		{
			zone = FuseZoneID;
		}

		Debug.Log("ZALVATIAAdProviderFuseboxx :Cache Ad for Zone: " + zone);
		
		// Pre-Load Ad for Zone ID
		FuseSDK.PreloadAdForZoneID(zone);
    }

    public bool IsInterstitialAvailable(string zone)
    {
        return false;
    }

    public void ShowInterstitialAd(string zone)
    {
    }

    public void CacheInterstitialAd( string zone)
    {
    }

	void FuseboxxOnEnable()
	{
		// Registering for the Fuse SDK events
		FuseSDK.SessionStartReceived += FuseSDK_SessionStartReceived;
		FuseSDK.SessionLoginError += FuseSDK_SessionLoginError;
		FuseSDK.AdAvailabilityResponse += FuseSDK_AdAvailabilityResponse;
		FuseSDK.AdWillClose += FuseSDK_AdWillClose;
		FuseSDK.RewardedAdCompletedWithObject += FuseSDK_RewardedAdCompletedWithObject;
		FuseSDK.IAPOfferAcceptedWithObject += FuseSDK_IAPOfferAcceptedWithObject;
		FuseSDK.VirtualGoodsOfferAcceptedWithObject += FuseSDK_VirtualGoodsOfferAcceptedWithObject;
		FuseSDK.GameConfigurationReceived += FuseSDK_GameConfigurationReceived;
        FuseSDK.AdFailedToDisplay += OnAdFailedToDisplay;
        FuseSDK.AdDidShow += OnAdDidShow;
	}

	void FuseboxxOnDisable()
	{
		// Unregistering events
		FuseSDK.SessionStartReceived -= FuseSDK_SessionStartReceived;
		FuseSDK.SessionLoginError -= FuseSDK_SessionLoginError;
		FuseSDK.AdAvailabilityResponse -= FuseSDK_AdAvailabilityResponse;
		FuseSDK.AdWillClose -= FuseSDK_AdWillClose;
		FuseSDK.RewardedAdCompletedWithObject -= FuseSDK_RewardedAdCompletedWithObject;
		FuseSDK.IAPOfferAcceptedWithObject -= FuseSDK_IAPOfferAcceptedWithObject;
		FuseSDK.VirtualGoodsOfferAcceptedWithObject -= FuseSDK_VirtualGoodsOfferAcceptedWithObject;
		FuseSDK.GameConfigurationReceived -= FuseSDK_GameConfigurationReceived;
        FuseSDK.AdFailedToDisplay -= OnAdFailedToDisplay;
        FuseSDK.AdDidShow -= OnAdDidShow;
	}

	private void FuseSDK_GameConfigurationReceived() 
	{
		
		// The configuration is only logged; no value is kept.
		var configuration = FuseSDK.GetGameConfiguration();
		if (configuration != null)
		{
			foreach (var pair in configuration)
			{	var key = pair.Key;
				var value = pair.Value;
				
				Debug.Log("ZALVATIAAdProviderFuseboxx :FuseSDK_GameConfigurationReceived " + key + " " + value );
			}
		}
	}
	
	private void FuseSDK_SessionStartReceived() 
	{
	}
	
    private void FuseSDK_SessionLoginError(FuseMisc.FuseError obj) 
	{
		Debug.Log(obj.ToString());	
	}
	
	// Availability of a Reward Ad
    private void FuseSDK_AdAvailabilityResponse(bool adAvailable, FuseMisc.FuseError error) 
	{
		Debug.Log("ZALVATIAAdProviderFuseboxx :FuseSDK_AdAvailabilityResponse " + adAvailable );

		if(adAvailable)
		{
			Available = true;
		}
		else
		{
			// Error details are logged only when no ad is available.
			Debug.Log(error.ToString());	
			//Fuse Error has code and description strings
			Available = false;
		}
	}
	
    private void FuseSDK_AdWillClose() 
	{
		// Rewarded is reported before it is reset, so the reward earned during this ad reaches the
		// listener and the next ad starts unrewarded.
		if(ZALVATIAAdManager.OnVideoFinished != null)
			ZALVATIAAdManager.OnVideoFinished(Rewarded);

		AdWatched = true;
		Rewarded = false;
	}

    private void OnAdFailedToDisplay()
    {
        // Only clears AdWatched; no finish event is raised for a failed display.
        AdWatched = false;

        Debug.LogError("ZALVATIAAdProviderFuseboxx: OnAdFailedToDisplay " + Rewarded);
    }

    private void OnAdDidShow(int networkId, int mediaType)
    {
        AdWatched = true;
    }
	
    private void FuseSDK_RewardedAdCompletedWithObject(FuseMisc.RewardedInfo rewardedInfo) 
	{
		Rewarded = true;
	}
	
    private void FuseSDK_IAPOfferAcceptedWithObject(FuseMisc.IAPOfferInfo iapOfferInfo) 
	{
	}

    private void FuseSDK_VirtualGoodsOfferAcceptedWithObject(FuseMisc.VGOfferInfo vgOfferInfo) 
	{
	}
}
