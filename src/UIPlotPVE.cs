/*
 * Drives a single PvE island plot. It binds child widgets from a prefab, fills them from the
 * assigned mission's current stage, and animates the skill level counting up after a stage change.
 * SetMissionUID runs InstallPlotUI, which looks up the mission and its stat, picks resource icons
 * or a mini squad card for the stage reward, and decides whether per-frame updates are needed.
 * Update then calls UpdatePlotUI while constantUpdate is set, either refreshing a countdown in the
 * name or stepping the level text. ClearMissionUID hides the UI and disables the component.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class UIPlotPVE : UIPlotBase
{
    private UIImage imageIconMain;
    private UIButton iconButton;
    private UIImage imageIconLevel;
    private UIImage imageIconAlert;
    private UITextBlock textBlockLevel;
    private UITextBlock textBlockName;
    private UIGrid rewardGrid;
    /// <summary>
    /// Three fixed slots, so PopulateResourceIcons can fill at most three display rewards.
    /// </summary>
    private UIImage[] imageResourceRewards = new UIImage[3];
    private XUIMiniSquadCard rewardMiniCard;
    private Transform arrowTransform;

    private MetaMissionData missionData;

    /// <summary>
    /// Set by InstallPlotUI and cleared by UpdatePlotUI when the level animation ends; it gates the
    /// per-frame work in Update.
    /// </summary>
    private bool constantUpdate = false;

    /// <summary>
    /// The level shown during the count-up; UpdatePlotUI raises it toward currentSkillLevel.
    /// </summary>
    private int previousSkillLevel;
    private int currentSkillLevel;
    /// <summary>
    /// Fixed for the whole animation, so the growth rate per frame scales with the total level gap.
    /// </summary>
    private int skillLevelDiff;

    public UIPlotPVE()
    {
    }

    public override void Bind(ArchGrid grid)
    {
        base.Bind(grid, MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotPVE);

        plotTypeString = "PVESingleIsland";

        iconButton = Helper.FindInChildren<UIButton>(this, "IconButton");
        imageIconLevel = Helper.FindInChildren<UIImage>(this, "Image:IconLevel");
        textBlockLevel = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Level");
        textBlockName = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Name");
        rewardGrid = Helper.FindInChildren<UIGrid>(this, "Grid:Reward");
        imageResourceRewards[0] = Helper.FindInChildren<UIImage>(this, "Image:ResourceReward0");
        imageResourceRewards[1] = Helper.FindInChildren<UIImage>(this, "Image:ResourceReward1");
        imageResourceRewards[2] = Helper.FindInChildren<UIImage>(this, "Image:ResourceReward2");
        arrowTransform = Helper.FindInChildren<Transform>(this, "ISL_BlockArrowGeo");

        textBlockLevel.Text = string.Empty;
        textBlockName.Text = "PVE";

        // Stays disabled until SetMissionUID assigns a mission, so Update does no work for an
        // empty plot.
        enabled = false;
    }

    private void PopulateCard(List<string> rewards)
    {
        // The card is created once and reused; later calls only clean and repopulate it.
        if (rewardMiniCard == null)
        {
            rewardMiniCard = new XUIMiniSquadCard();
            GameObject card = rewardMiniCard.CreateAndBind();
            rewardMiniCard.SetSizeFromHeight(rewardGrid.Height);

            UIElement uiElem = rewardMiniCard.GetUIElement();
            Helper.SetLayer(uiElem.gameObject, 14);
            rewardGrid.AddChild(uiElem);

            UIElement[] elements = card.GetComponentsInChildren<UIElement>();
            foreach (UIElement elem in elements)
            {
                elem.ZIndex *= 5;
            }
        }

        rewardMiniCard.CleanUp();
        // Shows only the first reward; the caller checks that the list is not empty.
        rewardMiniCard.Populate(rewards[0]);

        imageIconLevel.Offset = new Vector2(41.9f, -106.7f);
        textBlockLevel.Offset = imageIconLevel.Offset + new Vector2(0.4f, -1.4f);
    }

    private void PopulateResourceIcons(string[] rewards)
    {
        int numIcons = rewards.Length;
        // Icons are 40 units apart and centred on zero: for three icons the leftmost offset is
        // -40, giving -40, 0 and 40; for one icon it is 0.
        float leftmostOffset = (numIcons-1) * (-40f / 2f);  // Centered

        for (int i = 0; i < numIcons; i++)
        {
            imageResourceRewards[i].AtlasSprite = rewards[i];
            imageResourceRewards[i].Offset = new Vector2(leftmostOffset + i * 40f, -51f);
            imageResourceRewards[i].gameObject.SetActive(true);
        }

        // Places the level badge 33.3 units right of the last icon, e.g. at 73.3 for three icons
        // and at 33.3 for one.
        imageIconLevel.Offset = new Vector2(leftmostOffset + (numIcons-1) * 40f + 33.3f, -84.7f);
        textBlockLevel.Offset = imageIconLevel.Offset + new Vector2(0.4f, -1.4f);
    }

    private void EnableUI(bool enabled)
    {
        uiRoot.gameObject.SetActive(enabled);
        arrowTransform.gameObject.SetActive(enabled);
    }

    private void InstallPlotUI(bool updateCard, int previousStage)
    {
        missionData = MonoSingletonAuto<MissionManager>.Instance.FindMission(missionUID);
        MetaMissionStat stat = MonoSingletonAuto<ProfileManager>.Instance.GetMissionStatOrBlank(missionUID);
        string missionName = TextManager.Msg(missionData.name);
        if (missionData.IsModeCycling())
        {
            missionName += " - " + MenuMode_Helpers.FormatTimeShort(missionData.GetPlayPeriodLeft());
        }

        currentSkillLevel = missionData.stages[stat.Stage].skillLevel;
        previousSkillLevel = missionData.stages[previousStage].skillLevel;
        skillLevelDiff = currentSkillLevel - previousSkillLevel;

        textBlockName.Text = missionName;
        // Starts from the previous stage's level so UpdatePlotUI can count up to the current one.
        textBlockLevel.Text = missionData.stages[previousStage].skillLevel.ToString();
        textBlockLevel.Scale = Vector2.one;

        // A stage change needs frames for the count-up; a reset period needs them for the
        // countdown in the name.
        if (stat.Stage != previousStage)
        {
            constantUpdate = true;
        }
        else if (missionData.HasResetPeriod())
        {
            // gotta update every frame
            constantUpdate = true;
        }
        else
        {
            constantUpdate = false;
        }

        int stage = 0;
        if (stat != null)
        {
            stage = stat.Stage;
        }

        MetaStageData mstage = missionData.stages[stage];
        List<string> rewards = new List<string>();
        bool p = false;

        if (mstage.winReward != null)
        {
            // Only the first win reward is expanded into reward strings.
            rewards.AddRange(MetaGachaManager.ExpandReward((UserRankData.Rank)1, 5, mstage.winReward[0], ref p, missionData.hash));
        }

        // All slots are hidden first so icons left over from a previous mission do not linger.
        imageResourceRewards[0].gameObject.SetActive(false);
        imageResourceRewards[1].gameObject.SetActive(false);
        imageResourceRewards[2].gameObject.SetActive(false);

        // DisplayReward takes priority
        if (mstage.displayReward != null)
        {
            PopulateResourceIcons(mstage.displayReward);
        }
        else if (rewards.Count > 0 && updateCard)
        {
            // The card is rebuilt only when the mission UID changed, not when the same mission is
            // refreshed.
            PopulateCard(rewards);
        }
    }

    private void UpdatePlotUI()
    {
        if ((missionUID != string.Empty) && (missionData != null))
        {
            // A reset period takes precedence, so for such missions the name countdown refreshes
            // every frame and the level animation does not run.
            if (missionData.HasResetPeriod())
            {
                string missionName = TextManager.Msg(missionData.name);
                missionName += " - " + MenuMode_Helpers.FormatTimeShort(missionData.GetPlayPeriodLeft());
                textBlockName.Text = missionName;
            }
            else if (currentSkillLevel != previousSkillLevel)
            {
                Vector2 scale = textBlockLevel.Scale;

                if (scale.x >= 3f)
                {
                    scale = Vector2.one;
                }

                // Grows the level text by 2 × deltaTime × skillLevelDiff per frame; e.g. a gap of
                // 2 at 0.016 s per frame adds 0.064, so each step from scale 1 to 3 takes about 32
                // frames.
                scale.x += 2f * Time.deltaTime * skillLevelDiff;
                scale.y += 2f * Time.deltaTime * skillLevelDiff;

                // Once the scale passes 3 it is clamped there and the shown level advances by one;
                // the next frame sees 3 and restarts from 1.
                if (scale.x > 3f)
                {
                    scale.x = 3f;
                    scale.y = 3f;

                    previousSkillLevel++;
                }

                textBlockLevel.Scale = scale;
                textBlockLevel.Text = previousSkillLevel.ToString();
            }
            else if (currentSkillLevel == previousSkillLevel)
            {
                textBlockLevel.Scale = Vector2.one;
                textBlockLevel.Text = currentSkillLevel.ToString();
                // The animation is finished, so Update stops calling this method.
                constantUpdate = false;
            }
        }
    }

    public override void SetMissionUID(string UID, int previousStage)
    {
        // Compares against the current missionUID before the base call, so updateCard is true only
        // when a different mission is assigned.
        bool updateCard = (UID != missionUID);
        base.SetMissionUID(UID, previousStage);

        InstallPlotUI(updateCard, previousStage);
        UpdatePlotUI();
        EnableUI(true);
        enabled = true;
    }

    public override void ClearMissionUID()
    {
        missionUID = string.Empty;
        EnableUI(false);
        // Disabling the component stops Update and its per-frame refresh.
        enabled = false;
    }

    public override void OnClick()
    {
        base.OnClick();
        Fabric.EventManager.Instance.PostEvent("Hud/Select");
    }

    public override void OnRelease()
    {
        base.OnRelease();

        if (missionUID != string.Empty)
        {
            MonoSingleton<MenuController>.Instance.ShowAttackDialog(missionUID);
        }
    }

    public override void UpdateRotationScale()
    {
        base.UpdateRotationScale();

        Color fontColor = textBlockName.FontColour;
        // The name fades as the perspective scale grows: when buttonPerspectiveScale ×
        // DefinitionScalar is 0.01 alpha is 1, at 0.02 it is 0.5, and from 0.03 it is 0.
        fontColor.a = Mathf.Clamp(1.5f - buttonPerspectiveScale * UIManager.DefinitionScalar * 50, 0f, 1f);
        textBlockName.FontColour = fontColor;
    }

    public override void Update()
    {
        base.Update();

        if (constantUpdate)
        {
            UpdatePlotUI();
        }
    }

    public void CleanUp()
    {
        if (rewardMiniCard != null)
        {
            // Cleans the card only if PopulateCard ever created it.
            rewardMiniCard.CleanUp();
        }
    }
}
