/*
 * Runs the confirm and cancel buttons for building the selected card. While enabled the component
 * is the static instance, so other code can call IsShowing and reach its buttons. OK checks
 * builders and then resources: a lack of builders opens the builders dialog, which retries the
 * check, and a lack of funds opens a gem purchase dialog that can build directly. A successful
 * build runs Build_Async, which sends the start request, waits for the reply and swaps the fake
 * card for the new card. Cancel, and every disable, removes the fake card's building while the
 * fake card is still in the profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fabric;
using UnityEngine;

public class UIBuildConfirmation : MonoBehaviour
{
	public UIBuildConfirmation()
	{
	}

	private void Awake()
	{
		this.buttonOK.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "Button:OK"), new Action<UIControl>(this.OnBuildConfirm), XUIButton.StateType.AnimateImageBrightness);
		this.buttonCancel.Bind(Helper.FindInChildren<UIButton>(base.gameObject, "Button:Cancel"), new Action<UIControl>(this.OnBuildCancel), XUIButton.StateType.AnimateImageBrightness);
	}

	/// <summary>
	/// True only between OnEnable and OnDisable; the two button getters return null at other times.
	/// </summary>
	public static bool IsShowing()
	{
		return UIBuildConfirmation.instance != null;
	}

	public static UIButton GetOKButton()
	{
		if (UIBuildConfirmation.IsShowing())
		{
			return UIBuildConfirmation.instance.buttonOK.GetUIButton();
		}
		return null;
	}

	public static UIButton GetCancelButton()
	{
		if (UIBuildConfirmation.IsShowing())
		{
			return UIBuildConfirmation.instance.buttonCancel.GetUIButton();
		}
		return null;
	}

	private void OnEnable()
	{
		// Reset on every enable so that each showing accepts its first OK press.
		this.processingBuildRequest = false;
		this.buttonOK.InstallEventHandlers();
		this.buttonCancel.InstallEventHandlers();
		UIFader fader = Helper.GetOrAddComponent<UIFader>(this);
		if (fader != null)
		{
			fader.BeginFade(ZALVATIA.EasingFunctions.EaseType.BackEaseOut, 0f, 1f, 0.33f, 0f);
		}
		UIBuildConfirmation.instance = this;
	}

	private void OnDisable()
	{
		UIBuildConfirmation.instance = null;
		this.buttonOK.RemoveEventHandlers();
		this.buttonCancel.RemoveEventHandlers();
		// The cleanup runs on every disable, including after a successful build, when only the
		// fake card re-initialisation and the tutorial arrow update still take effect.
		this.OnBuildCancel(null);
	}

	private void OnBuildConfirm(UIControl control)
	{
		// Presses while a build request is in flight are ignored; Build_Async sets and clears this
		// flag.
		if (!this.processingBuildRequest)
		{
			MetaCard selectedCard = MonoSingleton<UIGame>.Instance.SelectedCard;
			if (selectedCard != null)
			{
				BuildingCardDefinition buildingCardDefinition = BuildingCardDefinition.Definition(selectedCard);
				if (buildingCardDefinition != null)
				{
					ResourceErrorType resourceErrorType;
					// With no free builder, CanBuild is never consulted, so a lack of builders is
					// reported ahead of a lack of funds.
					if (MonoSingletonAuto<ProfileManager>.Instance.BuildersAvailable() < 1)
					{
						resourceErrorType = ResourceErrorType.InsufficientBuilders;
					}
					else
					{
						resourceErrorType = buildingCardDefinition.CanBuild();
					}
					if (resourceErrorType != ResourceErrorType.None)
					{
						if (resourceErrorType != ResourceErrorType.InsufficientBuilders)
						{
							if (resourceErrorType != ResourceErrorType.InsufficientFunds)
							{
								// Error types other than builders and funds are only logged, and
								// the popup stays open.
								Debug.LogError("CANNOT BUILD : " + resourceErrorType);
							}
							else
							{
								Fabric.EventManager.Instance.PostEvent("Hud/InsufficientFunds", base.gameObject);
								ModalPurchaseResourceDialog modalPurchaseResourceDialog = ModalPurchaseResourceDialog.FetchDialog();
								if (modalPurchaseResourceDialog != null)
								{
									List<CommodityAmount> buildCost = buildingCardDefinition.GetBuildCost();
									List<string> errorList = new List<string>();
									int hardCurrency = 0;
									foreach (CommodityAmount commodityAmount in buildCost)
									{
										// The shortfall per commodity is clamped at zero. A cost
										// of 500 gold with 320 held gives 180, which is listed as
										// "commodityGold:180" and converted with GoldToHard.
										// Holding 600 gives 0, and the entry is skipped.
										int missingFunds = Mathf.Max(0, commodityAmount.Amount - MonoSingletonAuto<ProfileManager>.Instance.Commodity(commodityAmount.Commodity));
										if (missingFunds > 0)
										{
											errorList.Add(string.Format("{0}:{1}", commodityAmount.Commodity, missingFunds));
											string commodity = commodityAmount.Commodity;
											// Gems count one for one; commodities other than the
											// four named are listed but add nothing to the gem
											// total.
											if (commodity != null)
											{
												if (!(commodity == "commodityGold"))
												{
													if (!(commodity == "commodityOil"))
													{
														if (!(commodity == "commodityElixir"))
														{
															if (commodity == "commodityGem")
															{
																hardCurrency += missingFunds;
															}
														}
														else
														{
															hardCurrency += MetaConstsManager.ElixirToHard(missingFunds);
														}
													}
													else
													{
														hardCurrency += MetaConstsManager.OilToHard(missingFunds);
													}
												}
												else
												{
													hardCurrency += MetaConstsManager.GoldToHard(missingFunds);
												}
											}
										}
									}
									// Paying through this dialog calls DoBuild directly and skips
									// the checks above; closing it runs the cancel cleanup.
									modalPurchaseResourceDialog.SetActionHandler(new Action<UIControl>(this.DoBuild), true);
									modalPurchaseResourceDialog.SetCloseHandler(new Action<UIControl>(this.OnBuildCancel), true);
									modalPurchaseResourceDialog.InvokeDialog(errorList, string.Format("commodityGem:{0}", hardCurrency));
								}
							}
						}
						else
						{
							// After the builders dialog, the same checks run again with the
							// original control, so a lack of funds can still follow.
							UIBuildersDialog.Show(true, delegate(UIControl unused)
							{
								this.OnBuildConfirm(control);
							}, new Action<UIControl>(this.OnBuildCancel));
						}
					}
					else
					{
						this.DoBuild(null);
					}
				}
			}
		}
	}

	/// <summary>
	/// Undoes a placement preview. While the fake card is in the profile, it resets the temporary
	/// ground height on the cells IsLayoutValid collects, hides the selection, destroys the
	/// building, removes the fake card and unlocks selection. The fake card is re-initialised
	/// whenever the cell holds a building, whether or not it was found.
	/// </summary>
	private void OnBuildCancel(UIControl control)
	{
		MetaCard selectedCard = MonoSingleton<UIGame>.Instance.SelectedCard;
		if (selectedCard != null)
		{
			GridLocation location = new GridLocation(selectedCard.GridY, selectedCard.GridX);
			GridCell gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(location);
			if (gridCell != null && gridCell.BuildingObj != null)
			{
				int fakeCardIndex = MonoSingletonAuto<ProfileManager>.Instance.cards.FindIndex((MetaCard x) => x == CardDefinitionManager.fakeCard);
				if (fakeCardIndex != -1)
				{
					List<GridCell> layout = new List<GridCell>();
					bool layoutIsValid = gridCell.IsLayoutValid(gridCell, layout);
					for (int i = 0; i < layout.Count; i++)
					{
						layout[i].SetGroundHeightTemporary(layout[i].GetGroundHeight(false));
					}
					MonoSingleton<UIGame>.Instance.HideSelection(true);
					gridCell.DestroyBuilding(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true));
					MonoSingletonAuto<ProfileManager>.Instance.cards.RemoveAt(fakeCardIndex);
					MonoSingletonAuto<ProfileManager>.Instance.CardsDirty = true;
					MonoSingleton<UIGame>.Instance.LockSelection = false;
					Fabric.EventManager.Instance.PostEvent("Hud/InsufficientFunds", base.gameObject);
				}
				CardDefinitionManager.InitialiseFakeCard();
			}
		}
		MenuMode_MainMenu.UpdateTutorialArrow();
	}

	/// <summary>
	/// The wait dialog is dismissed on every completion; only a true error goes to
	/// ServerErrorHandler, and the early exits in Build_Async report false.
	/// </summary>
	private void DoBuild(UIControl control)
	{
		UIHelper.ShowServerWaitDialog(-1f);
		base.StartCoroutine(this.Build_Async(delegate(bool err)
		{
			UIHelper.DismissServerWaitDialog();
			if (err)
			{
				ServerErrorHandler.ProcessServerError();
			}
		}));
	}

	/// <summary>
	/// The request callback only records its result, and the loop yields one frame at a time until
	/// that result arrives, so the later steps run in coroutine order.
	/// </summary>
	private IEnumerator Build_Async(Action<bool> del)
	{
		MetaCard selectedCard = MonoSingleton<UIGame>.Instance.SelectedCard;
		if (selectedCard == null)
		{
			del(false);
		}
		else
		{
			BuildingCardDefinition definition = BuildingCardDefinition.Definition(selectedCard);
			if (definition == null)
			{
				del(false);
			}
			else
			{
				GridLocation location = new GridLocation(selectedCard.GridY, selectedCard.GridX);
				GridCell gridCell = MonoSingletonAuto<LevelBuilder>.Instance.GetGridCell(location);
				if (gridCell == null)
				{
					del(false);
				}
				else
				{
					MonoSingleton<UIGame>.Instance.ShowLayout(false, true);
					MonoSingleton<UIGame>.Instance.LockSelection = false;
					this.processingBuildRequest = true;
					MonoSingletonAuto<ProfileManager>.Instance.SnapshotCards();
					bool responseComplete = false;
					bool responseError = false;
					MonoSingletonAuto<ProfileManager>.Instance.RequestStartBuilding(definition.baseID, gridCell.Location.column, gridCell.Location.row, 0, delegate(bool errorOccurred)
					{
						responseComplete = true;
						responseError = errorOccurred;
					});
					while (!responseComplete)
					{
						yield return null;
					}
					if (responseError)
					{
						del(true);
						this.processingBuildRequest = false;
					}
					else
					{
						// A reply with no new building card counts as an error, and the flag is
						// cleared so OK works again.
						MetaCard newCard = this.GetNewCardByType("building");
						if (newCard == null)
						{
							del(true);
							this.processingBuildRequest = false;
						}
						else
						{
							// With the fake card removed here, the OnBuildCancel that runs on
							// disable no longer destroys the new building.
							int fakeCardIndex = MonoSingletonAuto<ProfileManager>.Instance.cards.FindIndex((MetaCard x) => x == CardDefinitionManager.fakeCard);
							if (fakeCardIndex != -1)
							{
								MonoSingletonAuto<ProfileManager>.Instance.cards.RemoveAt(fakeCardIndex);
								MonoSingletonAuto<ProfileManager>.Instance.CardsDirty = true;
							}
							Fabric.EventManager.Instance.PostEvent("Hud/Structure/Begin_Construction", gridCell.gameObject);
							UICanvasDrawer canvasDrawer = gridCell.BuildingObj.GetComponent<UICanvasDrawer>();
							if (canvasDrawer != null)
							{
								UnityEngine.Object.Destroy(canvasDrawer);
							}
							string groundOverrideCode = gridCell.GetGroundOverrideCode(MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true));
							if (groundOverrideCode != gridCell.GetGroundCode())
							{
								gridCell.GroundOverride(groundOverrideCode);
							}
							// The ground's local position is read before BakeGroundHeight and then
							// subtracted from the building's; a ground at (0,0.4,0) moves a
							// building at (0,1,0) to (0,0.6,0).
							Vector3 groundOffset = gridCell.GroundObj.transform.localPosition;
							gridCell.BakeGroundHeight();
							gridCell.BuildingObj.transform.localPosition -= groundOffset;
							MonoSingleton<UIGame>.Instance.UpdateSelectedCard(newCard);
							// Walls skip both the layout display and the context panel.
							if (definition.buildingSubType != "Wall")
							{
								MonoSingleton<UIGame>.Instance.ShowLayout(true, true);
							}
							ResourceItem resourceItem = gridCell.BuildingObj.GetComponent<ResourceItem>();
							if (resourceItem != null)
							{
								resourceItem.LinkToCard(newCard);
							}
							BuildingController buildingController = gridCell.BuildingController;
							if (buildingController != null)
							{
								buildingController.LinkToCard(newCard);
							}
							if (definition.buildingSubType != "Wall")
							{
								MonoSingleton<UIContextPanel>.Instance.Show(gridCell, true);
							}
							this.processingBuildRequest = false;
							del(false);
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Returns the first new card whose Type() matches exactly, or null when none does.
	/// </summary>
	private MetaCard GetNewCardByType(string newCardType)
	{
		List<MetaCard> newCards = MonoSingletonAuto<ProfileManager>.Instance.NewCards;
		for (int i = 0; i < newCards.Count; i++)
		{
			if (newCards[i].Type() == newCardType)
			{
				return newCards[i];
			}
		}
		return null;
	}

	private XUIButton buttonOK = new XUIButton();

	private XUIButton buttonCancel = new XUIButton();

	private static UIBuildConfirmation instance = null;

	private bool processingBuildRequest;
}
