/*
 * Static email composer access through EtceteraAndroid; availability is always reported as true.
 */
using Prime31;
using UnityEngine;


public sealed class ZALVATIAEmailManager : MonoSingletonAuto<ZALVATIAEmailManager>
{
	public static bool IsEmailAvailable()
	{
		return true;
	}
	
	public static void ShowComposer(string subject, string body)
	{
		// Opens the composer with an empty recipient.
		ShowComposer(string.Empty, subject, body);
	}
	
	public static void ShowComposer(string toaddress, string subject, string body)
	{
		EtceteraAndroid.showEmailComposer(toaddress, subject, body, true);
	}
}
