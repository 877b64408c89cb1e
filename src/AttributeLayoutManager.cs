/*
 * Loads the attribute-card layout JSON from the server and turns each entry into an Item, then
 * sorts the items into hero and base lists by their tree value. Before sorting, each Item caches
 * two values taken from the card definitions: its highest level and the level it needs for forward
 * links. Items can also find the player's owned card and its definition by the prefix of their
 * friendlyID.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class AttributeLayoutManager : MonoSingletonAuto<AttributeLayoutManager>
{
	#region UI Classes
	[System.Serializable]
	public sealed class Item
	{
		#region Properties
		public string friendlyID = "";
		public uint row = 0;
		public uint column = 0;
		public int[] linkBack = null;
		public int[] linkForward = null;
		public int tree = 0;	//0=invisible, 1=hero tree, 2=basic tree
		/// <summary>
		/// Set by CacheData; stays 0 when there are no forward links or no matching create
		/// requirement.
		/// </summary>
		public uint linkForwardLevel = 0;
		public int maxLevel = 0;
		public bool isUnlocked = false;
		#endregion	//Properties

		#region Methods
		public void CacheData()
		{
			ResolveMaxLevel();
			ResolveLinkForwardLevel();
		}

		private void ResolveMaxLevel()
		{
			maxLevel = 0;
			// Walks the level-up chain from the "_0" definition: for "ATK", start at "ATK_0" and
			// follow levelUpID until a definition has a null or empty levelUpID, whose level
			// becomes maxLevel. If "_0" is missing, maxLevel stays 0.
			AttributeCardDefinition cDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(string.Format("{0}_{1}", friendlyID, 0));
			while (cDef != null)
			{
				if ((cDef.levelUpID == null) || ((cDef.levelUpID != null) && (cDef.levelUpID.Length == 0)))
				{
					maxLevel = cDef.level;
					break;
				}
				cDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(cDef.levelUpID);
			}
		}

		private void ResolveLinkForwardLevel()
		{
			this.linkForwardLevel = 0;
			if ((linkForward != null) && (linkForward.Length > 0))
			{
				//get forward level, if it exists
				var attDefsEnum = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<AttributeCardDefinition>();
				foreach (var attDef in attDefsEnum)
				{
					// Only definitions with more than one create requirement are scanned. The
					// first requirement starting with friendlyID wins, and its second
					// underscore-separated part is parsed: "ATK_3" gives 3. uint.Parse throws if
					// that part isn't numeric.
					if ((attDef.createRequirement != null) && (attDef.createRequirement.Length > 1))
					{
						foreach (string createReq in attDef.createRequirement)
						{
							if (createReq.StartsWith(friendlyID))
							{
								string[] data = createReq.Split('_');
								if ((data != null) && (data.Length > 1))
								{
									this.linkForwardLevel = uint.Parse(data[1]);
									return;
								}
							}
						}
					}
				}
			}
		}

		public MetaCard GetCard()
		{
			// Matches by prefix, so this returns the first profile card whose FID starts with
			// friendlyID, or null if none does.
			MetaCard metaCard = MonoSingletonAuto<ProfileManager>.Instance.cards.Find(x => x.FID.StartsWith(friendlyID));
			return metaCard;
		}

		/// <summary>
		/// With orBaseCard set, falls back to the level 0 definition when no owned card matches.
		/// </summary>
		public AttributeCardDefinition GetCardDef(bool orBaseCard=false)
		{
			MetaCard metaCard = MonoSingletonAuto<ProfileManager>.Instance.cards.Find(x => x.FID.StartsWith(friendlyID));
			if (metaCard != null)
			{
				return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(metaCard.FID);
			}
			else if (orBaseCard)
			{
				return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(string.Format("{0}_0", friendlyID));
			}
			else
			{
				return null;
			}
		}

		public AttributeCardDefinition GetBaseCardDef()
		{
			return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>(string.Format("{0}_0", friendlyID));
		}
		#endregion	//Methods
	}

	public class ListItem
	{
		public List<Item> data;
	}
#endregion	//UI Classes

#region Properties
	public List<Item> baseLayoutItems = new List<Item>();
	public List<Item> heroLayoutItems = new List<Item>();
#endregion	//Properties

#region Methods
	public int EnumerateData()
	{
		return 1;
	}

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("AttributeCardsLayout.JSON",
				new ServerDataManager.ServerResponseDataFile(delegate(string data)
				{
					// Runs when the server delivers the file. Items with tree 0, or any value
					// other than 1 or 2, are cached but not stored.
					List<Item> tmpDef = ZALVATIAJson.ToObject<List<Item>, ListItem>(data, ZALVATIAJson.JsonLib.UnityJson);
					foreach (var itemD in tmpDef)
					{
						itemD.CacheData();
						switch (itemD.tree)
						{
							case 0:
								break;

							case 1:
								heroLayoutItems.Add(itemD);
								break;

							case 2:
								baseLayoutItems.Add(itemD);
								break;
						}
					}
				}));
	}
#endregion	//Methods
}
