using System.Collections.Generic;

/// <summary>
/// The global chat's pool of players whose messages the player has muted. The mutes are kept in
/// PlayerPrefs as the muted players' profile IDs, one per line.
/// </summary>
public class ChatGlobalMessagePool : MonoSingletonAuto<ChatGlobalMessagePool>
{
	private static readonly string preferenceKey = "UI_Chat_Mutes";

	private List<string> mutes;

	public bool GetHasMutes()
	{
		return GetMutes().Count > 0;
	}

	/// <summary>
	/// The profile IDs of the muted players, in the order they were muted.
	/// </summary>
	public List<string> GetMutes()
	{
		if (mutes == null)
		{
			mutes = new List<string>();
			string stored = PlayerPrefsHelper.ReadString(preferenceKey, string.Empty);
			foreach (string id in stored.Split('\n'))
			{
				if (id.Length > 0)
				{
					mutes.Add(id);
				}
			}
		}
		return mutes;
	}

	public void Mute(string profileID)
	{
		if (!string.IsNullOrEmpty(profileID) && !GetMutes().Contains(profileID))
		{
			mutes.Add(profileID);
			Save();
		}
	}

	public void Unmute(string profileID)
	{
		if (GetMutes().Remove(profileID))
		{
			Save();
		}
	}

	private void Save()
	{
		PlayerPrefsHelper.WriteString(preferenceKey, string.Join("\n", mutes.ToArray()));
	}
}
