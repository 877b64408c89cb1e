using System;

/// <summary>
/// Marks a component that scene data refers to, with the name it is listed under and whether it is
/// required.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SceneReferenceAttribute : Attribute
{
	public readonly string referenceName;
	public readonly bool required;

	public SceneReferenceAttribute(string referenceName, bool required)
	{
		this.referenceName = referenceName;
		this.required = required;
	}
}
