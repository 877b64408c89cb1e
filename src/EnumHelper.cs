using System;

/// <summary>
/// Enum names and values by type, for enums named in data files.
/// </summary>
public static class EnumHelper
{
	public static string[] EnumNames(Type enumType)
	{
		return Enum.GetNames(enumType);
	}

	/// <summary>
	/// The value of the member named name (exact case); throws if there is none.
	/// </summary>
	public static int EnumIntValue(Type enumType, string name)
	{
		return Convert.ToInt32(Enum.Parse(enumType, name));
	}

	public static bool Contains(Type enumType, string name)
	{
		return Array.IndexOf(Enum.GetNames(enumType), name) >= 0;
	}

	/// <summary>
	/// The name of the member with that value, or the number itself when none has it.
	/// </summary>
	public static string EnumName(Type enumType, int value)
	{
		return Enum.GetName(enumType, Enum.ToObject(enumType, value)) ?? value.ToString();
	}
}
