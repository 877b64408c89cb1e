/*
 * Serializable containers expose prefab, atlas and material references as public fields that Unity
 * can fill from the inspector. UIAtlases uses reflection to find its own UIAtlas and UIAtlas[]
 * fields and calls LoadMaterial or DestroyMaterial on every non-null atlas. Because both methods
 * read the fields the same way, they reach the same atlases, and a newly added atlas field is
 * covered without changing either method.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// Unity serializes these public GameObject fields, so each can be assigned in the inspector.
/// </summary>
[System.Serializable]
public sealed class UIPrefabContainer
{
	public GameObject prefabChatMessageItem;
	public GameObject prefabChatOwnMessageItem;
	public GameObject prefabChatMessageButtonItem;
	public GameObject prefabChatMessageTroopItem;
	public GameObject prefabChatJoinRequestItem;
	public GameObject prefabChatCardsItem;
	public GameObject prefabChatSystemMessageItem;
	public GameObject prefabCartelPlayerItem;
	public GameObject prefabInboxCardPanel;
	public GameObject prefabInboxTextPanel;
	public GameObject prefabInboxTwoButtonTextPanel;
	public GameObject prefabCartelInfoPanel;
	public GameObject prefabLeaderboardEntryItem;
	public GameObject prefabLeaderboardHallOfFameItem;
	public GameObject prefabLeaderboardHallOfFameHeading;
	public GameObject prefabOfferItemPanel;
	public GameObject prefabNotificationWidget;
    public GameObject prefabUIPlayer;
    public GameObject prefabAttributeChartNode;
    public GameObject prefabAttributeChartBarH;
    public GameObject prefabAttributeChartBarV;
    public GameObject prefabAttributeChartCard;
    public GameObject prefabMiniSquadCard;
    public GameObject prefabMiniSquadInfoCard;
    public GameObject prefabMiniSquadBuffCard;
    public GameObject prefabPurchasePanel_XP;
    public GameObject prefabPurchasePanel_BarrackGoldSquare;
    public GameObject prefabPurchasePanel_BarrackLevelUp;
    public GameObject prefabPurchasePanel_Separator;
    public GameObject prefabGachaPanel;
    public GameObject prefabCollectionPanel;
    public GameObject prefabMissionLadderItem;
    public GameObject prefabMissionLadderVerticalItem;
    public GameObject prefabTroopCard;
    public GameObject prefabItemGroupPanel;
    public GameObject prafabChatMuteItem;
    public GameObject prefabNewsMissionPanel;
    public GameObject prefabBattleLogItem;
    public GameObject prefabBattleLogRoundupItem;
    public GameObject prefabSquadBuilderItem;
    public GameObject prefabHQDefencePanel;
    public GameObject prefabDefenceConfirm;
    public GameObject prefabPickSquadCarousel;
    public GameObject prefabPlotHome;
    public GameObject prefabPlotPVE;
    public GameObject prefabPlotPVP;
    public GameObject prefabPlotAvailable;
    public GameObject prefabPlotChest;
    public GameObject prefabPlotEffectText;
    public GameObject prefabPlotNeedPlane;
    public GameObject prefabPlotCinema;
    public GameObject prefabArchDrop;
    public GameObject prefabPierChest;
    public GameObject prefabPlotChestOpenEffect;
    public GameObject prefabPierChestOpenEffect;
}

[System.Serializable]
public sealed class UIAtlases
{
	public UIAtlas atlasCartelIcons;
	public UIAtlas atlasSocial;
	public UIAtlas atlasLeagueIcons;
	public UIAtlas atlasUIElementsTBB;
	public UIAtlas atlasHeroItems;

    /// <summary>
    /// Type.GetFields with no flags returns the public fields, and only those whose declared type
    /// is exactly UIAtlas are kept; a field typed as a subclass would be skipped, because the match
    /// uses == rather than IsAssignableFrom.
    /// </summary>
    public void LoadAtlasMaterials()
    {

        var fields = this.GetType().GetFields();

        // ToArray reads every field value once up front. A null value, such as an unassigned
        // inspector slot, passes through the as-cast and is filtered by the check below.
        var atlases = fields.Where(f => f.FieldType == typeof(UIAtlas)).Select(f => f.GetValue(this) as UIAtlas).ToArray();

        foreach (var atlas in atlases)
        {
            if (atlas != null)
            {
                atlas.LoadMaterial();
            }
        }

        // A second pass covers fields declared as UIAtlas[], so atlases held in arrays are treated
        // the same way, with each element null-checked on its own.
        var atlasesArrays = fields.Where(f => f.FieldType == typeof(UIAtlas[])).Select(f => f.GetValue(this) as UIAtlas[]).ToArray();

        foreach (var atlasesArray in atlasesArrays)
        {
            foreach (var atlas in atlasesArray)
            {
                if (atlas != null)
                {
                    atlas.LoadMaterial();
                }
            }
        }
    }


    /// <summary>
    /// Mirrors LoadAtlasMaterials field for field but calls DestroyMaterial, so each atlas loaded
    /// there is matched here as long as the fields are not reassigned in between.
    /// </summary>
    public void DestroyAtlasMaterials()
    {
        var fields = this.GetType().GetFields();

        var atlases = fields.Where(f => f.FieldType == typeof(UIAtlas)).Select(f => f.GetValue(this) as UIAtlas).ToArray();

        foreach (var atlas in atlases)
        {
            if (atlas != null)
            {
                atlas.DestroyMaterial();
            }
        }

        var atlasesArrays = fields.Where(f => f.FieldType == typeof(UIAtlas[])).Select(f => f.GetValue(this) as UIAtlas[]).ToArray();

        foreach (var atlasesArray in atlasesArrays)
        {
            foreach (var atlas in atlasesArray)
            {
                if (atlas != null)
                {
                    atlas.DestroyMaterial();
                }
            }
        }
    }

}

/// <summary>
/// Declares no fields, so serialization stores nothing for it.
/// </summary>
[System.Serializable]
public sealed class UIFontContainer
{
}

/// <summary>
/// Each field is a Material array assigned through Unity serialization, and nothing here fixes or
/// checks the array lengths.
/// </summary>
[System.Serializable]
public sealed class UIMaterialContainer
{
	public Material[] material_GruntIcon;
	public Material[] material_AlternateGruntIconA;
	public Material[] material_AlternateGruntIconB;
	public Material[] material_CommanderIcon;
	public Material[] material_BossIcon;
}
