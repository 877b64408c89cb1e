using System;
using System.Collections.Generic;
using System.Linq;

public class QuestManager : MonoSingletonAuto<QuestManager>
{
	public List<Item> questList = new List<Item>();

	public int EnumerateData()
	{
		return 1;
	}

	// Public method to load data based on enumeration bitmask
	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("Quests.JSON", delegate(string data)
		{
            // The load runs asynchronously, so questList keeps its old contents until the callback
            // replaces it.
            questList = ZALVATIAJson.ToObject<List<Item>, ListItem>(data, ZALVATIAJson.JsonLib.UnityJson);
		});
	}

	/// <summary>
	/// Quests are checked in file order; the first one that is not collected and is visible, with
	/// an empty visibility meaning always visible, is returned. If there is none, the result is
	/// null.
	/// </summary>
	public Item FindCurrentQuest()
	{
		var questCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscQuest");

		if (questList != null)
		{
			foreach (var quest in questList)
			{
				if (questCard == null || !questCard.Collection.Contains(quest.UID))
				{
					if (string.IsNullOrEmpty(quest.visibility) == true ||
						MonoSingletonAuto<ProfileManager>.Instance.EvaluateExpressionBool(quest.visibility))
					{
						return quest;
					}
				}
			}
		}
		return null;
	}

	public bool QuestCollected(string uid)
	{
		var questCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("miscQuest");

		// A UID not in the list, or a null quest list, reports true, the same as a collected
		// quest.
		foreach (var quest in questList ?? Enumerable.Empty<Item>())
		{
			if (quest.UID == uid)
			{
				if (questCard == null || !questCard.Collection.Contains(quest.UID))
				{
					return false;
				}
			}
		}

		return true;
	}

	public string[] GetReward(string uid)
	{
		// This returns null when no quest has the UID, or the quest list is null; the first match
		// wins if UIDs repeat.
		return (from quest in questList ?? Enumerable.Empty<Item>() where quest.UID == uid select quest.reward).FirstOrDefault();
	}

	[Serializable]
	public sealed class Item
	{
		/// <summary>
		/// The unique identifier.
		/// </summary>
		public string UID = string.Empty;

		/// <summary>
		/// The tutorial criteria string.
		/// </summary>
		public string visibility = string.Empty;

		public string criteria = string.Empty;

		public string[] reward;

		public string[] helper;

		/// <summary>
		/// Check the <see cref="criteria"/> against the <see cref="ProfileManager"/>.
		/// </summary>
		/// <returns>True if all the criteria are met.</returns>
		public bool CriteriaMet()
		{
			return MonoSingletonAuto<ProfileManager>.Instance.EvaluateExpressionBool(criteria);
		}
	}

	public class ListItem
	{
		public List<Item> data;
	}
}
