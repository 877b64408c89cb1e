using System.Collections.Generic;

/// <summary>
/// The global chat's pool of players whose messages the player has muted, by profile ID with the
/// name they had. The mutes are kept in PlayerPrefs, one "ID tab name" line each.
/// </summary>
public class ChatGlobalMessagePool : MonoSingletonAuto<ChatGlobalMessagePool>
{
	private static readonly string preferenceKey = "UI_Chat_Mutes";

	private Dictionary<MetaID, string> mutes;

	public bool GetHasMutes()
	{
		return GetMutes().Count > 0;
	}

	/// <summary>
	/// The muted players: profile ID and name.
	/// </summary>
	public Dictionary<MetaID, string> GetMutes()
	{
		if (mutes == null)
		{
			mutes = new Dictionary<MetaID, string>();
			string stored = PlayerPrefsHelper.ReadString(preferenceKey, string.Empty);
			foreach (string line in stored.Split('\n'))
			{
				string[] fields = line.Split(new char[] { '\t' }, 2);
				if (fields[0].Length > 0)
				{
					mutes[(MetaID)fields[0]] = (fields.Length > 1) ? fields[1] : string.Empty;
				}
			}
		}
		return mutes;
	}

	public void Unmute(MetaID profileID)
	{
		if (GetMutes().Remove(profileID))
		{
			Save();
		}
	}

	private void Save()
	{
		List<string> lines = new List<string>();
		foreach (KeyValuePair<MetaID, string> mute in mutes)
		{
			lines.Add((string)mute.Key + "\t" + mute.Value.Replace('\n', ' ').Replace('\t', ' '));
		}
		PlayerPrefsHelper.WriteString(preferenceKey, string.Join("\n", lines.ToArray()));
	}
}
