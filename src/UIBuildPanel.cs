/*
 * Drives one entry in the build dialog and picks a map location for the chosen building.
 * Definition and FadeDelay must be set after Awake and before Start, because Start fills the panel
 * only when a definition is present. Start shows either the count, limit, build time and cost, or
 * a message saying why the building can't be built. It also greys the panel when CanBeBuilt fails,
 * creates a rotating 3D icon and starts the fade-in. A click, when enabled, hides the dialog,
 * scores every free location on the unlocked islands with FindBuildingPlot and places the building
 * on the lowest score. UIBuildingIcon loads its model asynchronously and must be released once,
 * which OnDestroy does.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIBuildPanel: MonoBehaviour {
  BuildingCardDefinition definition = null;
  UIBuildingIcon buildingIcon = null;
  XUIButton buttonBuild = new XUIButton();
  NotificationIcon iconNotification = null;
  /// <summary>
  /// Seconds before the fade-in starts; the icon's scale-up starts 0.2 seconds after that.
  /// </summary>
  float fadeDelay = 0f;
  UITextBlock textBlockName = null;
  bool disabled = false;
  List<UIBorder> allBorders = new List<UIBorder>();
  Color32 disabledColour = new Color32(127, 000, 000, 255);
  Color32 defaultColour = new Color32(244, 244, 225, 255);
  Color32 disabledNameColour = new Color32(168, 173, 183, 255);
  Color32 defaultNameColour = new Color32(255, 255, 255, 255);

  public BuildingCardDefinition GetDefinition() {
    return definition;
  }

  public UIButton GetUIButton() {
    return buttonBuild.GetUIButton();
  }

  /// <summary>
  /// True only when the owned count is below the limit and no dependency is missing, e.g. count 2,
  /// limit 2 gives false. Needs a non-null definition.
  /// </summary>
  public bool CanBeBuilt() {
    return (MonoSingletonAuto<ProfileManager>.Instance.CountResources(definition.friendlyID) >= definition.BuildingLimit()) == false &&
           definition.HasMissingDependencies() == false;
  }

  public BuildingCardDefinition Definition {
    get { return definition; }
    set { definition = value; }
  }

  public float FadeDelay {
    get { return fadeDelay; }
    set { fadeDelay = value; }
  }
  
  /// <summary>
  /// Lets the dialog re-read the notification state after UIBuildNotificationManager changes, since
  /// Start reads it only once.
  /// </summary>
  public void RefreshNotificationIcon() {
    if (iconNotification != null) { 
      iconNotification.Update(MonoSingletonAuto<UIBuildNotificationManager>.Instance.HasNotificationForBuildingDefinition(definition));
    }
  }

  void Awake() {
    textBlockName = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Name");
    buttonBuild.Bind(gameObject.GetComponent<UIButton>(), OnBuild, XUIButton.StateType.AnimateBorderColours);
    buttonBuild.SetPressedStateDelay(0.06666667f);
    if (buttonBuild.GetUIButton()) {
      buttonBuild.InstallEventHandlers();
    }
    iconNotification = new NotificationIcon(Helper.FindInChildren<UIElement>(gameObject, "Grid:NotificationIcon"));
    if (iconNotification != null) {
      // Starts hidden; Start shows it once the definition is known.
      iconNotification.Update(false);
    }
  }

  /// <summary>
  /// Does nothing without a definition, so a panel whose Definition is set later than its first
  /// frame stays blank.
  /// </summary>
  void Start() {
    if (definition != null) {
      UITextBlock textBlockSubName = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:SubName");
      UITextBlock textBlockQuantityTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:QuantityTitle");
      UITextBlock textBlockQuantity = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Quantity");
      UITextBlock textBlockMessage = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Message");
      UITextBlock textBlockBuildTimeTitle = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:BuildTimeTitle");
      UITextBlock textBlockBuildTime = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:BuildTime");
      UIStackPanel stackPanel = Helper.FindInChildren<UIStackPanel>(gameObject, "StackPanel:Currency");
      UIImage imageIcon = Helper.FindInChildren<UIImage>(gameObject, "Image:Icon");

      int count = MonoSingletonAuto<ProfileManager>.Instance.CountResources(definition.friendlyID);
      int limit = definition.BuildingLimit();
      int xp = definition.GetRequirementValue("commodityXP");
      bool showDepenenciesAsMessage = false;

      if (textBlockName) {
        textBlockName.TextManagerMessage = TextManager.Msg(definition.name);
      }

      if (textBlockSubName) {
        textBlockSubName.TextManagerMessage = TextManager.Msg(definition.subName);
      }

      // Missing dependencies take priority over the limit message, and either one replaces the
      // quantity, build time and cost display.
      if (textBlockMessage) {
        List<string> missingDependencies = definition.GetMissingDependencies();
        if (missingDependencies.Count > 0) {
          textBlockMessage.Text = definition.GetMissingDependenciesAsText();
          showDepenenciesAsMessage = true;
        } else {
          // At the limit, the message names the HQ and the level at which the limit grows, with
          // the "First" text when none is owned yet. If the limit never grows, the message says
          // the maximum is reached. E.g. count 3, limit 3, increase at level 5 gives the Level
          // message with 5.
          if (count >= limit) {
            int islandLevelMinimum = definition.BuildingLimitIncreasesAtLevel();
            BuildingCardDefinition hq = MonoSingletonAuto<ProfileManager>.Instance.GetHQ();
            if (islandLevelMinimum > 0) {
              if (count == 0) {
                textBlockMessage.Text = string.Format(TextManager.Msg("BUILDREQUIREMENT_LevelFirst"), TextManager.Msg(hq.name), islandLevelMinimum);
              } else {
                textBlockMessage.Text = string.Format(TextManager.Msg("BUILDREQUIREMENT_Level"), TextManager.Msg(hq.name), islandLevelMinimum);
              }
            } else {
              textBlockMessage.Text = TextManager.Msg("BUILDREQUIREMENT_Maximum");
            }
            showDepenenciesAsMessage = true;
          }
        }
      }

      // The message and the stat fields are shown as mutually exclusive alternatives, both keyed
      // on the same flag.
      if (textBlockMessage) {
        textBlockMessage.Visibility = showDepenenciesAsMessage ? UIElement.VisibilityType.INHERIT : UIElement.VisibilityType.HIDDEN;
      }
      
      if (textBlockQuantityTitle) {
        textBlockQuantityTitle.Visibility = showDepenenciesAsMessage ? UIElement.VisibilityType.HIDDEN : UIElement.VisibilityType.INHERIT;
      }
      
      if (textBlockQuantity) {
        textBlockQuantity.Visibility = showDepenenciesAsMessage ? UIElement.VisibilityType.HIDDEN : UIElement.VisibilityType.INHERIT;
        textBlockQuantity.Text = string.Format("{0}/{1}", count, limit);
      }
      
      if (textBlockBuildTimeTitle) {
        textBlockBuildTimeTitle.Visibility = showDepenenciesAsMessage ? UIElement.VisibilityType.HIDDEN : UIElement.VisibilityType.INHERIT;
      }
      
      if (textBlockBuildTime) { 
        textBlockBuildTime.Visibility = showDepenenciesAsMessage ? UIElement.VisibilityType.HIDDEN : UIElement.VisibilityType.INHERIT;
        textBlockBuildTime.Text = UIGame.ConvertTimeSpan(definition.GetBuffedLevelUpTime());
      }

      if (stackPanel) {
        stackPanel.Visibility = showDepenenciesAsMessage ? UIElement.VisibilityType.HIDDEN : UIElement.VisibilityType.INHERIT;
        List<CommodityAmount> costs = definition.GetBuildCost();
        // A free building still shows one cash entry of 0, so the cost row is never empty.
        if (costs.Count == 0) {
          AddPurchaseRequirement(new CommodityAmount("commodityCash", 0), stackPanel);
        } else {
          foreach (var cost in costs) {
            AddPurchaseRequirement(cost, stackPanel);
          }
        }
      }
      
      if (iconNotification != null) {
        iconNotification.Update(MonoSingletonAuto<UIBuildNotificationManager>.Instance.HasNotificationForBuildingDefinition(definition));
      }

      // The icon is parented under the Image:Icon object and loads asynchronously, so it may
      // appear a frame or more after the panel.
      buildingIcon = new UIBuildingIcon(definition.IconAssetKey(), imageIcon.gameObject, 15f, definition.modelSize, new Vector3(0f, 40f, 180f), true);

      allBorders.Clear();
      // Borders are gathered here, after the currency entries have been added, so that SetDisabled
      // can tint every border.
      allBorders.AddRange(Helper.FindAllInChildren<UIBorder>(gameObject));
      SetDisabled(!CanBeBuilt());
      // Appends the friendlyID so that panels can be told apart in the hierarchy.
      name = $"{name} : {definition.friendlyID}";
      StartFade();
    }
  }

  void OnDestroy() {
    buttonBuild.RemoveEventHandlers();
    if (buildingIcon != null) {
      buildingIcon.Release();
    }
  }

  /// <summary>
  /// Tints the borders collected in Start and the name text; the disabled flag also blocks OnBuild.
  /// </summary>
  void SetDisabled(bool state) {
    disabled = state;
    for (int bi = 0; bi < allBorders.Count; bi++) {
      allBorders[bi].VertexColour = disabled ? disabledColour : defaultColour;
    }
    if (textBlockName != null) {
      textBlockName.FontColour = disabled ? disabledNameColour : defaultNameColour;
    }
  }

  void AddPurchaseRequirement(CommodityAmount cost, UIStackPanel stackPanel) {
    if (stackPanel) {
      // Unity's Instantiate appends "(Clone)" to the name, so the prefab's name is restored on the
      // next line.
      GameObject element = Instantiate(MonoSingleton<UIGame>.Instance.prefabCurrencyAmount);
      if (element) {
        element.name = MonoSingleton<UIGame>.Instance.prefabCurrencyAmount.name;
        UIElement uiElement = element.GetComponent<UIElement>();
        if (uiElement) {
          UICommodityAmount uiCommodityAmount = element.GetComponent<UICommodityAmount>();
          if (uiCommodityAmount) {
            uiCommodityAmount.Commodity = cost;
          }
          stackPanel.AddChild(uiElement);
        }
      }
    }
  }
  
  /// <summary>
  /// Fades the panel alpha from 0 to 1 over 0.33 seconds. A UI3DScaler is attached by
  /// UIBuildingIcon only after its model has loaded, so the scale-up from 0.01 runs only if that
  /// component is already under this panel when this is called.
  /// </summary>
  public void StartFade() {
    UIFader fader = gameObject.GetOrAddComponent<UIFader>();
    if (fader != null) {
      fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.CubicEaseOut,0f,1f,0.33f, fadeDelay);
    }
    
    UI3DScaler scaler = gameObject.FindInChildren<UI3DScaler>();
    if (scaler != null) {
      UIScaler uiscaler = scaler.GetOrAddComponent<UIScaler>();
      if (uiscaler != null) {
        uiscaler.BeginScale(ZALVATIA.EasingFunctions.EaseType.BackEaseOut,0.01f,1f,0.33f, fadeDelay + 0.2f);
      }
    }
  }

  /// <summary>
  /// Ignored while disabled or while the dialog is animating. If no location qualifies, the dialog
  /// still closes and nothing is placed.
  /// </summary>
  void OnBuild(UIControl control) {
    if (disabled == false && !UIBuildDialog.IsTransitioning()) {
      Fabric.EventManager.Instance.PostEvent("Hud/Select", this.gameObject);
      UIBuildDialog.Hide();
      GridCell cell = FindBuildingPlot(definition);
      if (cell != null) {
        cell.PlaceBuilding(definition);
      }
    }
  }

  /// <summary>
  /// A candidate root cell; a lower score is better.
  /// </summary>
  class PotentialBuildingPlot {
    public float score;
    public GridCell gridCell;
  }

  /// <summary>
  /// Collects the locations of all unlocked island segments, removes those already used by the
  /// profile's buildings and placements, and tests each remaining location as the root of the
  /// definition's layout. Each layout entry is -1 for the current location, or a neighbour
  /// direction that moves from the previous location. The root is rejected if any step leaves the
  /// grid or the free unlocked set.
  /// </summary>
  GridCell FindBuildingPlot(BuildingCardDefinition definition) {
    int[] unlockedIslands = MonoSingletonAuto<LevelBuilder>.Instance.GetUnlockedSegments(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards());
    List<GridLocation> unlockedLocations = new List<GridLocation>();
    GridLocation gridCenter = MonoSingletonAuto<LevelBuilder>.Instance.GridCenter;

    for (int ui = 0; ui < unlockedIslands.Length; ui++) {
      List<GridLocation> unlockedIslandLocations = gridCenter.GetAllGridLocationsForSegment(unlockedIslands[ui], MonoSingletonAuto<LevelBuilder>.Instance.IslandRadius);
      for (int li = 0; li < unlockedIslandLocations.Count; li++) {
        unlockedLocations.AddUnique(unlockedIslandLocations[li]);
      }
    }

    List<PotentialBuildingPlot> scores = new List<PotentialBuildingPlot>();
    MetaCard[] buildings = MonoSingletonAuto<ProfileManager>.Instance.Cards("building");
    MetaCard[] placements = MonoSingletonAuto<ProfileManager>.Instance.Cards("placement");

    FindBuildingPlot_RemoveLocationsForCards(buildings, unlockedLocations);
    FindBuildingPlot_RemoveLocationsForCards(placements, unlockedLocations);

    for (int li = 0; li < unlockedLocations.Count; li++) {
      GridLocation location = unlockedLocations[li];
      GridCell rootCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(location);
      if (rootCell != null) {
        // Until a -1 layout entry records the real height, height differences are measured against
        // -1.
        int groundHeight = -1;
        int heightDifference = 0;
        int buildingPlacementFailure = 0;

        GridCell m_targetCell = rootCell;

        bool canBuildHere = true;
        for (int li2 = 0; li2 < definition.layout.Length; li2++) {
          int rotation = definition.layout[li2];
          if (rotation == -1) { // Special case meaning 'this location'
            groundHeight = m_targetCell.GetGroundHeight();
          } else {
            // Layout directions are used with no rotation offset, unlike
            // FindBuildingPlot_RemoveLocationsForCards, which adds each card's GridA.
            location = location.GetNeighbour(rotation); // Locations are relative to the given rotation and can be outside of the unlocked islands
            m_targetCell = rootCell.Parent.Cell(location);
          }
          if (m_targetCell == null) {
            canBuildHere = false;
            break;
          }
          // Locations used by profile cards were removed earlier, so they fail here. The penalty
          // below counts only cells that are free in the profile but hold a scene object or refuse
          // building.
          if (unlockedLocations.Contains(location) == false) {
            canBuildHere = false;
            break;
          }
          if (m_targetCell.BuildingObj != null || m_targetCell.PlacementObj != null || !m_targetCell.CanBuildOn()) {
            buildingPlacementFailure = buildingPlacementFailure + 1;
          }
          if (m_targetCell.GetGroundHeight() != groundHeight) {
            heightDifference = heightDifference + Mathf.Abs(m_targetCell.GetGroundHeight() - groundHeight);
          }
        }
        if (!canBuildHere) {
          continue;
        }
        PotentialBuildingPlot plot = new PotentialBuildingPlot();
        if (plot != null) {
          // Each bad cell costs 1000, so any fully free plot beats any blocked one. E.g. one
          // blocked cell at distance 3 scores 1003, while a free plot at distance 7 scores 7 and
          // wins.
          plot.score = buildingPlacementFailure * 1000;
          plot.gridCell = rootCell;
          GridCell selectedCell = MonoSingleton<UIGame>.Instance.SelectedGridCell;
          // With a grid cell selected and no card selected, the score adds the hex distance from
          // the selection. Otherwise it adds the offset from the camera's view axis plus the
          // summed height differences.
          if (selectedCell != null && MonoSingleton<UIGame>.Instance.SelectedCard == null) {
            Hex rootHex = new Hex(selectedCell.Location);
            Hex otherHex = new Hex(rootCell.Location);
            plot.score = plot.score + rootHex.DistanceTo(otherHex);
          } else {
            Camera cam = MonoSingleton<UIGame>.Instance.Camera3D;
            if (cam != null) {
              Ray ray = new Ray(cam.transform.position, cam.transform.forward);
              rootCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(unlockedLocations[li]);
              if (rootCell != null) {
                // The term grows with the angle between the camera's forward axis and the cell,
                // times the distance, in units of the grid's radius, times 3 and rounded. A cell
                // straight ahead has cos 1, so it adds 0.
                Vector3 d = rootCell.transform.position - ray.origin;
                float cos = Vector3.Dot(ray.direction, d.normalized);
                float tan = Mathf.Tan(Mathf.Acos(cos)) * d.magnitude;
                tan = tan / rootCell.Parent.info.radius;
                plot.score = plot.score + Mathf.RoundToInt(3f * tan);
              }
            }
            plot.score = plot.score + heightDifference;
          }
          scores.Add(plot);
        }
      }
    }

    // Sorts by ascending score; returns null when no location qualified.
    scores.Sort((PotentialBuildingPlot x, PotentialBuildingPlot y) => x.score.CompareTo(y.score));
    if (scores.Count > 0) {
      return scores[0].gridCell;
    }
    return null;
  }

  /// <summary>
  /// Removes from unlockedLocations every location covered by each card's building layout. The walk
  /// starts at the card's grid position, built from GridY then GridX, and adds the card's GridA
  /// rotation to each direction. Cards without a building definition are skipped.
  /// </summary>
  void FindBuildingPlot_RemoveLocationsForCards(MetaCard[] cards, List<GridLocation> unlockedLocations) {
    for (int bi = 0; bi < cards.Length; bi++) {
      BuildingCardDefinition definition = BuildingCardDefinition.Definition(cards[bi]);
      if (definition != null) {
        GridLocation location = new GridLocation(cards[bi].GridY, cards[bi].GridX);
        GridCell rootCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(location);
        int rotation = cards[bi].GridA;

        for (int li = 0; li < definition.layout.Length; li++) {
          int locRotation = definition.layout[li];
          if (locRotation != -1) { //-1 means use current location
            location = location.GetNeighbour(locRotation + rotation);
          }
          int locIndex = unlockedLocations.IndexOf(location);
          if (locIndex != -1) {
            unlockedLocations.RemoveAt(locIndex);
          }
        }
      }
    }
  }

  public float debugIconSize = 1.0f;
}

/// <summary>
/// Shows a building model as a 3D icon inside UI. Creation runs as a coroutine on MenuController,
/// so destroying the caller does not stop it and Release has to be called explicitly.
/// </summary>
public class UIBuildingIcon {
  GameObject iconGameObject = null;
  IGameAssetInstance iconAssetInterface = null;
  string assetKey = null;
  bool released = false;
  bool factoryLoaded = false;

  private UIBuildingIcon() {
  }

  public UIBuildingIcon(string assetKeyID, GameObject root, float scale, float size, Vector3 position, bool rotate, int layer = -1) {
    assetKey = assetKeyID;
    MonoSingleton<MenuController>.Instance.StartCoroutine(Create3DIcon_Async(assetKeyID, root, scale, size, position, rotate, layer));
  }

  /// <summary>
  /// The released and factoryLoaded flags coordinate with Release, which may run at any point while
  /// this coroutine is suspended.
  /// </summary>
  System.Collections.IEnumerator Create3DIcon_Async(string assetKeyID, GameObject root, float scale, float size, Vector3 position, bool rotate, int layer) { 
    if (assetKeyID == null)
      yield break;

    bool loadDone = false;
    IGameAssetFactory assetFactory = MonoSingletonAuto<GameAssetManager>.Instance.GetAssetFactory(assetKeyID);
    // Any error is ignored; the wait only ends when the callback fires, and a failed load shows up
    // as a null instance below.
    assetFactory.Load((err) => { loadDone = true; });
    while (loadDone == false) { 
      yield return null;
    }
    // If Release ran during the load, it saw factoryLoaded false and did not unload, so the unload
    // happens here instead.
    if (released) {
      assetFactory.Unload(err => { });
      yield break;
    }
    factoryLoaded = true;
    
    IGameAssetInstance iAsset = assetFactory.InstantiateDisabled();
    if (iAsset != null) {
      // Centre dressing refs in building as layout may place outside of bounds
      DressingRef[] dressings = iAsset.GameObject().GetComponentsInChildren<DressingRef>(true);
      foreach (var dressing in dressings) {
        dressing.Start();
      }

      iAsset.GameObject().transform.parent = root.transform;
      iAsset.GameObject().transform.localPosition = position;
      iAsset.GameObject().transform.localEulerAngles = new Vector3(10f, 180f, 0f);
      // E.g. size 2 and scale 15 give a uniform local scale of 0.3.
      size *= 0.01f * scale;
      iAsset.GameObject().transform.localScale = new Vector3(size, size, size);
      // This object must scale from real space, not UI space.
      iAsset.GameObject().AddComponent<UI3DScaler>();
      if (rotate) {
        RotateObjectSin ro = iAsset.GameObject().GetOrAddComponent<RotateObjectSin>();
        ro.speed = 1f;
      }
      iconGameObject = iAsset.GameObject();
      iconAssetInterface = iAsset;

      // Storage visuals inside the model are shown 75% full.
      StorageLevel[] storages = iconGameObject.GetComponentsInChildren<StorageLevel>(true);
      foreach (StorageLevel storage in storages) {
        storage.SetNormalisedLevel(0.75f);
      }

      // Release may run during this wait and clear iconAssetInterface; the check that follows then
      // skips activating the destroyed object.
      yield return Core.WaitForEndOfFrame;
      
      // Icon live for 2 frames otherwise issues with layout
      if (iconAssetInterface != null) {
        iconAssetInterface.GameObject().SetActive(true);
        // Every object in the icon goes to layer 31 first, then to the caller's layer when one is
        // given.
        iconAssetInterface.GameObject().SetLayer(31, true);

        if (layer != -1) {
          iconGameObject.SetLayer(layer, true);
        }

        MonoSingletonAuto<LevelBuilder>.Instance.InstallIslandClanEmblems(iconAssetInterface.GameObject());
        // These are allocated to 3d layer already so cannot be layered by the standard SetLayer
      }
    }
  }

  /// <summary>
  /// Returns identity until the model has loaded.
  /// </summary>
  public Quaternion GetRotation() {
    if (iconAssetInterface != null)
      return iconAssetInterface.GameObject().transform.localRotation;
    return Quaternion.identity;
  }

  public void SetRotation(Quaternion r) {
    if (iconAssetInterface != null)
      iconAssetInterface.GameObject().transform.localRotation = r;
  }

  /// <summary>
  /// The factory is unloaded once per icon, so each constructed icon should be released exactly
  /// once. A second call is a no-op, because iconAssetInterface and factoryLoaded are cleared.
  /// </summary>
  public void Release() {
    // Setting this flag lets a load that is still in progress unload the factory itself.
    released = true;
    if (iconAssetInterface != null) {
      GameObject go = iconAssetInterface.GameObject();
      Object.Destroy(go);
      iconAssetInterface = null;
      iconGameObject = null;
    }
    if (factoryLoaded) {
      factoryLoaded = false;
      IGameAssetFactory assetFactory = MonoSingletonAuto<GameAssetManager>.Instance.GetAssetFactory(assetKey);
      assetFactory.Unload(err => { });
    }
  }

  /// <summary>
  /// Has no effect before the model loads, and the coroutine activates the model afterwards even
  /// after Show(false).
  /// </summary>
  public void Show(bool state) {
    if (iconGameObject != null) {
      iconGameObject.SetActive(state);
    }
  }
}
