using System;

/// <summary>
/// Marks a component that scene data refers to, with the name it is listed under and whether it is
/// required.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SceneReferenceAttribute : Attribute
{
	public SceneReferenceAttribute(string referenceName, bool required)
	{
	}
}
