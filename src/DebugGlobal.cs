using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Debug switches set in the boot scene's inspector: patch content, culling, a device-caps override and
/// property tweaks ("TypeName.member=value") applied to the live object of that type.
/// </summary>
public sealed class DebugGlobal : MonoSingleton<DebugGlobal>
{
	public bool patchContent = false;
	public bool enableCulling = true;

	public bool overrideDeviceCaps = false;
	public int deviceCapsMemLevel = 0;
	public int deviceCapsPerfLevel = 0;

	public string[] propertyTweaks = new string[0];

	/// <summary>
	/// Keeps the switches for the whole session once the core managers exist.
	/// </summary>
	public static void OnCoreInit()
	{
		if (ValidInstance(false))
		{
			DontDestroyOnLoad(Instance.transform.root.gameObject);
		}
	}

	/// <summary>
	/// Puts the inspector's device caps over those the tweak sheet gave, when asked to.
	/// </summary>
	public void SetDeviceSettings()
	{
		if (overrideDeviceCaps)
		{
			DeviceSettings.DeviceCapsMemLevel = deviceCapsMemLevel;
			DeviceSettings.DeviceCapsPerfLevel = deviceCapsPerfLevel;
		}
	}

	public static void PropDebugTweaks()
	{
		if (!ValidInstance(false))
		{
			return;
		}
		foreach (string tweak in Instance.propertyTweaks)
		{
			int eq = tweak.IndexOf('=');
			int dot = eq > 0 ? tweak.LastIndexOf('.', eq) : -1;
			if (dot <= 0)
			{
				Debug.LogWarning("DebugGlobal: bad property tweak " + tweak);
				continue;
			}
			Type type = typeof(DebugGlobal).Assembly.GetType(tweak.Substring(0, dot));
			UnityEngine.Object target = type != null ? FindObjectOfType(type) : null;
			if (target == null)
			{
				Debug.LogWarning("DebugGlobal: no live object for " + tweak);
				continue;
			}
			string member = tweak.Substring(dot + 1, eq - dot - 1);
			string value = tweak.Substring(eq + 1);
			FieldInfo field = type.GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			PropertyInfo property = field == null ? type.GetProperty(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
			Type valueType = field != null ? field.FieldType : (property != null ? property.PropertyType : null);
			if (valueType == null)
			{
				Debug.LogWarning("DebugGlobal: no member for " + tweak);
				continue;
			}
			object converted = valueType.IsEnum ? Enum.Parse(valueType, value) : Convert.ChangeType(value, valueType, System.Globalization.CultureInfo.InvariantCulture);
			if (field != null)
			{
				field.SetValue(target, converted);
			}
			else
			{
				property.SetValue(target, converted, null);
			}
		}
	}
}
