/*
 * Shows one card full screen and fills it from the card's definition. Bind looks up named children
 * under a root object once. Populate then picks a commodity or squad layout, tints the outline
 * meshes and loads a model prefab in the background. For squad cards it also dresses that model
 * with a character skin, and the card camera is enabled only when that work finishes. Squad cards
 * can also open a sell panel or a promotion panel, and clicking a promotion card calls Push, which
 * keeps a history that Pop walks back. CleanUp tears down the model, skin, panels and pending
 * timeline waits, and Push and Pop run it before each repopulate.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Fabric;

public sealed class XUIFullScreenCard
{
	/// <summary>
	/// Sub-panel for squad cards whose base group is "medal". It shows the commodity sprite and
	/// amount from the first usable sell reward entry.
	/// </summary>
	public sealed class CardHUD_Sell
	{
		private UIElement uiPanel;
		private UIImage uiImage;
		private UITextBlock uiTextBlock;
		
		public CardHUD_Sell() { }
		
		/// <summary>
		/// Caches the image and text block by child name and starts the panel hidden, so it stays
		/// invisible until Show finds a usable entry.
		/// </summary>
		public void Bind(UIElement uiPanel)
		{
			// Caller - XUIFullScreen::Bind
			
			this.uiPanel = uiPanel;
			
			this.uiImage = Helper.FindInChildren<UIImage>(this.uiPanel,"Image: Sell Commodity");
			this.uiTextBlock = Helper.FindInChildren<UITextBlock>(this.uiPanel,"TextBlock: Sell Value");
			
			this.uiPanel.gameObject.SetActive(false);
		}
		
		public void CleanUp() { }
		
		/// <summary>
		/// Each entry must be "name:amount" with exactly one colon, a name starting with
		/// "commodityMedal" and an integer amount. For example, "commodityMedalX:250" uses the
		/// whole name as the sprite and shows 250 formatted. Entries such as "gold:5",
		/// "commodityMedalX:abc" or "a:b:c" are skipped. Returns false, with the panel left hidden,
		/// when the array is null, empty or has no matching entry.
		/// </summary>
		public bool Show(string[] sellReward)
		{
			// Caller - XUIFullScreenCard::Populate
			
			bool rv = false;
			
			// Hide runs first so a previous reward never stays visible when no entry matches this
			// time.
			Hide();
			if(sellReward != null && sellReward.Length > 0)
			{
				foreach(string reward in sellReward)
				{
					string[] rewardBits = reward.Split(':');
					int amount = 0;
					if(rewardBits.Length == 2 && rewardBits[0].StartsWith("commodityMedal") && int.TryParse(rewardBits[1], out amount))
					{
						this.uiImage.AtlasSprite = rewardBits[0];
						this.uiTextBlock.Text = MenuMode_Helpers.FormatNumber(amount);
						this.uiPanel.gameObject.SetActive(true);
						// Forces the freshly activated panel to recompute its layout for the new
						// sprite and text now.
						this.uiPanel.InvalidateRecursive(UIElement.InvalidateFlags.UpdateAll,false);
						this.uiPanel.ForceUpdate();
						rv = true;
						// Only the first matching entry is shown; later entries are ignored.
						break;
					}
				}
			}

			return rv;
		}
		
		public void Hide()
		{
			this.uiPanel.gameObject.SetActive(false);
			CleanUp();
		}
	}
	
	// --- --- --- --- --- --- --- --- --- --- --- --- --- --- --- ---
	
	public sealed class CardHUD_Promote
	{
		/// <summary>
		/// Upper bound on mini cards built by Show. A longer list is cut, and OnClick only ever
		/// sees indices below this bound.
		/// </summary>
		static readonly int cardLimit = 10;
		
		private XUIFullScreenCard owner;
		private UIElement uiPanel;
		private UITextBlock uiTextBlockPrompt;
		private UIScrollViewer uiScrollViewer;
		private UIStackPanel uiStackPanel;
		
		/// <summary>
		/// The list passed to Show is kept by reference, not copied. Button UserData indexes into
		/// it, and CleanUp clears it, including the caller's list.
		/// </summary>
		private List<MetaCard> cardList = new List<MetaCard>();
		private List<XUIMiniSquadCard> uiCardList = new List<XUIMiniSquadCard>();
		
		public CardHUD_Promote() {}
		
		public void Bind(XUIFullScreenCard owner,UIElement uiPanel)
		{
			// Caller - XUIFullScreen::Bind
			
			this.uiPanel = uiPanel;
			this.owner = owner;
			
			this.uiTextBlockPrompt = Helper.FindInChildren<UITextBlock>(this.uiPanel,"TextBlock: Prompt");
			this.uiScrollViewer = Helper.FindInChildren<UIScrollViewer>(this.uiPanel,"ScrollViewer");
			this.uiStackPanel = Helper.FindInChildren<UIStackPanel>(this.uiPanel,"StackPanel");
			
			this.uiPanel.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Clears the card data, lets each mini card clean up, then destroys the stack panel's
		/// children, so the next Show starts with an empty row.
		/// </summary>
		public void CleanUp()
		{
			this.cardList.Clear();
			foreach(XUIMiniSquadCard uiCard in this.uiCardList)
				uiCard.CleanUp();
			this.uiCardList.Clear();
			this.uiStackPanel.DestroyChildElements();
		}
		
		/// <summary>
		/// Runs in two passes. First it looks for owned squad cards whose level-up chain has a
		/// rank-raising step that costs friendlyID. If it finds any, they are shown with the
		/// "owned" prompt. Otherwise it builds up to four dummy cards from any definitions whose
		/// level-up cost lists friendlyID. Returns whether the panel ended up visible.
		/// </summary>
		public bool ShowForSquadCard(string friendlyID)
		{
			// Caller - XUIFullScreenCard::Populate
			
			bool rv = false;
			
			// Only the first owned card met for each base ID has its chain walked. Later owned
			// cards sharing that base are skipped even if they would qualify.
			var baseProcessedSet = new HashSet<string>();
			var formList = new List<MetaCard>();
			
			// identify owned cards for promotion
			foreach(MetaCard card in MonoSingletonAuto<ProfileManager>.Instance.SquadCards())
			{
				SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(card.FID);
				if(cardDef != null && !baseProcessedSet.Contains(cardDef.baseID))
				{
					baseProcessedSet.Add(cardDef.baseID);
					
					// This follows the levelUpID chain forward from the owned card. It stops on a
					// step that lowers rank, or keeps rank without raising level, so a looping chain
					// cannot run forever. A card is suggested when a rank-raising step lists this
					// card's FID in its cost.
					while(cardDef != null)
					{
						// A missing or empty levelUpID gives null here, which ends the while loop
						// after cardDef is set to null below.
						SquadCardDefinition nxtCardDef = string.IsNullOrEmpty(cardDef.levelUpID)?
							null:
							MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.levelUpID);
						if(nxtCardDef != null)
						{
							if(nxtCardDef.rank < cardDef.rank ||
								(nxtCardDef.rank == cardDef.rank && nxtCardDef.level <= cardDef.level))
							{
								break;
							}
							else if(nxtCardDef.rank > cardDef.rank && cardDef.levelUpCost != null && System.Array.Exists(cardDef.levelUpCost,x => x == friendlyID))
							{
								// Deduplicated by instance ID, so the same owned card is never
								// listed twice.
								if(!formList.Exists(x => x.IID == card.IID))
									formList.Add(card);
								break;
							}
						}
						
						cardDef = nxtCardDef;
					}
				}
			}
			
			if(formList.Count > 0)
				rv = Show(formList,true);
			else
			{
				// generate progression example - suggest a squad card it can evolve into given cost!
				baseProcessedSet.Clear();
				// This fallback pass does not test whether the next step raises rank. Any
				// definition with a levelUpID whose cost lists friendlyID counts, one per base ID.
				foreach(var cardDef in MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<SquadCardDefinition>())
				{
					if(cardDef != null && !baseProcessedSet.Contains(cardDef.baseID) &&
						!string.IsNullOrEmpty(cardDef.levelUpID) &&
						cardDef.levelUpCost != null && System.Array.Exists(cardDef.levelUpCost,x => x == friendlyID))
					{
						// create dummy card
						baseProcessedSet.Add(cardDef.baseID);
						if(!formList.Exists(x => x.FID == cardDef.friendlyID))
						{
							// These cards are built from definitions, not taken from the profile.
							// Clicking one still opens it through Push like an owned card.
							MetaCard newMetaCard = MonoSingletonAuto<CardDefinitionManager>.Instance.DummyCardFromFriendlyID(cardDef.friendlyID);
							formList.Add(newMetaCard);
							
							// The fallback stops at four suggestions, below cardLimit.
							if(formList.Count == 4)
								break;
						}
					}
				}
				
				// formList may be empty here, and then Show returns false and the panel stays
				// hidden.
				rv = Show(formList,false);
			}
			
			return rv;
		}

		/// <summary>
		/// Hide first destroys the previous row of mini cards. Then one mini card is built per
		/// entry, up to cardLimit, sized to a height of 120 with 8-unit side margins. Each button
		/// stores its list index in UserData. Returns false and leaves the panel hidden when the
		/// list is empty.
		/// </summary>
		private bool Show(List<MetaCard> promotedCards,bool owned)
		{
			// Caller - XUIFullScreenCard::CardHUD_Promote::ShowForSquadCard
			
			bool rv = false;
			
			Hide();
			
			this.cardList = promotedCards;
			if(this.cardList.Count > 0)
			{
				for(int i = 0, c = Mathf.Min(this.cardList.Count,cardLimit) ; i < c ; i++)
				{
					MetaCard card = this.cardList[i];

					XUIMiniSquadCard uiCard;
					uiCard = new XUIMiniSquadCard();
					if(uiCard != null)
					{
						GameObject uiCardGO = uiCard.CreateAndBind(true);
						if(uiCardGO != null)
						{
							uiCard.SetSizeFromHeight(120);
							uiCard.Populate(card,true,true,true);
							uiCard.EnableClick(OnClick,true);
							// OnClick reads this index back to find the card in cardList.
							uiCard.GetButton().UserData = i;
							UIElement uiElementCard = uiCard.GetUIElement();
							uiElementCard.Margin = new RectOffset(8,8,0,0);
							Helper.SetLayer(uiCardGO,22,true);
							this.uiStackPanel.AddChild(uiElementCard);
						}
					}
				}
				
				// The prompt text key depends on whether the list holds owned cards or generated
				// suggestions.
				this.uiTextBlockPrompt.Text = TextManager.Msg(owned?"FULLSCREENCARD_HUD_PromoteOwned":"FULLSCREENCARD_HUD_Promotes");
				this.uiPanel.gameObject.SetActive(true);
				this.uiPanel.InvalidateRecursive(UIElement.InvalidateFlags.UpdateAll,false);
				this.uiPanel.ForceUpdate();
				rv = true;
			}

			return rv;
		}
		
		public void Hide()
		{
			this.uiPanel.gameObject.SetActive(false);
			CleanUp();
		}
		
		/// <summary>
		/// Reads the clicked card before calling Push. Push runs the owner's CleanUp, which clears
		/// cardList through this panel's CleanUp. Indices outside the list are ignored.
		/// </summary>
		private void OnClick(UIControl uiControl)
		{
			int idx = (uiControl as UIButton).UserData;
			if(idx >= 0 && idx < this.cardList.Count)
			{
				MetaCard card = this.cardList[idx];
				owner.Push(card);
			}
		}
	}
	
	// --- --- --- --- --- --- --- --- --- --- --- --- --- --- --- ---

	private List<MetaCard> cardStack = new List<MetaCard>();
	/// <summary>
	/// Card on screen. Set by Populate only once a definition is found, and added to the history by
	/// Push.
	/// </summary>
	private MetaCard currentCard;
	
	private CardHUD_Promote HUDPromote = new CardHUD_Promote();
	private CardHUD_Sell HUDSell = new CardHUD_Sell();
	
	private GameObject goRoot;
	private GameObject goCardRoot;

	private UIElement uiElementAttack;
	private UIElement uiElementHP;
	private UIElement uiElementLevel;
	private UIElement uiElementCommodity;
	private UIElement uiElementRarity;

	private UIImage uiImageAttack;
	private UIImage uiImageCommodity;
	private UIImage uiImageRank;
	
	private UITextBlock uiTextBlockAttack;
	private UITextBlock uiTextBlockHP;
	private UITextBlock uiTextBlockLevel;
	private UITextBlock uiTextBlockName;
	private UITextBlock uiTextBlockNumber;
	private UITextBlock uiTextBlockHeader;
	private UITextBlock uiTextBlockRank;
	private UITextBlock uiTextBlockDescription;
	private UITextBlock uiTextBlockCommodity;
	
	// Card visual effects
	private ZALVATIA.TimelineController maxRankTimelineController;
	/// <summary>
	/// Max rank whose animation Populate should play. Only PopulateForSquadCard sets it, and
	/// Populate resets it to 0, meaning "none", before and after use.
	/// </summary>
	private int rankForMaxRankAnim = 0;
	private UITextBlockCustom uiTBIMaxRankName;
	private ZALVATIA.TimelineController maxRarityTimelineController;
	/// <summary>
	/// Shared stop signal for TimelineWait_Async. CleanUp sets it, and the timeline callbacks clear
	/// it before starting a new wait.
	/// </summary>
	private bool timelineWaitAsyncTerminate = false;

	private GameObject goTallFlames;
	private GameObject goShortFlames;
	
	// character related variables
	private CharacterViewer characterViewer;
	
	/// <summary>
	/// Skin scale and rotation recorded just before the per-model overrides are applied. CleanUp
	/// restores them only when haveOriginalCharacterRST is set.
	/// </summary>
	private Vector3 originalCharacterScale = Vector3.one;
	private Vector3 originalCharacterRotation = Vector3.zero;
	private bool haveOriginalCharacterRST = false;

	// different coloured meshes
	private List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
	
	private MaterialColorTintMessage attackTintSystem;
	
	private GameObject goModelRoot;
	
	private GameObject goModel;
	
	private Camera cardCamera;

	private XUIObjectLoader objectLoader = new XUIObjectLoader();

	// --- --- --- --- --- --- --- --- --- --- --- --- --- --- --- ---

	public XUIFullScreenCard() { }
	
	/// <summary>
	/// Must run once before Populate, Push, Pop or CleanUp, since those use the cached elements,
	/// camera and timelines without null checks. Elements are found by child name, so renaming them
	/// in the prefab breaks the lookup.
	/// </summary>
	public void Bind(GameObject goRoot)
	{
		this.goRoot = goRoot;
		
		this.goCardRoot = Helper.FindInChildren(this.goRoot,"PF_Card_00");
		this.goModelRoot = Helper.FindInChildren(this.goRoot,"CardContent");

		this.uiElementAttack = Helper.FindInChildren<UIElement>(this.goRoot,"Grid: Attack");
		this.uiElementHP = Helper.FindInChildren<UIElement>(this.goRoot,"Grid: HP");
		this.uiElementLevel = Helper.FindInChildren<UIElement>(this.goRoot,"Grid: Level");
		this.uiElementCommodity = Helper.FindInChildren<UIElement>(this.goRoot,"Grid: Commodity");
		this.uiElementRarity = Helper.FindInChildren<UIElement>(this.goRoot,"Grid: Rarity");

		this.uiImageAttack = Helper.FindInChildren<UIImage>(this.goRoot,"Image: Attack");
		this.uiImageCommodity = Helper.FindInChildren<UIImage>(this.goRoot,"Image: Commodity");
		this.uiImageRank = Helper.FindInChildren<UIImage>(this.goRoot,"Image: Rank");
		
		this.uiTextBlockAttack = Helper.FindInChildren<UITextBlock>(this.goRoot,"TextBlock: Attack");
		this.uiTextBlockHP = Helper.FindInChildren<UITextBlock>(this.goRoot,"TextBlock: HP");
		this.uiTextBlockLevel = Helper.FindInChildren<UITextBlock>(this.goRoot,"TextBlock: Level");
		this.uiTextBlockName = Helper.FindInChildren<UITextBlock>(this.goRoot,"TextBlock: Name");
		this.uiTextBlockNumber = Helper.FindInChildren<UITextBlock>(this.goRoot,"TextBlock: CardNumber");
		this.uiTextBlockHeader = Helper.FindInChildren<UITextBlock>(this.goRoot,"TextBlock: Headertext");
		this.uiTextBlockRank = Helper.FindInChildren<UITextBlock>(this.goRoot,"TextBlock:Rank");
		this.uiTextBlockDescription = Helper.FindInChildren<UITextBlock>(this.goRoot,"TextBlock: Description");
		this.uiTextBlockCommodity = Helper.FindInChildren<UITextBlock>(this.goRoot,"TextBlock: Commodity");

		this.goTallFlames = Helper.FindInChildren(this.goRoot,"CardOutlineGlowFlames");
		this.goShortFlames = Helper.FindInChildren(this.goRoot,"CardOutlineGlowShortFlames");
		
		this.characterViewer = Helper.FindInChildren<CharacterViewer>(this.goRoot,"CharacterViewer");
		
		attackTintSystem = Helper.FindInChildren<MaterialColorTintMessage>(this.goRoot);

		// allow for custom coloured card outlines
		GameObject go;
		// Outline meshes that are not found are left out, so tinting just skips them.
		go = Helper.FindInChildren(this.goRoot,"CardOutlineGlow");
		if(go != null)
			this.meshRenderers.Add(go.GetComponent<MeshRenderer>());
		go = Helper.FindInChildren(this.goRoot,"CardFill_02");
		if(go != null)
			this.meshRenderers.Add(go.GetComponent<MeshRenderer>());
		
		HUDPromote.Bind(this,Helper.FindInChildren<UIElement>(this.goRoot,"Grid: Promote"));
		HUDSell.Bind(Helper.FindInChildren<UIElement>(this.goRoot,"Grid: Sell"));
		
		// max rank timeline effect
		maxRankTimelineController = Helper.FindInChildren<ZALVATIA.TimelineController>(this.goRoot,"PF_HUD_MaxRank");
		// Both timelines report range completion to the callbacks below and start inactive until
		// Populate activates the max-rank one.
		maxRankTimelineController.RangeCallback = MaxRankTimelineRangeCallback;
		uiTBIMaxRankName = Helper.FindInChildren<UITextBlockCustom>(maxRankTimelineController,"MaxRankText");
		maxRankTimelineController.gameObject.SetActive(false);
		maxRarityTimelineController = Helper.FindInChildren<ZALVATIA.TimelineController>(this.goRoot,"PF_HUD_MaxRarity");
		maxRarityTimelineController.RangeCallback = MaxRarityTimelineRangeCallback;
		maxRarityTimelineController.gameObject.SetActive(false);
		
		cardCamera = Helper.FindInChildren<Camera>(goRoot,"Camera: CardCam");
		Vector3 camPos = cardCamera.transform.localPosition;
		// Worked value: with a DefinitionScalar of 1, z becomes -100 - 1000 = -1100. x and y come
		// from the local position, and the result is written as the world position.
		camPos.z = -100f - ( 1000f * UIManager.DefinitionScalar );
		cardCamera.transform.position = camPos;
		// The camera stays off until the card's model and pose are ready; the load callbacks turn
		// it back on.
		cardCamera.enabled = false;
		
		// if the card has a button, will need to disable...
		UIButton cardBtn = goCardRoot.GetComponentInChildren<UIButton>();
		if(cardBtn != null)
		{
			cardBtn.enabled = false;
			BoxCollider bc = cardBtn.GetComponent<BoxCollider>();
			if(bc != null)
				bc.enabled = false;
		}
	}
	
	/// <summary>
	/// Resets everything Populate sets up. It clears the history, turns the camera off and destroys
	/// the loaded model. It restores the original skin scale and rotation before releasing the
	/// skin, cleans up the loader and both panels, signals pending timeline waits to stop and hides
	/// both timelines.
	/// </summary>
	public void CleanUp()
	{
		// Caller - Console_Cards
		currentCard = null;
		cardStack.Clear();
		
		cardCamera.enabled = false;
		
		if(goModel != null)
		{
			GameObject.Destroy(goModel);
			goModel = null;
		}
		
		if(characterViewer != null)
		{
			if(this.haveOriginalCharacterRST)
			{
				characterViewer.SetSkinScale(originalCharacterScale);
				characterViewer.SetSkinRotation(originalCharacterRotation);
				haveOriginalCharacterRST = false;
			}
			characterViewer.ReleaseSkin();
		}
		
		this.objectLoader.CleanUp();
		
		this.HUDPromote.CleanUp();
		this.HUDPromote.Hide();
		
		this.HUDSell.CleanUp();
		this.HUDSell.Hide();
		
		timelineWaitAsyncTerminate = true;
		
		maxRankTimelineController.gameObject.SetActive(false);
		maxRarityTimelineController.gameObject.SetActive(false);
	}
	
	public GameObject GetCardRoot()
	{
		return this.goCardRoot;
	}
	
	/// <summary>
	/// Example: with history [A] and B on screen, Push(C) saves [A, B], clears the view and shows
	/// C. The history is copied before CleanUp because CleanUp empties both cardStack and
	/// currentCard.
	/// </summary>
	public void Push(MetaCard card)
	{
		var tempStack = new List<MetaCard>(cardStack);
		if(currentCard != null)
			tempStack.Add(currentCard);
		
		CleanUp();
		
		cardStack = tempStack;
		Populate(card);
	}
	
	/// <summary>
	/// Example: with history [A, B] and C on screen, Pop shows B and leaves [A]; C is not kept.
	/// With an empty history it returns false and leaves the view as it is.
	/// </summary>
	public bool Pop()
	{
		bool rv = false;
		
		if(cardStack.Count > 0)
		{
			var tempStack = new List<MetaCard>(cardStack);
			CleanUp();
			cardStack = tempStack;
			MetaCard card = cardStack[cardStack.Count - 1];
			cardStack.RemoveAt(cardStack.Count - 1);
			Populate(card);
			rv = true;
		}
		
		return rv;
	}

	/// <summary>
	/// Returns without changes when the card has no definition, so after Push the view stays
	/// cleared. Card types other than "commodity" and "squad" get only the timeline handling and
	/// the sound event.
	/// </summary>
	public void Populate(MetaCard card)
	{
		// Caller - Console_Cards::PopulateIII
		// Caller - XUIFullScreenCard::Push
		// Caller - XUIFullScreenCard::Pop
		
		var cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(card.FID);
		if(cardDef == null)
			return;
		
		currentCard = card;
		
		// Cleared first, so a commodity card, which never sets it, does not play a max-rank
		// animation.
		this.rankForMaxRankAnim = 0; // set to a valid value if wanted
		
		switch(cardDef.cardType)
		{
			case "commodity": PopulateForCommodityCard(card); break;
			case "squad": PopulateForSquadCard(card); break;
		}

		string timelineMaxRankRangeName = string.Empty;
		// Ranks 1 to 6 map to named timeline ranges, and any other value plays nothing. For
		// example, a max rank of 3 selects "Sergeant_Range".
		switch(this.rankForMaxRankAnim)
		{
			case 1: timelineMaxRankRangeName = "Private_Range"; break;
			case 2: timelineMaxRankRangeName = "Corporal_Range"; break;
			case 3: timelineMaxRankRangeName = "Sergeant_Range"; break;
			case 4: timelineMaxRankRangeName = "Major_Range"; break;
			case 5: timelineMaxRankRangeName = "Colonel_Range"; break;
			case 6: timelineMaxRankRangeName = "General_Range"; break;
		}
		
		if(!string.IsNullOrEmpty(timelineMaxRankRangeName))
		{
			if(this.uiTBIMaxRankName != null)
				this.uiTBIMaxRankName.RefreshText = MonoSingletonAuto<LanguageManager>.Instance.ToUpperForGameCulture(MenuMode_Helpers.GetRankName(this.rankForMaxRankAnim));
			
			ZALVATIA.TimelineRange range = Helper.FindInChildren<ZALVATIA.TimelineRange>(goRoot,timelineMaxRankRangeName);
			// The text sub-range is given the chosen rank range as its endPlayRange, and the rank
			// name shown in it is upper-cased for the game culture.
			ZALVATIA.TimelineRange subRange = Helper.FindInChildren<ZALVATIA.TimelineRange>(goRoot,"MaxRankTextRange");
			if(range != null && subRange != null)
				subRange.endPlayRange = range;
			
			maxRankTimelineController.gameObject.SetActive(true);
			// Restarts the timeline from time zero so a card shown earlier does not resume
			// mid-animation.
			this.maxRankTimelineController.Time = 0f;
			this.maxRankTimelineController.PlayRange(timelineMaxRankRangeName,false);
		}
		else
		{
			this.maxRankTimelineController.gameObject.SetActive(false);
		}
		
		this.rankForMaxRankAnim = 0;
		
		// The audio event fires on every Populate whose card has a definition, including Push and
		// Pop.
		Fabric.EventManager.Instance.PostEvent("Hud/Display_Card");
	}
	
	/// <summary>
	/// Hides the squad stats and clears the texts. It shows the commodity sprite, named by the
	/// card's FID, with the card's value, turns off both flames and tints everything with the
	/// definition's colour.
	/// </summary>
	private void PopulateForCommodityCard(MetaCard card)
	{
		CommodityCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CommodityCardDefinition>(card.FID);
		
		this.uiTextBlockHeader.Text = TextManager.Msg(card.FID);
		this.uiTextBlockName.Text = string.Empty;
		this.uiTextBlockNumber.Text = string.Empty;
		this.uiTextBlockDescription.Text = string.Empty;
		
		// rarity
		if(this.uiElementRarity != null)
		{
			this.uiElementRarity.Visibility = UIElement.VisibilityType.Collapsed;
			this.uiElementRarity.gameObject.SetActive(false);
		}
		
		// HP
		this.uiTextBlockHP.Text = string.Empty;
		this.uiElementHP.Visibility = UIElement.VisibilityType.Collapsed;

		// level
		this.uiTextBlockLevel.Text = string.Empty;
		this.uiElementLevel.Visibility = UIElement.VisibilityType.Collapsed;
		
		// attack				
		this.uiTextBlockAttack.Text = string.Empty;
		this.uiElementAttack.Visibility = UIElement.VisibilityType.Collapsed;
		
		if(this.uiElementCommodity != null)
		{
			this.uiImageCommodity.AtlasSprite = card.FID;
			this.uiTextBlockCommodity.Text = MenuMode_Helpers.FormatNumber(card.Value);
			this.uiElementCommodity.Visibility = UIElement.VisibilityType.Visible;
		}
		
		// card effects
		this.goTallFlames.SetActive(false);
		this.goShortFlames.SetActive(false);
		
		Color cardColour = cardDef.ExtractColour();
		foreach(var meshRendererInstance in meshRenderers)
			meshRendererInstance.material.SetColor("_TintColor",cardColour);
		
		if(attackTintSystem != null)
		{
			attackTintSystem.RefreshSwapList();
			attackTintSystem.SetElement(cardColour);
			attackTintSystem.ApplyColours();
		}
		
		// load model
		string cardModel = !string.IsNullOrEmpty(cardDef.cardModel)?
			cardDef.cardModel:
			string.Empty;
		if(!string.IsNullOrEmpty(cardModel))
		{
			// The model loads in the background, and this callback may run after later frames. It
			// instantiates the model under the content root and calls Awake on every PrefabLink,
			// including inactive ones. It moves the model to the Shine layer and only then enables
			// the camera.
			objectLoader.LoadFromPath(cardModel + ".prefab", delegate(AssetRef assetRef) 
			{
				this.goModel = GameObject.Instantiate(assetRef.Asset) as GameObject;
				Helper.SetParentLocal(this.goModel,this.goModelRoot.transform);
				ZALVATIA.PrefabLink[] prefabLinks = this.goModel.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
				foreach(ZALVATIA.PrefabLink pl in prefabLinks)
					pl.Awake();
				Helper.SetLayer(this.goModel,AutoLayer.Shine,true);
				cardCamera.enabled = true;
			});
		}
		else
			cardCamera.enabled = true;			
	}

	/// <summary>
	/// Fills the squad layout from GetUIStats and picks the sell or promote panel by the base
	/// card's group. It then loads the model named after the card, or its base, plus a
	/// weapon-handedness suffix, and puts the character skin into its "Character" child.
	/// </summary>
	private void PopulateForSquadCard(MetaCard card)
	{
		SquadCardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(card.FID);
		SquadCardDefinition baseCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<SquadCardDefinition>(cardDef.baseID);
		
		string group;
		string title;
		int rank;
		int level;
		int experience;
		float attack;
		DamageHandlerBase.DamageElement attackType;
		SquadCardDefinition.GetUIStats(card,out group,out title,out rank,out level,out experience,out attack,out attackType);

		// type sprite based on damage element
		string typeSprite;
		Color typeColour;
		MenuMode_Helpers.GetDamageSpriteAndColour(attackType,out typeSprite,out typeColour);

		// header
		this.uiTextBlockHeader.Text = string.Empty;
		
		// name				
		this.uiTextBlockName.Text = TextManager.Msg(string.Format("CTITLE_{0}",group));
		
		// number				
		this.uiTextBlockNumber.Text = TextManager.Msg(string.Format("CNUMBER_{0}",group));
		
		if(!string.IsNullOrEmpty(card.Skill))
		{
			SquadSkillDefinition skillDef = MonoSingletonAuto<SquadSkillManager>.Instance.GetSkillDef(card.Skill);
			// Placeholders in the localized skill text are replaced with skill values. For
			// example, buffValues {5, 10} turn "<BUFF0>" into "5" and "<BUFF1>" into "10".
			string desc = TextManager.Msg("SKILLDESC_" + card.Skill)
				.Replace("<ATKSCALE>", "" + skillDef.attackScale)
				.Replace("<ATKCOUNT>", "" + skillDef.uses);
			if (skillDef.buffValues != null)
			{
				for (int i = 0; i < skillDef.buffValues.Length; i++)
				{
					desc = desc.Replace("<BUFF" + i + ">", "" + skillDef.buffValues[i]);
				}
			}
			this.uiTextBlockDescription.Text = desc;
		}
		else
			this.uiTextBlockDescription.Text = string.Empty;
		
		// rarity
		if(this.uiElementRarity != null)
		{
			this.uiElementRarity.Visibility = UIElement.VisibilityType.Visible;
			this.uiElementRarity.gameObject.SetActive(true);
		}
		
		// rank				
		if(rank == 6)
		{
			this.uiImageRank.Visibility = UIElement.VisibilityType.Visible;
			this.uiTextBlockRank.Text = string.Empty;
			this.uiTextBlockRank.Visibility = UIElement.VisibilityType.Hidden;
		}
		else
		{
			this.uiImageRank.Visibility = UIElement.VisibilityType.Hidden;
			this.uiTextBlockRank.Text = "" + rank;
			this.uiTextBlockRank.Visibility = UIElement.VisibilityType.Visible;
		}

		// level		
		this.uiTextBlockLevel.Text = MenuMode_Helpers.FormatNumber(level);
		this.uiElementLevel.Visibility = UIElement.VisibilityType.Visible;

		// HP		
		this.uiTextBlockHP.Text = MenuMode_Helpers.FormatNumber(experience);
		this.uiElementHP.Visibility = UIElement.VisibilityType.Visible;

		// attack				
		this.uiImageAttack.AtlasSprite = typeSprite;
		this.uiTextBlockAttack.Text = MenuMode_Helpers.FormatNumber(Mathf.FloorToInt(attack));
		this.uiElementAttack.Visibility = UIElement.VisibilityType.Visible;
		
		if(this.uiElementCommodity != null)
		{
			this.uiTextBlockCommodity.Text = string.Empty;
			this.uiElementCommodity.Visibility = UIElement.VisibilityType.Hidden;
		}
		
		// card effects
		this.goTallFlames.SetActive(cardDef.rank == 6);
		this.goShortFlames.SetActive(cardDef.rank == 5);
		
		Color32 fixedColour32 = new Color32(81,149,162,255);
		foreach(var meshRendererInstance in meshRenderers)
			meshRendererInstance.material.SetColor("_TintColor",fixedColour32);
		
		if(attackTintSystem != null)
		{
			attackTintSystem.RefreshSwapList();
			attackTintSystem.SetElement(MenuMode_Helpers.GetDamageTypeAsString(attackType));
			attackTintSystem.ApplyColours();
		}
		
		// The rank animation is queued only when no panel was shown. An "evo" card with no
		// candidates, or a "medal" card with no usable reward, still gets it.
		bool hudShown = false;
		if(baseCardDef.groupName == "medal")
			hudShown = this.HUDSell.Show(cardDef.sellReward);
		else if(baseCardDef.groupName == "evo")
			hudShown = this.HUDPromote.ShowForSquadCard(card.FID);
		
		if(!hudShown)
		{
			this.rankForMaxRankAnim = SquadCardDefinition.GetMaxRank(cardDef);
		}
				
		// load model
		string cardModel = !string.IsNullOrEmpty(cardDef.cardModel)?
			cardDef.cardModel:
			!string.IsNullOrEmpty(baseCardDef.cardModel)?
				baseCardDef.cardModel:
				string.Empty;
		if(!string.IsNullOrEmpty(cardModel))
		{
			WeaponDatabase.WeaponDBItem w = WeaponDatabase.GetWeaponByID(card.Weapon);
			// A weapon index of 0 adds "_Shoulder". Any other value is cast to int and adds
			// "_NHanded"; for example, 2.0 gives "Model_2Handed".
			float weaponIndex = w.GetWeaponAnimIndex();

			if (weaponIndex == 0f)
			{
				cardModel += "_Shoulder";
			}
			else
			{
				cardModel = cardModel + "_" + ((int)weaponIndex) + "Handed";
			}

			// Built from the damage element's enum name, which is appended to "skinColour".
			string skinColour = "skinColour" + attackType;
			
			objectLoader.LoadFromPath(cardModel + ".prefab", delegate(AssetRef assetRef) 
			{
				this.goModel = GameObject.Instantiate(assetRef.Asset) as GameObject;
				Helper.SetParentLocal(this.goModel,this.goModelRoot.transform);
				ZALVATIA.PrefabLink[] prefabLinks = this.goModel.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
				foreach(ZALVATIA.PrefabLink pl in prefabLinks)
					pl.Awake();
				Helper.SetLayer(this.goModel,AutoLayer.Shine,true);
				
				// Tinting runs again after the model is added, so the swap list is rebuilt with
				// the new model's materials.
				if(attackTintSystem != null)
				{
					attackTintSystem.RefreshSwapList();
					attackTintSystem.SetElement(MenuMode_Helpers.GetDamageTypeAsString(attackType));
					attackTintSystem.ApplyColours();
				}

				this.characterViewer.stagePosition = Helper.FindInChildren(this.goModel,"Character");
				this.characterViewer.ReleaseSkin();
				// The card's own skin ID wins over the base card's when it is not empty.
				this.characterViewer.SetSkin(
				  string.IsNullOrEmpty(cardDef.skinID)?
					baseCardDef.skinID:
					cardDef.skinID, 
					skinColour, 
					card.Weapon, 
					(bool success) => 
					{
						if(success)
						{
							int poseIndex = 1;
							float scaleMul = 1f;
							float rotVal = 0f;
							
							// per-model overrides from the meta constants
							string[] fidSplit = card.FID.Split('_');

							string modelName = fidSplit[0].Remove(0, 5);

							int big = -1;
							if (int.TryParse(modelName, out big))
							{
								// The pose lists are checked in order 0, 1, 2, and the first list
								// containing the key wins.
								if (MetaConstsManager.metaConsts.squadFullCard_ForcePose0 != null && System.Array.Exists(MetaConstsManager.metaConsts.squadFullCard_ForcePose0, x => x == big))
								{
									poseIndex = 0;
								}
								else if (MetaConstsManager.metaConsts.squadFullCard_ForcePose1 != null && System.Array.Exists(MetaConstsManager.metaConsts.squadFullCard_ForcePose1, x => x == big))
								{
									poseIndex = 1;
								}
								else if (MetaConstsManager.metaConsts.squadFullCard_ForcePose2 != null && System.Array.Exists(MetaConstsManager.metaConsts.squadFullCard_ForcePose2, x => x == big))
								{
									poseIndex = 2;
								}

								if (MetaConstsManager.metaConsts.squadFullCard_ForceReducedScale != null)
								{
									// The array holds flat pairs of key and percent. For example,
									// {12, 80} scales model 12 to 0.8. A later pair with the same
									// key overrides an earlier one.
									for (var i = 0; i < MetaConstsManager.metaConsts.squadFullCard_ForceReducedScale.Length; i += 2)
									{
										int n = MetaConstsManager.metaConsts.squadFullCard_ForceReducedScale[i];
										if (big == n)
										{
											int actualScale = MetaConstsManager.metaConsts.squadFullCard_ForceReducedScale[i + 1];
											scaleMul = actualScale * 0.01f;
										}
									}
								}

								if (MetaConstsManager.metaConsts.squadFullCard_ForceRotation != null)
								{
									// The array holds flat pairs of key and value. The matching
									// value becomes the skin's Y rotation, with the last match
									// winning.
									for (var i = 0; i < MetaConstsManager.metaConsts.squadFullCard_ForceRotation.Length; i += 2)
									{
										int n = MetaConstsManager.metaConsts.squadFullCard_ForceRotation[i];
										if (big == n)
										{
											int actualRot = MetaConstsManager.metaConsts.squadFullCard_ForceRotation[i + 1];
											rotVal = actualRot;
										}
									}
								}
							}

							if(poseIndex < 0)
								poseIndex = weaponIndex == 0f?
									2:
									Mathf.Abs(cardDef.baseID.GetHashCodeMonoMethod()) % 2;
							
							// The camera is enabled only once the weapon pose has been applied.
							this.characterViewer.SetWeaponPose(weaponIndex, poseIndex, delegate()
							{
								cardCamera.enabled = true;
							}, false);

							// Records the skin's scale and rotation before the overrides below
							// change them, so CleanUp can put them back.
							this.originalCharacterScale = this.characterViewer.GetSkinScale();
							this.originalCharacterRotation = this.characterViewer.GetSkinRotation();
							this.haveOriginalCharacterRST = true;

							this.characterViewer.SetSkinScale(new Vector3(scaleMul, scaleMul, scaleMul));
							this.characterViewer.SetSkinRotation(new Vector3(0f, rotVal, 0f));
						}
					}
				);
			});
		}
		else
			cardCamera.enabled = true;
	}

	/// <summary>
	/// When any of the six rank ranges completes, this waits 1.5 seconds and then plays
	/// "MaxRankTextRange". The stop flag is cleared first, so a stop set by an earlier CleanUp does
	/// not cancel this new wait.
	/// </summary>
	private void MaxRankTimelineRangeCallback(ZALVATIA.TimelineRangeCallbackData cb)
	{
		if( cb != null && 
			cb.CallbackType == ZALVATIA.TimelineRangeCallbackData.CallbackTypes.OnComplete && 
			cb.TimelineThread != null )
		{
			if(	cb.TimelineThread.name == "Colonel_Range" ||
				cb.TimelineThread.name == "Corporal_Range" ||
				cb.TimelineThread.name == "General_Range" ||
				cb.TimelineThread.name == "Major_Range" ||
				cb.TimelineThread.name == "Private_Range" || 
				cb.TimelineThread.name == "Sergeant_Range" )
			{
				timelineWaitAsyncTerminate = false;
				MonoSingleton<MenuController>.Instance.StartCoroutine(this.TimelineWait_Async(1.5f, maxRankTimelineController, "MaxRankTextRange"));
			}
		}
	}
	
	/// <summary>
	/// Same pattern as the max-rank callback for the five rarity ranges, ending in
	/// "MaxRarityTextRange".
	/// </summary>
	private void MaxRarityTimelineRangeCallback(ZALVATIA.TimelineRangeCallbackData cb)
	{
		if( cb != null && 
			cb.CallbackType == ZALVATIA.TimelineRangeCallbackData.CallbackTypes.OnComplete && 
			cb.TimelineThread != null )
		{
			if( cb.TimelineThread.name == "Common_Range" ||
				cb.TimelineThread.name == "Epic_Range" ||
				cb.TimelineThread.name == "Legendary_Range" ||
				cb.TimelineThread.name == "Rare_Range" ||
				cb.TimelineThread.name == "Uncommon_Range" )
			{
				timelineWaitAsyncTerminate = false;
				MonoSingleton<MenuController>.Instance.StartCoroutine(this.TimelineWait_Async(1.5f,maxRarityTimelineController,"MaxRarityTextRange"));
			}
		}
	}
	
	/// <summary>
	/// Counts the duration down by each frame's delta time; at about 0.016 seconds per frame, 1.5
	/// seconds is roughly 94 frames. If the stop flag is seen during the wait, it is cleared and
	/// the range is never played.
	/// </summary>
	private IEnumerator TimelineWait_Async(float duration, ZALVATIA.TimelineController tc, string range)
	{
		while((duration -= Time.deltaTime) > 0)
		{
			if(timelineWaitAsyncTerminate)
			{
				timelineWaitAsyncTerminate = false;
				yield break;
			}
			
			yield return Core.WaitForEndOfFrame;
		}
				
		tc.PlayRange(range,false);
	}
}
