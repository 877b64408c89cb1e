using System.IO;
using UnityEngine;

/// <summary>
/// What this device can take: memory and performance levels from the tweak sheet (MetaConsts: a
/// per-model override, else by the device's release year), and the choices made from them.
/// </summary>
public sealed class DeviceSettings : MonoSingletonAuto<DeviceSettings>
{
	/// <summary>
	/// Sent to the server when a profile is made: 0 for a release build.
	/// </summary>
	public static int BetaBuild = 0;

	public static int DeviceCapsMemLevel = 0;
	public static int DeviceCapsPerfLevel = 0;

	/// <summary>
	/// A 512MB-class device: the fewest resources stay loaded.
	/// </summary>
	public bool UseSmallMemoryModel
	{
		get { return MetaConstsManager.metaConsts != null && DeviceCapsMemLevel <= MetaConstsManager.metaConsts.devCapsMemDefaultLevelMin; }
	}

	/// <summary>
	/// The front-end UI is unloaded whole when a level starts instead of staying resident.
	/// </summary>
	public bool UseNonResidentUI
	{
		get { return MetaConstsManager.metaConsts != null && DeviceCapsMemLevel < MetaConstsManager.metaConsts.devCapsMemDefaultLevelMax; }
	}

	public static bool PerfIsLessThan(Hardware.iDevice device)
	{
		return Hardware.Device < device;
	}

	/// <summary>
	/// Sets the device's levels from the tweak sheet: an entry "model,memLevel,perfLevel" of
	/// devCapsOverride for this model wins; otherwise the release year picks the min, mid or max
	/// default level (an unknown year counts as recent).
	/// </summary>
	public void ApplyTweakSheetProperties()
	{
		MetaConsts consts = MetaConstsManager.metaConsts;
		if (consts == null)
		{
			return;
		}
		int year = Hardware.Year(Hardware.Device);
		DeviceCapsMemLevel = LevelForYear(year, consts.devCapsMemDefaultYearMin, consts.devCapsMemDefaultYearMid, consts.devCapsMemDefaultLevelMin, consts.devCapsMemDefaultLevelMid, consts.devCapsMemDefaultLevelMax);
		DeviceCapsPerfLevel = LevelForYear(year, consts.devCapsPerfDefaultYearMin, consts.devCapsPerfDefaultYearMid, consts.devCapsPerfDefaultLevelMin, consts.devCapsPerfDefaultLevelMid, consts.devCapsPerfDefaultLevelMax);
		if (consts.devCapsOverride != null)
		{
			foreach (string entry in consts.devCapsOverride)
			{
				string[] parts = entry.Split(',');
				int mem, perf;
				if (parts.Length == 3 && parts[0].Trim() == SystemInfo.deviceModel && int.TryParse(parts[1], out mem) && int.TryParse(parts[2], out perf))
				{
					DeviceCapsMemLevel = mem;
					DeviceCapsPerfLevel = perf;
				}
			}
		}
	}

	private static int LevelForYear(int year, int yearMin, int yearMid, int levelMin, int levelMid, int levelMax)
	{
		if (year == 0)
		{
			return levelMax;
		}
		if (year < yearMin)
		{
			return levelMin;
		}
		return year < yearMid ? levelMid : levelMax;
	}

	public bool IsMetalDevice()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer && Hardware.Device == Hardware.iDevice.Other;
	}

	/// <summary>
	/// The output volume the game plays at (0 to 1).
	/// </summary>
	public static float AudioVolume()
	{
		return AudioListener.volume;
	}

	/// <summary>
	/// An iOS device with a jailbreak's package manager installed.
	/// </summary>
	public static bool IsJailBroken()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer && (Directory.Exists("/Applications/Cydia.app") || File.Exists("/bin/bash"));
	}
}
