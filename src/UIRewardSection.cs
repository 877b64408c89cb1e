/*
 * Fills a mission pop-up's reward area for one stage. Bind must run first, because it looks up the
 * icon container, the icon images and the card grid by name, and Populate and CleanUp use those
 * references. Populate clears the previous cards and then shows up to three display icons. It also
 * shows mini cards for the expansion of the first win reward, one per grid column, and CleanUp
 * destroys those cards again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rewards part of a mission pop-up for one stage: either the stage's display reward icons or
/// mini cards of what its win reward expands to (at most one card per card slot).
/// </summary>
public sealed class UIRewardSection
{
	private static readonly int maxIcons = 3;

	private static readonly float miniCardHeight = 110f;

	private UIElement uiElementIcons;

	private UIImage[] uiImageIcons = new UIImage[maxIcons];

	private UIGrid uiGridCards;

	private List<XUIMiniSquadCard> miniCards = new List<XUIMiniSquadCard>();

	public void Bind(GameObject root)
	{
		uiElementIcons = Helper.FindInChildren<UIElement>(root, "Grid: Reward Icons");
		for (int i = 0; i < maxIcons; i++)
		{
			uiImageIcons[i] = Helper.FindInChildren<UIImage>(root, "Image: Reward_" + i.ToString());
		}
		uiGridCards = Helper.FindInChildren<UIGrid>(root, "Grid: Reward Cards");
	}

	public void Populate(string missionUID, int stage, bool showDisplayReward, bool showWinReward)
	{
		CleanUp();
		MetaMissionData missionData = MonoSingletonAuto<MissionManager>.Instance.FindMission(missionUID);
		// A missing mission or an out-of-range stage gives null stage data, and then both the
		// icons and the cards are collapsed.
		MetaStageData stageData = (missionData != null && stage >= 0 && stage < missionData.stages.Count) ? missionData.stages[stage] : null;
		string[] displayReward = (stageData != null && showDisplayReward) ? stageData.displayReward : null;
		uiElementIcons.Visibility = (displayReward != null) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
		for (int i = 0; i < maxIcons; i++)
		{
			// Example: with two sprite names, icons 0 and 1 are shown and icon 2 is collapsed. Any
			// names beyond the third are ignored.
			bool shown = displayReward != null && i < displayReward.Length;
			uiImageIcons[i].Visibility = shown ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
			if (shown)
			{
				uiImageIcons[i].AtlasSprite = displayReward[i];
			}
		}
		List<string> rewards = null;
		if (stageData != null && showWinReward && stageData.winReward != null && stageData.winReward.Length > 0)
		{
			// Only the first win reward entry is expanded.
			rewards = MetaGachaManager.ExpandReward(1, stageData.winReward[0], missionUID, true);
		}
		uiGridCards.Visibility = (rewards != null && rewards.Count > 0) ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;
		if (rewards == null)
		{
			return;
		}
		// A grid with no column definitions still counts as one slot, matching the grid's single
		// default column. Rewards beyond the slot count get no card.
		int slots = Mathf.Max(1, uiGridCards.ColumnDefinitions.Count);
		for (int i = 0; i < rewards.Count && i < slots; i++)
		{
			XUIMiniSquadCard miniCard = new XUIMiniSquadCard();
			miniCard.CreateAndBind(true);
			miniCard.SetSizeFromHeight(miniCardHeight);
			miniCard.Populate(rewards[i], true, false);
			miniCard.EnabledPreviewOnClick();
			UIElement element = miniCard.GetUIElement();
			// Each card goes in the column matching its index, so every slot holds at most one
			// card.
			element.Column = i;
			Helper.SetLayer(element.gameObject, uiGridCards.gameObject.layer, true);
			uiGridCards.AddChild(element);
			miniCards.Add(miniCard);
		}
	}

	public void CleanUp()
	{
		foreach (XUIMiniSquadCard miniCard in miniCards)
		{
			// The element is read before the card's own CleanUp runs, and only a non-null element
			// is destroyed from the grid.
			UIElement element = miniCard.GetUIElement();
			miniCard.CleanUp();
			if (element != null)
			{
				uiGridCards.DestroyChild(element);
			}
		}
		miniCards.Clear();
	}
}
