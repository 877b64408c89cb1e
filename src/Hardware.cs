using UnityEngine;

/// <summary>
/// The iOS device generations the game tunes for, slowest first, and which one this device is.
/// </summary>
public static class Hardware
{
	public enum iDevice
	{
		iPad2,
		iPadMini1,
		iPhone5,
		/// <summary>Any other device, taken as newer and faster than those above.</summary>
		Other
	}

	/// <summary>
	/// This device, from its model identifier (e.g. "iPad2,5" is an iPad mini).
	/// </summary>
	public static iDevice Device
	{
		get
		{
			if (Application.platform != RuntimePlatform.IPhonePlayer)
			{
				return iDevice.Other;
			}
			switch (SystemInfo.deviceModel)
			{
			case "iPad2,1":
			case "iPad2,2":
			case "iPad2,3":
			case "iPad2,4":
				return iDevice.iPad2;
			case "iPad2,5":
			case "iPad2,6":
			case "iPad2,7":
				return iDevice.iPadMini1;
			case "iPhone5,1":
			case "iPhone5,2":
				return iDevice.iPhone5;
			default:
				return iDevice.Other;
			}
		}
	}

	/// <summary>
	/// Release year of a device generation; 0 when unknown.
	/// </summary>
	public static int Year(iDevice device)
	{
		switch (device)
		{
		case iDevice.iPad2:
			return 2011;
		case iDevice.iPadMini1:
		case iDevice.iPhone5:
			return 2012;
		default:
			return 0;
		}
	}
}
