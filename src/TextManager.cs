using System;
using System.Collections.Generic;

/// <summary>
/// The localised text database: messages by key, as LanguageManager loads them from the text data
/// file of the chosen language. A key may be remapped to another (A/B tests), and tokens such as
/// "&lt;NUMENEMIES&gt;" in a message are filled by the delegates registered for them. The manager
/// object is made with the others at start; the database itself is shared by static members.
/// </summary>
public sealed class TextManager : MonoSingletonAuto<TextManager>
{
	/// <summary>
	/// Gives the text for token found in the message of key.
	/// </summary>
	public delegate string TokenDelegate(string token, string key);

	static Dictionary<string, string> messages = new Dictionary<string, string>();
	static string language = string.Empty;
	static Dictionary<string, string> keyRemaps = new Dictionary<string, string>();
	static Dictionary<string, TokenDelegate> tokenDelegates = new Dictionary<string, TokenDelegate>();

	/// <summary>
	/// Replaces the whole database with table, in language.
	/// </summary>
	public static void Load(Dictionary<string, string> table, string lang)
	{
		messages = table != null ? new Dictionary<string, string>(table) : new Dictionary<string, string>();
		language = lang ?? string.Empty;
	}

	/// <summary>
	/// The language the loaded database is in.
	/// </summary>
	public static string GetLanguage()
	{
		return language;
	}

	/// <summary>
	/// Each entry "KEY:OTHER_KEY" makes the message of OTHER_KEY answer for KEY. Entries without a
	/// colon are skipped; the remaps given replace the earlier ones.
	/// </summary>
	public static void SetMsgKeyRemaps(string[] remaps)
	{
		keyRemaps = new Dictionary<string, string>();
		if (remaps == null)
		{
			return;
		}
		foreach (string remap in remaps)
		{
			if (string.IsNullOrEmpty(remap))
			{
				continue;
			}
			int colon = remap.IndexOf(':');
			if (colon > 0 && colon < remap.Length - 1)
			{
				keyRemaps[remap.Substring(0, colon).Trim()] = remap.Substring(colon + 1).Trim();
			}
		}
	}

	/// <summary>
	/// The key to look up for key: its remap when that message exists, else key itself.
	/// </summary>
	static string Resolve(string key)
	{
		string remapped;
		if (keyRemaps.TryGetValue(key, out remapped) && messages.ContainsKey(remapped))
		{
			return remapped;
		}
		return key;
	}

	public static bool GetHasMessage(string key)
	{
		return !string.IsNullOrEmpty(key) && messages.ContainsKey(Resolve(key));
	}

	/// <summary>
	/// The message of key; a key with no message gives the key itself, so the gap shows.
	/// </summary>
	public static string Msg(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		string text;
		if (messages.TryGetValue(Resolve(key), out text) && text != null)
		{
			return text;
		}
		return key;
	}

	/// <summary>
	/// The message of key with every registered token in it replaced by its delegate's text.
	/// </summary>
	public static string TokenisedMsg(string key)
	{
		string text = Msg(key);
		foreach (KeyValuePair<string, TokenDelegate> pair in tokenDelegates)
		{
			if (text.IndexOf(pair.Key, StringComparison.Ordinal) >= 0)
			{
				text = text.Replace(pair.Key, pair.Value(pair.Key, key) ?? string.Empty);
			}
		}
		return text;
	}

	/// <summary>
	/// Registers the delegate that fills token; a later registration for the same token replaces it.
	/// </summary>
	public static void RegisterTokenDelegate(string token, TokenDelegate tokenDelegate)
	{
		if (string.IsNullOrEmpty(token))
		{
			return;
		}
		if (tokenDelegate == null)
		{
			tokenDelegates.Remove(token);
		}
		else
		{
			tokenDelegates[token] = tokenDelegate;
		}
	}
}
