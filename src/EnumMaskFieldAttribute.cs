using System;

/// <summary>
/// Shows an enum field as a set of flags of the given enum type in the inspector.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class EnumMaskFieldAttribute : Attribute
{
	public EnumMaskFieldAttribute(Type enumType)
	{
	}
}
