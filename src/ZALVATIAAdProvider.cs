/*
 * Declares what an ad backend exposes: initialisation, plus caching, availability checks and
 * display of video and interstitial ads, each keyed by a zone string.
 */
using UnityEngine;

public interface ZALVATIAAdProvider {

	void Initialize ();

	void CacheVideoAd ( string zone );

	void ShowVideoAd ( string zone );

	bool IsVideoAvailable ( string zone );

	void CacheInterstitialAd ( string zone );

	void ShowInterstitialAd ( string zone );

	bool IsInterstitialAvailable ( string zone );
}
