/*
 * Lists ad networks by integer code, with None as the zero default.
 */
using UnityEngine;

public enum ZALVATIAAdNetworks {
	None = 0,
	AdColony = 1,
	UnityAds = 2,
	ChartBoost = 3,
	Vungle = 4,
	Leadbolt = 5,
	Fuseboxx = 6,
}
