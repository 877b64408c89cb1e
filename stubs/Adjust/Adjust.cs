// Stand-in for the Adjust attribution SDK (com.adjust.sdk): analytics is inert here. Starting and
// tracking only log; no attribution is ever received, so the attribution delegate is never called.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox,
		Production
	}

	public enum AdjustLogLevel
	{
		Warn
	}

	/// <summary>An attribution as the SDK would report it; none is reported here.</summary>
	public class AdjustAttribution
	{
	}

	public class AdjustConfig
	{
		internal AdjustEnvironment environment;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			this.environment = environment;
		}

		public void setLogLevel(AdjustLogLevel logLevel)
		{
		}

		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName)
		{
		}
	}

	public class AdjustEvent
	{
		internal string eventToken;
		internal readonly Dictionary<string, string> partnerParameters = new Dictionary<string, string>();

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		public void addPartnerParameter(string key, string value)
		{
			partnerParameters[key] = value;
		}
	}

	public class Adjust
	{
		public static void start(AdjustConfig adjustConfig)
		{
			Debug.Log("[Adjust] start (" + adjustConfig.environment + ")");
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			Debug.Log("[Adjust] event " + adjustEvent.eventToken + " with " + adjustEvent.partnerParameters.Count + " partner parameter(s)");
		}
	}
}
