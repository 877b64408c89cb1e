/*
 * Pairs a multi-action name with its action string, marked serializable.
 */
using System;

[Serializable]
public class AIMultiAction
{
	public string multiActionName = string.Empty;
	public string actionString = string.Empty;

	public AIMultiAction(string _multiActionName, string _actionString)
	{
		multiActionName = _multiActionName;
		actionString = _actionString;
	}
}
