/*
 * Static helpers that collect device and app details and convert times. The app's package name,
 * version name and install and update times come from Android's package manager through JNI. They
 * are fetched lazily: reading any of the four properties while its field is unset fills all four
 * at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public sealed class ZALVATIAAnalyticsManager : MonoSingletonAuto<ZALVATIAAnalyticsManager>
{
// Get Bundle Info
	private static string m_bundleIdentifier;
	public static string BundleIdentifier {
		get {
			// A null field triggers the fetch; after it the value is never null, because missing
			// strings become "0".
			if (m_bundleIdentifier == null)
				GetVersionInfo();
			
			return m_bundleIdentifier;
		}
	}

	private static long m_firstInstallTime;
	public static long FirstInstallTime {
		get {
			// Zero marks "not fetched", so a real value of zero makes each read fetch again.
			if (m_firstInstallTime == 0)
				GetVersionInfo();
			
			return m_firstInstallTime;
		}
	}

	private static long m_lastUpdateTime;
	public static long LastUpdateTime {
		get {
			if (m_lastUpdateTime == 0)
				GetVersionInfo();
			
			return m_lastUpdateTime;
		}
	}

	private static string m_bundleVersion = null;
	public static string BundleVersion { 
		get { 
			if (m_bundleVersion == null)
				GetVersionInfo();
			
			return m_bundleVersion; 
		}
	}

	
	public static DateTime FromEpochTime(long epochTime)
	{
		DateTime dateTime = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		// Epoch values are milliseconds: 86400000 gives 2 January 1970, midnight UTC.
		return dateTime.AddMilliseconds (epochTime);
	}

    public static float TimeSpanAsSecs(TimeSpan ts)
    {
        // Rounded to two decimals: 90.456 seconds gives 90.46, and 150 seconds as minutes gives
        // 2.5.
        return (float)Math.Round(ts.TotalSeconds, 2);
    }

    public static float TimeSpanAsMins(TimeSpan ts)
    {
        return (float)Math.Round(ts.TotalMinutes, 2);
    }

    public static DateTime SetTimeZero(DateTime dt)
    {
        // Keeps the date and its Kind but drops the time of day.
        return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0, dt.Kind);
    }

	public static string ToISO8601(DateTime dateTime)
	{
		// The Z is literal text, so the time is written as given whatever its Kind.
		return dateTime.ToString("yyyy-MM-dd'T'HH':'mm':'ss.fff'Z'");
	}

	public static DateTime FromISO8601(string dateTime)
	{
		DateTime result;
		// The parse result is ignored; on failure the returned value is DateTime.MinValue.
		DateTime.TryParse(dateTime, null, System.Globalization.DateTimeStyles.RoundtripKind, out result);

		return result;
	}

    public static string GetOsType()
    {
		return "Android";
    }

	public static string GetDeviceModel()
	{
		return SystemInfo.deviceModel;
	}

	public static string GetSystemDevice()
	{
		return AndroidSystemInfo.Device;
	}
	
	public static string GetSystemHardware()
	{
		return AndroidSystemInfo.Hardware;
	}

	public static string GetCountry()
	{
		return LanguageManager.Instance.SystemCountryCode;
	}

	public static string GetSysLanguage()
	{
		return LanguageManager.Instance.SystemLanguage;
	}

	static void GetVersionInfo()
	{
		using (AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
			
			m_bundleIdentifier = currentActivity.Call<string>("getPackageName");
			
			AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
			// The flags argument 0 asks for the basic package info, which includes the version
			// name and the two times.
			AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo", m_bundleIdentifier, 0);
			
			m_bundleVersion = packageInfo.Get<string>("versionName");
			m_firstInstallTime = packageInfo.Get<long>("firstInstallTime");
			m_lastUpdateTime = packageInfo.Get<long>("lastUpdateTime");
		}

		// "0" stands in for a missing name or version, which also stops the getters from fetching
		// again.
		if (m_bundleIdentifier == null)
			m_bundleIdentifier = "0";
		if (m_bundleVersion == null)
			m_bundleVersion = "0";
	}

	public static string FixNull(string str)
	{
		// Turns null into an empty string and passes any other string through unchanged.
		return ( str ?? string.Empty);
	}

	static public void LogEvent(string eventId, Dictionary<string, object> common, Dictionary<string, object> parameters, DateTime eventTimestamp)
	{
	}

    void Start()
    {
        
    }
}
