using System;

/// <summary>
/// Marks a method that a trigger in the level editor may call.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class TriggerFunctionAttribute : Attribute
{
}
