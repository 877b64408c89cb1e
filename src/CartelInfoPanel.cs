/*
 * Builds one clickable cartel row from a menu prefab and fills it from cartel data. CreateAndBind
 * must run first: it creates the prefab under the given parent, routes clicks on the whole panel
 * to OnClick, and caches the child widgets that every other method writes to. The short Populate
 * maps a MetaCartel onto the long one and may then add an overlay. The long Populate stores the
 * cartel ID that OnClick later uses to open the cartel view. Because the long Populate resets the
 * avatar edge and overlay, PopulateAvatarEdge and PopulateAvatarOverlay only stick when called
 * after it.
 */
using UnityEngine;

public class CartelInfoPanel
{
    /// <summary>
    /// Root of the created prefab, null until CreateAndBind runs.
    /// </summary>
    protected GameObject goPanel = null;

    private UIBorder uiBorderBackground = null;
    private UIBorder uiBorderAvatarEdge = null;
    private UIImage uiImageAvatar = null;
    private UIImage uiImageAvatarOverlay = null;
    private UIImage uiImageNameIcon = null;
    private UISystemText uiSystemTextName = null;
    private UITextBlock uiTextBlockType = null;
    private UITextBlock uiTextBlockMembers = null;
    private UITextBlock uiTextBlockPosition = null;
    private UITextBlock uiTextBlockTrophies = null;
    private UIGrid uiGridPosition = null;
    private UIImage uiImageVIP = null;
    private UIImage uiImagePositionIcon = null;

    /// <summary>
    /// Set by the long Populate and read by OnClick, which only navigates when Valid() accepts it.
    /// </summary>
    MetaID cartelInternalID = (MetaID)string.Empty;
    XUIButton buttonAction = new XUIButton();

    /// <summary>
    /// Background for other cartels; colorOwnBackground below marks the player's own cartel in
    /// Populate.
    /// </summary>
    private static readonly Color colorDefaultBackground = new Color32(230, 223, 201, 255);
    private static readonly Color colorOwnBackground = new Color32(143, 211, 137, 255);

    public void CreateAndBind(UIElement uiParent)
    {
        // The prefab root must carry a UIElement, which AddChild and AddSpacerAbove use, and a
        // UIButton, which the button binding below uses.
        goPanel = GameObject.Instantiate(MenuController.Instance.uiPrefabs.prefabCartelInfoPanel);
        uiParent.AddChild(goPanel.GetComponent<UIElement>());

        // The whole panel acts as the button, and clicks reach OnClick only after
        // InstallEventHandlers.
        buttonAction.Bind(goPanel.GetComponent<UIButton>(), OnClick, XUIButton.StateType.AnimateBorderColours);
        buttonAction.InstallEventHandlers();

        // Names must match the prefab's children exactly, because Populate uses these fields
        // without null checks.
        uiBorderBackground = Helper.FindInChildren<UIBorder>(goPanel, "Border: Background");
        uiBorderAvatarEdge = Helper.FindInChildren<UIBorder>(goPanel, "Border: Avatar Edge");
        uiImageAvatar = Helper.FindInChildren<UIImage>(goPanel, "Image: Icon");
        uiImageAvatarOverlay = Helper.FindInChildren<UIImage>(goPanel, "Image: Avatar Overlay");
        uiImageNameIcon = Helper.FindInChildren<UIImage>(goPanel, "Image: Name Icon");
        uiGridPosition = Helper.FindInChildren<UIGrid>(goPanel, "Grid:Position");
        uiSystemTextName = Helper.FindInChildren<UISystemText>(goPanel, "SystemText: Name");
        uiTextBlockType = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Type");
        uiTextBlockMembers = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Members");
        uiTextBlockPosition = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Position");
        uiTextBlockTrophies = Helper.FindInChildren<UITextBlock>(goPanel, "TextBlock: Trophies");
        uiImageVIP = Helper.FindInChildren<UIImage>(goPanel, "Image:VIP");
        uiImagePositionIcon = Helper.FindInChildren<UIImage>(goPanel, "Image: Position Icon");
    }

    public void Populate(MetaCartel cartelInfo)
    {
        // Passes null and empty values for the name icon, position text and position icon, with
        // showPosition false, so those parts end up hidden or blank.
        Populate(cartelInfo.InternalID, cartelInfo.Name, null, null, MenuMode_Helpers.GetCartelAccessibilityAsManagedText(cartelInfo.Access), cartelInfo.Icon, cartelInfo.NumMembers, cartelInfo.Trophies, cartelInfo.MaxVIPToken, string.Empty, null, string.Empty, false);

        // A null HaloCartel means no halo. The overlay is set after the long Populate because that
        // call hides it again.
        bool is_haloCartel = (cartelInfo.HaloCartel != null);
        bool is_haloInTheFuture = (is_haloCartel && cartelInfo.HaloCartel.IsInTheFuture());
        if (is_haloInTheFuture)
        {
            PopulateAvatarOverlay(MenuController.Instance.uiAtlases.atlasUIElementsTBB, "Top_Cartel");
        }
    }

    /// <summary>
    /// Rewrites every widget it touches, so one panel can be filled again for another cartel.
    /// </summary>
    public void Populate(MetaID cartelID, MetaUTF8String cartelName, UIAtlas cartelNameIconAtlas, string cartelNameIconAtlasSprite, string cartelInfoText, int cartelIcon, int cartelMemberCount, int cartelTrophies, int cartelMaxVIPToken, string cartelPosition, UIAtlas cartelPositionIconAtlas, string cartelPositionIconAtlasSprite, bool showPosition)
    {
        cartelInternalID = cartelID;

        // A cartel whose ID equals the current profile's CartelUID gets the own-cartel background.
        uiBorderBackground.Colour = (cartelID == ProfileManager.Instance.GetProfile().CartelUID) ? colorOwnBackground : colorDefaultBackground;
        
        uiSystemTextName.Text = cartelName;

        uiImageNameIcon.Visibility = UIElement.VisibilityType.Collapsed;

        uiImageAvatar.AtlasSprite = MenuMode_Helpers.GetCartelIconFromIndex(cartelIcon);

        uiTextBlockType.TextManagerMessage = cartelInfoText;
        // With 12 members and a cartelMaxMembers of 50, FormatNumber(12) replaces <VALUE> and
        // FormatNumber(50) replaces <MAX> in the localised template.
        uiTextBlockMembers.Text = TextManager.Msg("CARTEL_Info_Membership").Replace("<VALUE>", MenuMode_Helpers.FormatNumber(cartelMemberCount)).Replace("<MAX>", MenuMode_Helpers.FormatNumber(MetaConstsManager.metaConsts.cartelMaxMembers));

        uiTextBlockPosition.Text = cartelPosition;
        uiTextBlockTrophies.Text = MenuMode_Helpers.FormatNumber(cartelTrophies);

        uiImageVIP.Atlas = MenuController.Instance.uiAtlases.atlasUIElementsTBB;
        uiImageVIP.AtlasSprite = "ButtonIcon_Profile";

        // The icon shows only with a non-null atlas and a non-empty sprite name. The short
        // overload passes null and an empty string, so it collapses.
        if ((cartelPositionIconAtlas != null) && (cartelPositionIconAtlasSprite != null) && (cartelPositionIconAtlasSprite.Length > 0))
        {
            uiImagePositionIcon.Atlas = cartelPositionIconAtlas;
            uiImagePositionIcon.AtlasSprite = cartelPositionIconAtlasSprite;
            uiImagePositionIcon.Visibility = UIElement.VisibilityType.Visible;
        }
        else
        {
            uiImagePositionIcon.Visibility = UIElement.VisibilityType.Collapsed;
        }

        // The position grid follows showPosition alone, apart from the icon check above.
        uiGridPosition.Visibility = showPosition ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Collapsed;

        // Both decorations are reset here, so a refilled panel drops any edge or overlay from
        // earlier calls.
        uiBorderAvatarEdge.Visibility = UIElement.VisibilityType.Collapsed;
        uiImageAvatarOverlay.Visibility = UIElement.VisibilityType.Hidden;
    }

    public void PopulateAvatarEdge(Color edgeColour)
    {
        uiBorderAvatarEdge.Colour = edgeColour;
        uiBorderAvatarEdge.Visibility = UIElement.VisibilityType.Visible;
    }

    public void PopulateAvatarOverlay(UIAtlas atlas, string sprite)
    {
        uiImageAvatarOverlay.Atlas = atlas;
        uiImageAvatarOverlay.AtlasSprite = sprite;
        uiImageAvatarOverlay.Visibility = UIElement.VisibilityType.Visible;
    }

    /// <summary>
    /// Adds to the current top margin, so calls accumulate: a top of 5 plus two calls with 10 gives
    /// 25.
    /// </summary>
    public void AddSpacerAbove(int spacer)
    {
        UIElement uiElt = goPanel.GetComponent<UIElement>();
        uiElt.Margin = new RectOffset(uiElt.Margin.left, uiElt.Margin.right, uiElt.Margin.top + spacer, uiElt.Margin.bottom);
    }

    public UIButton GetUIButton()
    {
        return buttonAction.GetUIButton();
    }

    public void TrackWithTutorialArrow()
    {
    }

    /// <summary>
    /// An ID that fails Valid(), such as one never set by Populate, makes the click do nothing.
    /// </summary>
    protected virtual void OnClick(UIControl uiControl)
    {
        if (cartelInternalID.Valid())
        {
            MenuMode_CartelView.ShowWithCartel(cartelInternalID);
        }
    }
}
