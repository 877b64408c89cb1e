/*
 * Chooses and wraps an ad network provider behind one singleton. Initialize must run first: it
 * keeps the object across scene loads, stores the network and custom ID, and creates a provider,
 * but only for Fuseboxx; every other network leaves no provider. The ad calls then pass straight
 * to the provider and do nothing, or return false, without one. The static actions let providers
 * report ad events, such as a finished video and whether it was rewarded.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public sealed class ZALVATIAAdManager : MonoSingletonAuto<ZALVATIAAdManager>
{
    public struct InterstitialTest { public float probability; public int days; public int level;};

    public static Action OnVideoStarted;
    public static Action<bool> OnVideoFinished;
    public static Action OnInterstitialFinished;
    public static Action<bool> OnInterstitialAvailable;
    public static Action OnInterstitialClicked;

    public ZALVATIAAdNetworks adNetwork { get; set; }
    public string CustomID { get; private set; }
    
    private ZALVATIAAdProvider AdProvider;
    static List<InterstitialTest> InterstitialTests;

    public void Initialize(ZALVATIAAdNetworks network = ZALVATIAAdNetworks.AdColony, string ID = "")
    {
        UnityEngine.Object.DontDestroyOnLoad (gameObject);
        adNetwork = network;
        // Set before the provider is created, because the Fuseboxx provider reads CustomID during
        // its own Initialize.
        CustomID = ID;

        switch(network)
        {
            case ZALVATIAAdNetworks.Fuseboxx:
                AdProvider = new ZALVATIAAdProviderFuseboxx();
            break;
            default:
                Debug.Log("ZALVATIAAdManager.Initialize No AdProvider");
            break;
        }

        if(AdProvider != null)
            AdProvider.Initialize();

        InitInterstitialTests();
    }

    public bool IsVideoAvailable(string zone = "")
    {
        if(AdProvider != null)
            return AdProvider.IsVideoAvailable(zone);
        else
            Debug.Log("ZALVATIAAdManager.IsVideoAvailable NULL AdProvider");

            // Reached only when there is no provider, because the branch above returns.
            return false;
    }

    public bool ShowVideoAd(string zone = "")
    {
        if(AdProvider != null)
        {
            AdProvider.ShowVideoAd(zone);
            // True only means the request was passed to the provider, not that an ad was shown.
            return true;
        }
        else
            Debug.Log("ZALVATIAAdManager.ShowVideoAd NULL AdProvider");

            return false;
    }

    public void CacheVideoAd(string zone = "")
    {
        if(AdProvider != null)
            AdProvider.CacheVideoAd(zone);
    }

    void InitInterstitialTests()
    {      
    }

    bool CheckTest(int days, int level)
    {
        // One random draw is shared by all tests. The first test whose day and level thresholds
        // are met decides alone: with probability 0.3 and a draw of 0.5 it returns false even if a
        // later test would pass.
        float r = UnityEngine.Random.value;

        foreach(InterstitialTest test in InterstitialTests)
        {
            if(days >= test.days && level >= test.level)
            {
                if(r < test.probability)
                {
                    return true;
                }{
                    break;
                }
            }
        }

        return false;
    }

    public void IsInterstitialAvailable(string zone)
    {
        if(AdProvider != null)
        {
        }
    }

    public void ShowInterstitialAd(string zone = "")
    {
        if(AdProvider != null)
            AdProvider.ShowInterstitialAd(zone);
    }

    public void CacheInterstitialAd(string zone = "")
    {
        if(AdProvider != null)
            AdProvider.CacheInterstitialAd(zone);
    }
	
    public void ShowBanner()
    {
    }

    public void HideBanner()
    {
    }

    public bool BannerVisible()
    {
        return false;
    }
}
