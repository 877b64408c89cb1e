/*
 * Builds one player row from a prefab and fills it with a player's name, league, info line, level
 * and trophies. CreateAndBind must run first: it creates the prefab inside a stack panel, caches
 * the child widgets and binds a separate menu button to OnClickMenu. Populate chooses the
 * background and the source of the level by checking whether the profile ID matches the local
 * player's. The fields are protected and several methods are virtual, so subclasses can reach the
 * widgets and supply the menu-click, VIP and cleanup behaviour.
 */
using UnityEngine;

public class PlayerInfoPanel
{
    protected GameObject goPanel = null;

    protected UIBorder uiBorderBackground = null;
    protected UIBorder uiBorderAvatarEdge = null;
    protected UIImage uiImageLeagueMajor = null;
    protected UIImage uiImageLeagueMinor = null;
    protected UIImage uiImageInfoIcon = null;
    protected UITextBlock uiTextBlockLeaderboard = null;
    protected UISystemText uiSystemTextName = null;
    protected UISystemText uiSystemTextInfo = null;
    protected UITextBlock uiTextBlockLevel = null;
    protected UITextBlock uiTextBlockTrophies = null;
    protected UIGrid uiGridLevel = null;
    protected UIGrid uiGridVIP = null;
    protected UIImage uiImageVIP = null;

    protected XUIButton buttonMenu = new XUIButton();

    private static readonly Color colorDefaultBackground = new Color32(230, 223, 201, 255);
    private static readonly Color colorOwnBackground = new Color32(143, 211, 137, 255);
    /// <summary>
    /// Every field used by the other methods is assigned here, so this call must come first.
    /// </summary>
    public void CreateAndBind(UIStackPanel uiParent)
    {
        goPanel = GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabCartelPlayerItem);
        UIElement uiElt = goPanel.GetComponent<UIElement>();
        uiParent.AddChild(uiElt);
        
        uiBorderBackground = Helper.FindInChildren<UIBorder>(goPanel, "Border: Background");
        uiBorderAvatarEdge = Helper.FindInChildren<UIBorder>(goPanel, "Border: Avatar Edge");
        uiImageLeagueMajor = Helper.FindInChildren<UIImage>(goPanel, "Image: League Major");
        uiImageLeagueMinor = Helper.FindInChildren<UIImage>(goPanel, "Image: League Minor");
        uiImageInfoIcon = Helper.FindInChildren<UIImage>(goPanel, "Image: Info Icon");
        uiTextBlockLeaderboard = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Leaderboard");
        uiSystemTextName = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Name");
        uiSystemTextInfo = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Info");
        uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Level");
        uiTextBlockTrophies = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Trophies");
        uiGridLevel = Helper.FindInChildren<UIGrid>(goPanel, "Grid: Level");
        uiImageVIP = Helper.FindInChildren<UIImage>(goPanel, "Image: VIP");
        uiGridVIP = Helper.FindInChildren<UIGrid>(goPanel, "Grid: VIP");

        // Only the child menu button is clickable here, with an image-brightness animation, unlike
        // the cartel panel, where the whole row acts as the button.
        buttonMenu.Bind(Helper.FindInChildren<UIButton>(goPanel, "Button: Menu"), OnClickMenu, XUIButton.StateType.AnimateImageBrightness);
        buttonMenu.InstallEventHandlers();
    }

    /// <summary>
    /// Rewrites every widget it touches, so a row can be filled again for another player.
    /// </summary>
    public void Populate(MetaUTF8String playerName, int playerLeague, MetaUTF8String playerInfoText, UIAtlas playerInfoIconAtlas, string playerInfoIconAtlasSprite, int playerXP, int playerTrophies, MetaID playerProfileID, string playerFaceBookID, int playerVIPTokens, string position, bool showMenu)
    {
        uiTextBlockLeaderboard.Text = position;
        uiSystemTextName.Text = playerName;
        
        string iconSpriteMajor;
        string iconSpriteMinor;
        // Turns one league index into two sprite names, one for each league image.
        MenuMode_Helpers.GetLeagueIconsFromIndex(playerLeague, out iconSpriteMajor, out iconSpriteMinor);
        uiImageLeagueMajor.AtlasSprite = iconSpriteMajor;
        uiImageLeagueMinor.AtlasSprite = iconSpriteMinor;
        
        uiSystemTextInfo.Text = playerInfoText;

        // Same rule as the cartel position icon: the icon shows only with a non-null atlas and a
        // non-empty sprite name, and collapses otherwise.
        if ((playerInfoIconAtlas != null) && (playerInfoIconAtlasSprite != null) && (playerInfoIconAtlasSprite.Length > 0))
        {
            uiImageInfoIcon.Atlas = playerInfoIconAtlas;
            uiImageInfoIcon.AtlasSprite = playerInfoIconAtlasSprite;
            uiImageInfoIcon.Visibility = UIElement.VisibilityType.Visible;
        }
        else
        {
            uiImageInfoIcon.Visibility = UIElement.VisibilityType.Collapsed;
        }

        int level;
        float levelXPProgress;
        Color colourLevel;
        // For the local player, the level comes from GetHeroXPProgress and playerXP is ignored.
        // For anyone else, the level is derived from playerXP.
        if (playerProfileID == ProfileManager.Instance.GetAnalID())
        {
            MenuMode_Helpers.GetHeroXPProgress(out level, out levelXPProgress, out colourLevel);
            uiBorderBackground.Colour = colorOwnBackground;
        }
        else
        {
            MenuMode_Helpers.GetXPProgress(playerXP, out level, out levelXPProgress, out colourLevel);
            uiBorderBackground.Colour = colorDefaultBackground;
        }

        uiTextBlockLevel.Text = MenuMode_Helpers.FormatNumber(level);

        uiTextBlockTrophies.Text = MenuMode_Helpers.FormatNumber(playerTrophies);

        // The menu button appears only when showMenu is true.
        buttonMenu.SetActive(showMenu);

        uiImageVIP.Atlas = MenuController.Instance.uiAtlases.atlasUIElementsTBB;
        uiImageVIP.AtlasSprite = "ButtonIcon_Profile";
        // Every Populate shows the level grid and hides the VIP grid.
        uiGridVIP.Visibility = UIElement.VisibilityType.Hidden;
        uiGridLevel.Visibility = UIElement.VisibilityType.Visible;

        // The edge stays hidden until PopulateAvatarEdge is called after Populate.
        uiBorderAvatarEdge.Visibility = UIElement.VisibilityType.Hidden;
    }

    public void PopulateAvatarEdge(Color edgeColour)
    {
        uiBorderAvatarEdge.Colour = edgeColour;
        uiBorderAvatarEdge.Visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>
    /// Margins accumulate across calls, as in the cartel panel.
    /// </summary>
    public void AddSpacerAbove(int spacer)
    {
        UIElement uiElt = goPanel.GetComponent<UIElement>();
        uiElt.Margin = new RectOffset(uiElt.Margin.left, uiElt.Margin.right, uiElt.Margin.top + spacer, uiElt.Margin.bottom);
    }

    /// <summary>
    /// This method and the two below have empty bodies here and are virtual, so subclasses supply
    /// their behaviour.
    /// </summary>
    public virtual void ToggleRespectVIP(bool vip)
    {
        
    }

    public virtual void CleanUp()
    {

    }

    /// <summary>
    /// Invoked through buttonMenu, which CreateAndBind binds to this method.
    /// </summary>
    protected virtual void OnClickMenu(UIControl uiControl)
    {
        
    }
}
