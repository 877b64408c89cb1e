/*
 * Drives a two-tab skill tree screen, hero skills and base skills, each drawn as a grid of
 * clickable cards joined by connector bars and nodes. Each PageSkills pairs a SkillSet, which
 * reads owned cards from the profile to work out unlock state and points spent, with a
 * SkillChartCanvas that builds the card and link widgets. The canvas is built lazily on the first
 * page Update after Bind or OnEnd. BakeStates then lights or darkens links from card levels. The
 * outer mode switches pages by tab, shows points and reclaim cost each frame, and forwards reclaim
 * requests to the active page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class MenuMode_Attributes : MenuMode
{
	/// <summary>
	/// Values 1 and 2 match the tab IDs registered in Awake, because OnClickTab casts the tab ID
	/// straight to Page; None has no entry in pageLookup, so Update and reclaim do nothing.
	/// </summary>
	public enum Page
	{
		None,
		HeroSkills,
		BaseSkills
	}

	public class SkillSet
	{
		private int tree;

		/// <summary>
		/// A value of -1 means the total is stale; GetPointsSpent recomputes it on its next call.
		/// </summary>
		private int pointsSpent = -1;

		public List<AttributeLayoutManager.Item> layoutItems = new List<AttributeLayoutManager.Item>();

		public void Init(int tree, List<AttributeLayoutManager.Item> layoutItems)
		{
			this.tree = tree;
			this.layoutItems = layoutItems;
			this.UpdateUnlockState();
		}

		public int GetTree()
		{
			return tree;
		}

		/// <summary>
		/// Lazily sums the hero-commodity cost of every level already bought. A profile card FID is
		/// read as base and level split on '_', so an FID such as "x_2" adds the costs stored on
		/// definitions "x_0" and "x_1". Items with no profile card, no '_' or level 0 add nothing.
		/// The result is cached until UpdateForPointsSpent or ReclaimPoints resets it.
		/// </summary>
		public int GetPointsSpent()
		{
			if (pointsSpent < 0)
			{
				pointsSpent = 0;
				foreach (AttributeLayoutManager.Item item in layoutItems)
				{
					// Takes the first profile card whose FID starts with the layout item's
					// friendly ID.
					MetaCard metaCard = MonoSingletonAuto<ProfileManager>.Instance.cards.Find((MetaCard x) => x.FID.StartsWith(item.friendlyID));
					if (metaCard == null)
					{
						continue;
					}
					string[] idParts = metaCard.FID.Split('_');
					if (idParts.Length <= 1)
					{
						continue;
					}
					int level = int.Parse(idParts[1]);
					if (level <= 0)
					{
						continue;
					}
					for (int i = 0; i < level; i++)
					{
						AttributeCardDefinition levelDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<AttributeCardDefinition>($"{idParts[0]}_{i}");
						if (levelDef == null)
						{
							continue;
						}
						foreach (string cost in levelDef.levelUpCost)
						{
							// Only the first "commodityHero" entry that has a ':' amount is
							// counted per level, because of the break below.
							if (!cost.StartsWith("commodityHero"))
							{
								continue;
							}
							string[] costParts = cost.Split(':');
							if (costParts.Length > 1)
							{
								pointsSpent += int.Parse(costParts[1]);
								break;
							}
						}
					}
				}
			}
			return pointsSpent;
		}

		public void UpdateForPointsSpent()
		{
			pointsSpent = -1;
		}

		/// <summary>
		/// Returns the first entry of the configured reclaim cost, or an empty string when none is
		/// set; the mode hides the reclaim button on an empty string.
		/// </summary>
		public string GetCostToReclaimPoints()
		{
			if (MetaConstsManager.metaConsts.skillTreeReclaimCost != null && MetaConstsManager.metaConsts.skillTreeReclaimCost.Length > 0)
			{
				return MetaConstsManager.metaConsts.skillTreeReclaimCost[0];
			}
			return string.Empty;
		}

		public void ReclaimPoints()
		{
			pointsSpent = -1;
		}

		/// <summary>
		/// An item counts as unlocked as soon as any profile card's FID starts with its friendly
		/// ID, whatever that card's level.
		/// </summary>
		public void UpdateUnlockState()
		{
			foreach (AttributeLayoutManager.Item item in layoutItems)
			{
				MetaCard metaCard = MonoSingletonAuto<ProfileManager>.Instance.cards.Find((MetaCard x) => x.FID.StartsWith(item.friendlyID));
				item.isUnlocked = metaCard != null;
			}
		}
	}

	/// <summary>
	/// One connector widget, either a node or a bar. It can be shared by several card paths, and it
	/// shows active or inactive by swapping its sprite name.
	/// </summary>
	public sealed class SkillChartLink
	{
		public UIElement uiRoot;

		public bool isActive;

		private UIImage uiImageTint;

		private SkillChartLink(UIElement uiRoot)
		{
			this.uiRoot = uiRoot;
			uiImageTint = this.uiRoot.GetComponent<UIImage>();
		}

		/// <summary>
		/// Cards take three grid rows and three columns starting at row*3 and column, so row*3+1
		/// and column+1 is the centre cell of a card's slot. Nodes and bars are placed on those
		/// centre cells.
		/// </summary>
		public static SkillChartLink NewNode(UIGrid uiGrid, uint posRow, uint posColumn)
		{
			UIElement element = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabAttributeChartNode).GetComponent<UIElement>();
			SkillChartLink chartLink = new SkillChartLink(element);
			chartLink.uiRoot.Row = (int)(posRow * 3 + 1);
			chartLink.uiRoot.Column = (int)(posColumn + 1);
			chartLink.uiRoot.RowSpan = 1;
			chartLink.uiRoot.ColumnSpan = 1;
			chartLink.uiRoot.HorizontalAlignment = UIElement.HorizontalAlignmentType.Center;
			chartLink.uiRoot.VerticalAlignment = UIElement.VerticalAlignmentType.Center;
			uiGrid.AddChild(chartLink.uiRoot);
			return chartLink;
		}

		/// <summary>
		/// Spans the centre cells from the start column to the end column. A left and right margin
		/// of half of columnWidth trims the bar so it runs between centres rather than cell edges.
		/// columnWidth is the grid's rendered width, unscaled by DefinitionScalar, then divided by
		/// 11.
		/// </summary>
		public static SkillChartLink NewHorizontalBar(UIGrid uiGrid, uint posStartRow, uint posStartColumn, uint posEndRow, uint posEndColumn)
		{
			UIElement element = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabAttributeChartBarH).GetComponent<UIElement>();
			SkillChartLink chartLink = new SkillChartLink(element);
			int startRow = (int)(posStartRow * 3 + 1);
			int endRow = (int)(posEndRow * 3 + 1);
			int startColumn = (int)(posStartColumn + 1);
			int endColumn = (int)(posEndColumn + 1);
			chartLink.uiRoot.Row = startRow;
			chartLink.uiRoot.Column = startColumn;
			chartLink.uiRoot.RowSpan = 1 + (endRow - startRow);
			chartLink.uiRoot.ColumnSpan = 1 + (endColumn - startColumn);
			Rect rect = UIUtility.CalculateRenderRect(uiGrid);
			float columnWidth = rect.width / UIManager.DefinitionScalar / 11f;
			int left = Mathf.RoundToInt(columnWidth * 0.5f);
			int right = Mathf.RoundToInt(columnWidth * 0.5f);
			chartLink.uiRoot.Margin = new RectOffset(left, right, 0, 0);
			uiGrid.AddChild(chartLink.uiRoot);
			return chartLink;
		}

		/// <summary>
		/// Spans the centre sub-rows from the start row to the end row. A top margin of half the
		/// start sub-row height and a bottom margin of half the end sub-row height make it run from
		/// centre to centre. For example, 72 px sub-rows give 36 px margins.
		/// </summary>
		public static SkillChartLink NewVerticalBar(UIGrid uiGrid, uint posStartRow, uint posStartColumn, uint posEndRow, uint posEndColumn)
		{
			UIElement element = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabAttributeChartBarV).GetComponent<UIElement>();
			SkillChartLink chartLink = new SkillChartLink(element);
			int startRow = (int)(posStartRow * 3 + 1);
			int endRow = (int)(posEndRow * 3 + 1);
			int startColumn = (int)(posStartColumn + 1);
			int endColumn = (int)(posEndColumn + 1);
			chartLink.uiRoot.Row = startRow;
			chartLink.uiRoot.Column = startColumn;
			chartLink.uiRoot.RowSpan = 1 + (endRow - startRow);
			chartLink.uiRoot.ColumnSpan = 1 + (endColumn - startColumn);
			// RowDefinitions must already cover endRow, which PageSkills.Bind sets up before any
			// link is made.
			int top = Mathf.RoundToInt(uiGrid.RowDefinitions[startRow].Height.Value * 0.5f);
			int bottom = Mathf.RoundToInt(uiGrid.RowDefinitions[endRow].Height.Value * 0.5f);
			chartLink.uiRoot.Margin = new RectOffset(0, 0, top, bottom);
			uiGrid.AddChild(chartLink.uiRoot);
			return chartLink;
		}

		/// <summary>
		/// Adds or strips the "_Dark" suffix so the sprite name matches isActive. Calling it again
		/// with the same state changes nothing; the 5 removed characters are the length of "_Dark".
		/// </summary>
		public void Update()
		{
			if (uiImageTint.AtlasSprite.EndsWith("_Dark"))
			{
				if (isActive)
				{
					uiImageTint.AtlasSprite = uiImageTint.AtlasSprite.Substring(0, uiImageTint.AtlasSprite.Length - 5);
				}
			}
			else if (!isActive)
			{
				uiImageTint.AtlasSprite += "_Dark";
			}
		}
	}

	public class SkillChartCardData
	{
		public uint row;

		public uint column;

		public bool isActive;

		/// <summary>
		/// Each entry pairs a minimum card level with a flat path of (rowStep, columnStep) pairs.
		/// BakeStates lights the path only once the card reaches that level.
		/// </summary>
		public List<KeyValuePair<uint, int[]>> links = new List<KeyValuePair<uint, int[]>>();

		public SkillChartCardData(uint row, uint column)
		{
			this.row = row;
			this.column = column;
			isActive = true;
		}

		/// <summary>
		/// Null or empty paths are dropped, so every stored path has at least one pair.
		/// </summary>
		public void AddLinks(int[] links, uint minlevel = 0u)
		{
			if (links != null && links.Length > 0)
			{
				this.links.Add(new KeyValuePair<uint, int[]>(minlevel, links));
			}
		}

		public void SetLinks(List<KeyValuePair<uint, int[]>> links)
		{
			this.links = new List<KeyValuePair<uint, int[]>>(links);
		}
	}

	public sealed class SkillChartCard
	{
		public UIElement uiRoot;

		public SkillChartCardData cardData;

		public AttributeLayoutManager.Item layoutItem;

		private Action<SkillChartCard> onClick;

		private UITextBlock uiTextBlockName;

		private UIImage uiImage;

		private static Color colourImageUnlocked = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

		private static Color colourImageLocked = new Color32(96, 96, 96, byte.MaxValue);

		private static Color colourProgressLocked = new Color32(108, 108, 108, byte.MaxValue);

		private static Color colourProgressUnlocked = new Color32(222, 160, 0, byte.MaxValue);

		private static Color colourProgressTextLocked = new Color32(128, 128, 128, byte.MaxValue);

		private static Color colourProgressTextUnlocked = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

		private static Color colourTextLocked = new Color32(0, 0, 0, byte.MaxValue);

		private static Color colourTextUnlocked = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

		public List<KeyValuePair<uint, List<SkillChartLink>>> links = new List<KeyValuePair<uint, List<SkillChartLink>>>();

		private XUIButton button = new XUIButton();

		private XUIProgressBar progress = new XUIProgressBar();

		private XUIImageLoader imageLoader = new XUIImageLoader();

		public SkillChartCard()
		{
		}

		public SkillChartCard(AttributeLayoutManager.Item layoutItem, UIGrid uiGrid, uint row, uint column, Action<SkillChartCard> onClick)
		{
			UIElement element = UnityEngine.Object.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabAttributeChartCard).GetComponent<UIElement>();
			Bind(element, row, column, onClick);
			Populate(layoutItem);
			uiGrid.AddChild(uiRoot);
		}

		/// <summary>
		/// Must run before Populate, which writes to the cardData and widgets created here. Grid
		/// rows are multiplied by 3 because each logical row is three sub-rows in the grid that
		/// PageSkills.Bind builds.
		/// </summary>
		public void Bind(UIElement uiRoot, uint row, uint column, Action<SkillChartCard> onClick)
		{
			this.uiRoot = uiRoot;
			cardData = new SkillChartCardData(0u, 0u);
			this.uiRoot.Row = (int)(row * 3);
			this.uiRoot.Column = (int)column;
			this.uiRoot.RowSpan = 3;
			this.uiRoot.ColumnSpan = 3;
			this.onClick = onClick;
			uiTextBlockName = Helper.FindInChildren<UITextBlock>(this.uiRoot, "TextBlock");
			uiImage = Helper.FindInChildren<UIImage>(this.uiRoot, "Image");
			button.Bind(this.uiRoot.GetComponent<UIButton>(), OnClick, XUIButton.StateType.AnimateImageBrightness);
			button.InstallEventHandlers();
			progress.Bind(Helper.FindInChildren<UIElement>(this.uiRoot, "UI Progress Bar"), null);
			imageLoader.Bind(uiImage, true);
		}

		public void Populate(AttributeLayoutManager.Item layoutItem)
		{
			this.layoutItem = layoutItem;
			cardData.row = this.layoutItem.row;
			cardData.column = this.layoutItem.column;
			// Back links are stored at minimum level 0, so they light as soon as the card is
			// unlocked; forward links wait for linkForwardLevel.
			cardData.AddLinks(this.layoutItem.linkBack);
			cardData.AddLinks(this.layoutItem.linkForward, this.layoutItem.linkForwardLevel);
			uiTextBlockName.Text = AttributeCardDefinition.GetCardName(this.layoutItem.friendlyID);
			AttributeCardDefinition cardDef = this.layoutItem.GetCardDef(false);
			progress.SetRange(0f, this.layoutItem.maxLevel);
			progress.SetValue((cardDef != null) ? cardDef.level : 0);
			progress.Update();
			imageLoader.LoadFromPath(this.layoutItem.GetBaseCardDef().cardIcon, null);
		}

		public void CleanUp()
		{
			imageLoader.CleanUp();
		}

		/// <summary>
		/// levelAdjust is added to the current definition level, or to 0 when there is none, to
		/// show a level different from the owned one.
		/// </summary>
		public void Refresh(int levelAdjust = 0)
		{
			AttributeCardDefinition cardDef = layoutItem.GetCardDef(false);
			button.SetTextColour(layoutItem.isUnlocked ? colourTextUnlocked : colourTextLocked);
			button.SetImageColour(layoutItem.isUnlocked ? colourImageUnlocked : colourImageLocked);
			button.RefreshImageColour();
			progress.SetValueBarColour(layoutItem.isUnlocked ? colourProgressUnlocked : colourProgressLocked);
			progress.SetTextColour(layoutItem.isUnlocked ? colourProgressTextUnlocked : colourProgressTextLocked);
			progress.SetValue(levelAdjust + ((cardDef != null) ? cardDef.level : 0));
			progress.Update();
		}

		private void OnClick(UIControl uiControl)
		{
			onClick?.Invoke(this);
		}
	}

	public sealed class SkillChartCanvas
	{
		public UIGrid uiGrid;

		public Action<SkillChartCard> onClickCard;

		public List<SkillChartCard> cards = new List<SkillChartCard>();

		/// <summary>
		/// Keyed by PackLink so that cards sharing a segment or node reuse one widget instead of
		/// stacking duplicates.
		/// </summary>
		public Dictionary<uint, SkillChartLink> links = new Dictionary<uint, SkillChartLink>();

		/// <summary>
		/// Packs the horizontal flag in bit 0, length from bit 1, column from bit 8 and row from
		/// bit 16. For example, row 2, column 3, length 1 and horizontal give 1 + 2 + 768 + 131072
		/// = 131843. Nodes use length 0 and are not horizontal, so they cannot collide with
		/// vertical bars, whose length is never 0.
		/// </summary>
		private uint PackLink(uint row, uint column, uint length, bool isHorizontal)
		{
			return (uint)((isHorizontal ? 1 : 0) | ((int)length << 1) | ((int)column << 8) | ((int)row << 16));
		}

		/// <summary>
		/// Reads back at most 7 bits of length, 8 of column and 16 of row.
		/// </summary>
		private void UnpackLink(uint packed, out uint row, out uint column, out uint length, out bool isHorizontal)
		{
			row = ((packed >> 16) & 0xFFFF);
			column = ((packed >> 8) & 0xFF);
			length = ((packed >> 1) & 0x7F);
			isHorizontal = (((packed & 1) == 1) ? true : false);
		}

		/// <summary>
		/// Destroys the grid's child widgets, then lets each card release its image loader. Both
		/// the card and link collections are emptied so the next build starts fresh.
		/// </summary>
		public void Clear()
		{
			if (uiGrid != null)
			{
				uiGrid.DestroyChildElements();
			}
			foreach (SkillChartCard card in cards)
			{
				card.CleanUp();
			}
			cards.Clear();
			links.Clear();
		}

		/// <summary>
		/// Walks each of the card's link paths from its own cell, one (rowStep, columnStep) pair at
		/// a time. A non-zero rowStep draws a vertical bar and rowStep wins if both are set;
		/// otherwise a horizontal bar is drawn; (0,0) drops a node. From the second pair on, a node
		/// is also placed at each turn. Example: a card at row 0, column 2 with path [1,0, 0,-2]
		/// draws a vertical bar rows 0 to 1, a node at (1,2), then a horizontal bar columns 0 to 2
		/// on row 1.
		/// </summary>
		public void AddCard(SkillChartCard chartCard, SkillChartCardData cardData)
		{
			cards.Add(chartCard);
			foreach (KeyValuePair<uint, int[]> linkPath in cardData.links)
			{
				if (linkPath.Value.Length > 0)
				{
					List<SkillChartLink> pathLinks = new List<SkillChartLink>();
					uint row = cardData.row;
					uint column = cardData.column;
					bool needsNode = false;
					for (int i = 0; i < linkPath.Value.Length; i += 2)
					{
						if (needsNode)
						{
							AddNode(chartCard, row, column, ref pathLinks);
						}
						int rowStep = linkPath.Value[i];
						int columnStep = linkPath.Value[i + 1];
						if (rowStep == 0 && columnStep == 0)
						{
							AddNode(chartCard, row, column, ref pathLinks);
							continue;
						}
						if (rowStep != 0)
						{
							if (rowStep < 0)
							{
								// For negative steps the position moves first so the bar is always
								// built from its lower coordinate. The same segment then gets the
								// same key whichever way a path crosses it.
								row -= (uint)(-rowStep);
								AddVerticalBar(chartCard, row, column, (uint)(-rowStep), ref pathLinks);
							}
							else
							{
								AddVerticalBar(chartCard, row, column, (uint)rowStep, ref pathLinks);
								row += (uint)rowStep;
							}
						}
						else if (columnStep < 0)
						{
							column -= (uint)(-columnStep);
							AddHorizontalBar(chartCard, row, column, (uint)(-columnStep), ref pathLinks);
						}
						else
						{
							AddHorizontalBar(chartCard, row, column, (uint)columnStep, ref pathLinks);
							column += (uint)columnStep;
						}
						needsNode = true;
					}
					// Stored per card with the path's minimum level so BakeStates can gate all
					// widgets of the path together.
					chartCard.links.Add(new KeyValuePair<uint, List<SkillChartLink>>(linkPath.Key, pathLinks));
				}
			}
		}

		public void AddNode(SkillChartCard card, uint row, uint column, ref List<SkillChartLink> links)
		{
			uint key = PackLink(row, column, 0u, isHorizontal: false);
			if (!this.links.TryGetValue(key, out var chartLink))
			{
				chartLink = SkillChartLink.NewNode(uiGrid, row, column);
				this.links.Add(key, chartLink);
			}
			links.Add(chartLink);
		}

		public void AddHorizontalBar(SkillChartCard card, uint row, uint column, uint length, ref List<SkillChartLink> links)
		{
			uint key = PackLink(row, column, length, isHorizontal: true);
			if (!this.links.TryGetValue(key, out var chartLink))
			{
				chartLink = SkillChartLink.NewHorizontalBar(uiGrid, row, column, row, column + length);
				this.links.Add(key, chartLink);
			}
			links.Add(chartLink);
		}

		public void AddVerticalBar(SkillChartCard card, uint row, uint column, uint length, ref List<SkillChartLink> links)
		{
			uint key = PackLink(row, column, length, isHorizontal: false);
			if (!this.links.TryGetValue(key, out var chartLink))
			{
				chartLink = SkillChartLink.NewVerticalBar(uiGrid, row, column, row + length, column);
				this.links.Add(key, chartLink);
			}
			links.Add(chartLink);
		}

		public void AddLayoutItem(AttributeLayoutManager.Item item)
		{
			SkillChartCard chartCard = new SkillChartCard(item, uiGrid, item.row, item.column, onClickCard);
			AddCard(chartCard, chartCard.cardData);
		}
	}

	/// <summary>
	/// One tab's content: the scroll viewer, its tree grid, the skill data and the widget canvas,
	/// with a lazy build guarded by two flags.
	/// </summary>
	private class PageSkills
	{
		private UIScrollViewer uiScrollViewer;

		private UIGrid uiGridTree;

		private SkillSet skillSet = new SkillSet();

		private bool initialised;

		private bool inInitialisation;

		private SkillChartCanvas chartCanvas = new SkillChartCanvas();

		/// <summary>
		/// Sizes the grid before any widget is added. Each logical row up to the highest used one
		/// becomes three pixel sub-rows. A row holding items gets 216/3 = 72 px per sub-row and an
		/// empty gap row gets 90/3 = 30 px.
		/// </summary>
		public void Bind(UIScrollViewer uiRoot, int skillTree, List<AttributeLayoutManager.Item> layoutItems)
		{
			skillSet.Init(skillTree, layoutItems);
			uiScrollViewer = uiRoot;
			uiGridTree = Helper.FindInChildren<UIGrid>(uiRoot, "Grid: Tree");
			chartCanvas.uiGrid = uiGridTree;
			chartCanvas.onClickCard = OnClickCard;
			chartCanvas.Clear();
			uint maxRow = 0u;
			HashSet<uint> usedRows = new HashSet<uint>();
			foreach (AttributeLayoutManager.Item layoutItem in skillSet.layoutItems)
			{
				usedRows.Add(layoutItem.row);
				if (layoutItem.row > maxRow)
				{
					maxRow = layoutItem.row;
				}
			}
			List<UIGridRow> gridRows = new List<UIGridRow>();
			for (uint row = 0u; row <= maxRow; row++)
			{
				float rowHeight = (usedRows.Contains(row) ? 216 : 90);
				rowHeight /= 3f;
				for (uint subRow = 0u; subRow < 3; subRow++)
				{
					UIGridRow gridRow = new UIGridRow();
					gridRow.Height = new UIGridLength(rowHeight, UIGridUnitType.Pixel);
					gridRows.Add(gridRow);
				}
			}
			chartCanvas.uiGrid.RowDefinitions = gridRows;
		}

		public void OnBegin()
		{
		}

		/// <summary>
		/// Clears widgets and flags so the next Update after the mode begins again rebuilds the
		/// tree from current data.
		/// </summary>
		public void OnEnd()
		{
			chartCanvas.Clear();
			initialised = false;
			inInitialisation = false;
		}

		public void OnShutdown()
		{
		}

		/// <summary>
		/// Builds all cards and links once, then bakes their states. inInitialisation keeps a
		/// re-entrant call during the build from starting a second one.
		/// </summary>
		public void Update()
		{
			if (!initialised && !inInitialisation)
			{
				inInitialisation = true;
				foreach (AttributeLayoutManager.Item layoutItem in skillSet.layoutItems)
				{
					chartCanvas.AddLayoutItem(layoutItem);
				}
				BakeStates();
				initialised = true;
				inInitialisation = false;
			}
		}

		public void SetActive(bool active)
		{
			uiScrollViewer.gameObject.SetActive(active);
		}

		public int GetPointsSpent()
		{
			return skillSet.GetPointsSpent();
		}

		public string GetCostToReclaimPoints()
		{
			return skillSet.GetCostToReclaimPoints();
		}

		/// <summary>
		/// Sends the sell request for this tree behind a wait dialog. Only on success are states
		/// rebaked and the cached points total invalidated, so the next mode Update shows the new
		/// figures.
		/// </summary>
		public void ReclaimPoints()
		{
			UIHelper.ShowServerWaitDialog(-1f);
			MonoSingletonAuto<ProfileManager>.Instance.RequestSellTree(skillSet.GetTree(), delegate(bool errorOccurred)
			{
				if (!errorOccurred)
				{
					BakeStates();
					skillSet.UpdateForPointsSpent();
					UIHelper.DismissServerWaitDialog();
				}
				else
				{
					UIHelper.DismissServerWaitDialog();
					ServerErrorHandler.ProcessServerError();
				}
			});
		}

		private void OnClickCard(SkillChartCard card)
		{
			ModalSkillDialog modalSkillDialog = ModalSkillDialog.FetchDialog();
			if (modalSkillDialog != null)
			{
				modalSkillDialog.InvokeDialog(skillSet, card.layoutItem, delegate
				{
					BakeStates();
				});
			}
		}

		/// <summary>
		/// Refreshes unlock flags, then marks every link active before ANDing in each card's
		/// per-path state. A link shared by several paths therefore stays lit only if every path
		/// using it is active. Cards are refreshed, and link sprites are updated last, once all
		/// paths have been applied.
		/// </summary>
		private void BakeStates()
		{
			skillSet.UpdateUnlockState();
			foreach (KeyValuePair<uint, SkillChartLink> link in chartCanvas.links)
			{
				link.Value.isActive = true;
			}
			foreach (SkillChartCard card in chartCanvas.cards)
			{
				SkillChartCard chartCard = card;
				if (chartCard == null)
				{
					continue;
				}
				AttributeCardDefinition cardDef = chartCard.layoutItem.GetCardDef(orBaseCard: false);
				foreach (KeyValuePair<uint, List<SkillChartLink>> levelLinks in card.links)
				{
					// A path is active only when its card is unlocked and the card's level has
					// reached the path's minimum level.
					bool isActive = chartCard.layoutItem.isUnlocked && cardDef.level >= levelLinks.Key;
					foreach (SkillChartLink chartLink in levelLinks.Value)
					{
						chartLink.isActive &= isActive;
					}
				}
				chartCard.Refresh();
			}
			foreach (KeyValuePair<uint, SkillChartLink> link in chartCanvas.links)
			{
				link.Value.Update();
			}
		}
	}

	private Page currentPage;

	private XUITabBar tabBar = new XUITabBar();

	private PageSkills pageHeroSkills = new PageSkills();

	private PageSkills pageBaseSkills = new PageSkills();

	private Dictionary<Page, PageSkills> pageLookup = new Dictionary<Page, PageSkills>();

	public static readonly string modeScene = "MenuScene_Attributes";

	private UITextBlock uiTextBlockSkillPoints;

	private UITextBlock uiTextBlockPointsSpent;

	private XUIPurchaseButton buttonReclaimPoints = new XUIPurchaseButton();

	/// <summary>
	/// Last values shown on screen. -1 and "unknown" force the first Update after Begin to write
	/// the text and button.
	/// </summary>
	private int lastGoodHeroPoints = -1;

	private int lastGoodHeroPointsSpent = -1;

	private string lastGoodCostToReclaim = "unknown";

	public override void Awake(MenuController menuController)
	{
		base.Awake(menuController);
		GameObject sceneRootNode = MenuController.GetSceneRootNode(modeScene);
		tabBar.AddTabButton(Helper.FindInChildren<UIButton>(sceneRootNode, "Button: Tab HeroSkills"), 1, XUITabBar.Position.Middle);
		tabBar.AddTabButton(Helper.FindInChildren<UIButton>(sceneRootNode, "Button: Tab BaseSkills"), 2, XUITabBar.Position.Middle);
		tabBar.SetEventHandler(OnClickTab);
		// Tree IDs 1 and 2 are passed to SkillSet and used as the tree number in the sell request.
		pageHeroSkills.Bind(Helper.FindInChildren<UIScrollViewer>(sceneRootNode, "ScrollViewer: Hero"), 1, MonoSingletonAuto<AttributeLayoutManager>.Instance.heroLayoutItems);
		pageBaseSkills.Bind(Helper.FindInChildren<UIScrollViewer>(sceneRootNode, "ScrollViewer: Base"), 2, MonoSingletonAuto<AttributeLayoutManager>.Instance.baseLayoutItems);
		pageLookup.Add(Page.HeroSkills, pageHeroSkills);
		pageLookup.Add(Page.BaseSkills, pageBaseSkills);
		buttonReclaimPoints.Bind(Helper.FindInChildren<UIButton>(sceneRootNode, "Button: ReclaimPoints"), OnClickReclaimPoints, false, false);
		uiTextBlockSkillPoints = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock: SkillPoints");
		uiTextBlockPointsSpent = Helper.FindInChildren<UITextBlock>(sceneRootNode, "TextBlock: PointsSpent");
	}

	/// <summary>
	/// Resets the display cache before selecting tab 1 with force, so the hero page is active and
	/// its values are redrawn.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		base.Begin(menuController, prevMode);
		MenuController.ForceUIRootUpdate(modeScene);
		lastGoodHeroPoints = -1;
		lastGoodHeroPointsSpent = -1;
		lastGoodCostToReclaim = "unknown";
		InitMenuScene(menuController);
		AddButtonHandlers();
		pageBaseSkills.OnBegin();
		pageHeroSkills.OnBegin();
		ModalTopStripDialog.ShowBackButton(null, 0, 0);
		ModalBottomStripDialog.EnterUsingBackButton(true);
		TutorialDialog.DoHeroPoints2();
	}

	public override void End(MenuController menuController, int nextMode)
	{
		RemoveButtonHandlers();
		// With Page.None the lookup in Update misses, so no page builds or reads data until a tab
		// is selected again.
		currentPage = Page.None;
		pageBaseSkills.OnEnd();
		pageHeroSkills.OnEnd();
		MonoSingletonAuto<BuffManager>.Instance.RefreshFrontendBuffs();
		ModalTopStripDialog.HideBackButton();
		ModalBottomStripDialog.LeaveUsingBackButton();
		base.End(menuController, nextMode);
	}

	public override void Shutdown(MenuController menuController)
	{
		pageBaseSkills.OnShutdown();
		pageHeroSkills.OnShutdown();
		base.Shutdown(menuController);
	}

	private void InitMenuScene(MenuController menuController)
	{
		tabBar.SelectTab(1, force: true);
	}

	/// <summary>
	/// Builds the active page if needed, then redraws the points text and reclaim button only when
	/// hero points, points spent or reclaim cost changed since the last draw.
	/// </summary>
	public override void Update(MenuController menuController)
	{
		base.Update(menuController);
		if (!pageLookup.TryGetValue(currentPage, out var page))
		{
			return;
		}
		page.Update();
		int heroPoints = MonoSingletonAuto<ProfileManager>.Instance.HeroPoints();
		int pointsSpent = page.GetPointsSpent();
		string costToReclaim = page.GetCostToReclaimPoints();
		if (heroPoints != lastGoodHeroPoints || pointsSpent != lastGoodHeroPointsSpent || costToReclaim != lastGoodCostToReclaim)
		{
			lastGoodHeroPoints = heroPoints;
			lastGoodHeroPointsSpent = pointsSpent;
			lastGoodCostToReclaim = costToReclaim;
			uiTextBlockSkillPoints.Text = MenuMode_Helpers.FormatNumber(heroPoints);
			uiTextBlockPointsSpent.Text = MenuMode_Helpers.FormatNumber(pointsSpent);
			if (!string.IsNullOrEmpty(costToReclaim))
			{
				buttonReclaimPoints.SetActive(isActive: true);
				buttonReclaimPoints.PopulateForCommodity(costToReclaim, TextManager.Msg("ATTRIBUTES_Footer_ReclaimPoints_ButtonTitle"));
				// The button stays visible but disabled when nothing has been spent, so there is
				// nothing to reclaim.
				buttonReclaimPoints.EnableButton(pointsSpent > 0);
			}
			else
			{
				buttonReclaimPoints.SetActive(isActive: false);
			}
		}
	}

	private void AddButtonHandlers()
	{
		buttonReclaimPoints.AddButtonHandlers();
	}

	private void RemoveButtonHandlers()
	{
		buttonReclaimPoints.RemoveButtonHandlers();
	}

	/// <summary>
	/// Shows only the page matching the tab and hides the other; the cast relies on the tab IDs
	/// matching Page values.
	/// </summary>
	private void OnClickTab(int tabID)
	{
		currentPage = (Page)tabID;
		pageBaseSkills.SetActive(currentPage == Page.BaseSkills);
		pageHeroSkills.SetActive(currentPage == Page.HeroSkills);
	}

	public void OnClickReclaimPoints(UIControl uiControl)
	{
		if (pageLookup.TryGetValue(currentPage, out var page))
		{
			page.ReclaimPoints();
		}
	}

	protected override string[] DoEnumerateScenes()
	{
		return new string[1] { modeScene };
	}

	public override void OnBeginTransitionOut()
	{
		base.OnBeginTransitionOut();
	}
}
