/*
 * Shows one player commodity as an amount label and a storage fill bar, reloading from the profile
 * only when ProfileManager.CardsVersion changes and animating from the previous to the new values
 * over a blend period. Awake finds the child widgets, binds the Add and tooltip buttons, and looks
 * up whether the type belongs to a cycling set. Each Update refreshes, then draws either a shield
 * countdown or the blended amount, can hide the widget when no building produces or stores the
 * commodity, and rotates cycling types on a timer. Releasing the tooltip button shows hourly
 * income and capacity and pauses cycling while the tip is open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICommodity : MonoBehaviour
{
	public bool hideIfNoBuildings = false;
	public string commodityType = string.Empty;
	public string commodityIcon = string.Empty;

	private UIImage imageFill;
	private UITextBlock textBlockAmount;
	private XUIButton buttonAdd;
	private UIButton buttonToolTip;
	private UIElement element;

	/// <summary>
	/// Last CardsVersion the cached values were read for; setting it to -1 or CardsVersion - 1
	/// makes the next UpdateCommodity reload.
	/// </summary>
	private int cardVersion = -1;
	private int currencyAmount;
	private int currencyCapacity;
	/// <summary>
	/// Start point of the blend; they only catch up with the current values once a blend finishes
	/// or in OnEnable.
	/// </summary>
	private int previousAmount;
	private int previousCapacity;
	private float blendTime;
	private float blendDuration = 1f;

	private List<string[]> cyclingCommoditySetData;
	/// <summary>
	/// Index into cyclingCommoditySetData, or -1 when commodityType is in no set and never cycles.
	/// </summary>
	private int cyclingCommoditySet = -1;
	/// <summary>
	/// Seconds left before switching to the next commodity in the set.
	/// </summary>
	private float cyclingCommodityTimer = 12f;

	private void Awake()
	{
		cyclingCommoditySetData = new List<string[]>
		{
			new string[]{ "commodityHero", "commodityMedalRed", "commodityMedalGreen", "commodityMedalBlue", "commodityMedalYellow", "commodityMedalPurple" }
		};

		UIImage image = Helper.FindInChildren<UIImage>(gameObject, "Image:Icon");
		if (image)
		{
			image.AtlasSprite = commodityIcon;
		}

		element = gameObject.GetComponent<UIElement>();
		imageFill = Helper.FindInChildren<UIImage>(gameObject, "Image:Fill");
		textBlockAmount = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Amount");

		UIButton buttonAdd = Helper.FindInChildren<UIButton>(gameObject, "Button:Add");
		if (buttonAdd != null)
		{
			this.buttonAdd = new XUIButton();
			this.buttonAdd.Bind(buttonAdd, OnAdd, XUIButton.StateType.AnimateBorderColours);
			this.buttonAdd.InstallEventHandlers();
		}

		buttonToolTip = Helper.FindInChildren<UIButton>(gameObject, "Button:ToolTip");
		if (buttonToolTip != null)
		{
			buttonToolTip.onClickEvent -= OnClickToolTip;
			buttonToolTip.onClickEvent += OnClickToolTip;

			buttonToolTip.onLeaveEvent -= OnLeaveToolTip;
			buttonToolTip.onLeaveEvent += OnLeaveToolTip;

			buttonToolTip.onReleaseEvent -= OnReleaseToolTip;
			buttonToolTip.onReleaseEvent += OnReleaseToolTip;
		}

		cardVersion = ProfileManager.CardsVersion - 1;
		cyclingCommoditySet = -1;
		// For example, "commodityMedalGreen" is found in set 0, so this widget cycles through that
		// set.
		for (int i = 0; i < cyclingCommoditySetData.Count; i++)
		{
			if (cyclingCommoditySetData[i].FindIndex(0, x => x == commodityType) >= 0)
			{
				cyclingCommoditySet = i;
				break;
			}
		}
	}

	private void OnEnable()
	{
		// Forces a reload, then sets the baseline to the loaded values so re-enabling shows the
		// current numbers without animating from stale ones.
		cardVersion = -1;
		UpdateCommodity();
		previousAmount = currencyAmount;
		previousCapacity = currencyCapacity;
	}

	void OnDestroy()
	{
		if (buttonAdd != null)
		{
			buttonAdd.RemoveEventHandlers();
		}

		if (buttonToolTip != null)
		{
			buttonToolTip.onReleaseEvent -= OnClickToolTip;
		}
	}

	private void UpdateCommodity()
	{
		// The shield type has no stored amount; Update draws its countdown instead.
		if (commodityType == "commodityPVPShield")
		{
			return;
		}

		if (cardVersion == ProfileManager.CardsVersion)
		{
			return;
		}

		currencyAmount = MonoSingletonAuto<ProfileManager>.Instance.Commodity(commodityType);
		currencyCapacity = GetCapacity(commodityType);
		// Restarts the blend only when a value changed, so an unchanged reload leaves a running
		// blend alone.
		if (currencyAmount != previousAmount || currencyCapacity != previousCapacity)
		{
			blendTime = 0;
			blendDuration = 1f;
		}
		cardVersion = ProfileManager.CardsVersion;
	}

	private int GetCapacity(string type)
	{
		// Adds, per building card, the first storage entry whose key matches; two buildings
		// storing 500 and 1000 give 1500, and no match gives 0.
		MetaCard[] buildings = MonoSingletonAuto<ProfileManager>.Instance.Cards("building");

		int result = 0;
		if (buildings != null)
		{
			for (int i = 0; i < buildings.Length; i++)
			{
				BuildingCardDefinition building = BuildingCardDefinition.Definition(buildings[i]);
				if (building != null)
				{
					Dictionary<string, int> capacity = building.GetStorageCapacities();
					if (capacity != null)
					{
						foreach (KeyValuePair<string, int> entry in capacity)
						{
							if (entry.Key == type)
							{
								result += entry.Value;
								break;
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Sums produceRate of each building card whose produceFID equals the type; the tooltip treats
	/// this total as a per-day rate.
	/// </summary>
	private float GetProductionRatePerDay(string type)
	{
		float result = 0.0f;
		MetaCard[] buildings = MonoSingletonAuto<ProfileManager>.Instance.BuildingCards();
		if (buildings != null)
		{
			foreach (MetaCard card in buildings)
			{
				BuildingCardDefinition building = BuildingCardDefinition.Definition(card);

				if (building != null && building.produceFID == type)
				{
					result += building.produceRate;
				}
			}
		}
		return result;
	}

	private void Update()
	{
		UpdateCommodity();

		if (commodityType == "commodityPVPShield")
		{
			string strValue = null;

			if (imageFill)
			{
				imageFill.FillAmount = 0.0f;
			}

			if (MonoSingletonAuto<ProfileManager>.Instance.Troops != null && MonoSingletonAuto<ProfileManager>.Instance.Troops.ShieldUntil != null)
			{
				TimeSpan shieldSpan = MonoSingletonAuto<ProfileManager>.Instance.Troops.ShieldUntil.SpanToServer();

				// Calculate time to display.
				shieldSpan = shieldSpan.Subtract(new TimeSpan(0, 0, MetaConstsManager.metaConsts.pvpHeartbeatTime + MetaConstsManager.metaConsts.pvpGraceTime + MetaConstsManager.metaConsts.pvpShieldTimeUITolerance));

				// Shows the remaining time only when at least one second is left after the
				// subtraction; otherwise the "none" message is used.
				if (shieldSpan.TotalSeconds >= 1.0f)
				{
					strValue = MenuMode_Helpers.FormatTime(shieldSpan);
				}
			}

			if (string.IsNullOrEmpty(strValue))
			{
				strValue = TextManager.Msg("commodityPVPShield_None");
			}

			textBlockAmount.Text = strValue;
		}
		else if (blendTime < blendDuration)
		{
			// With blendDuration 1 and frames of 0.25 seconds, the blend completes after four
			// frames.
			blendTime = Mathf.Min(blendTime + Time.deltaTime, blendDuration);
			if (imageFill)
			{
				// Zero capacity maps to a fill of 0 instead of dividing. Going from 250/1000 to
				// 750/1000, halfway through the blend the fill is 0.5.
				float previousFillValue = previousCapacity != 0 ? previousAmount/(float) previousCapacity : 0.0f;
				float fillValue = currencyCapacity != 0 ? currencyAmount / (float)currencyCapacity : 0.0f;
				float blendFill = Mathf.Lerp(previousFillValue, fillValue, blendTime/ blendDuration);
				if (currencyCapacity <= 0)
				{
					imageFill.FillAmount = 0.0f;
				}
				else
				{
					imageFill.FillAmount = Mathf.Clamp01(blendFill);
				}
			}
			if (textBlockAmount)
			{
				// Going from 100 to 200, halfway gives 150; N0 adds group separators and no
				// decimals.
				int blendAmount = Mathf.RoundToInt(Mathf.Lerp(previousAmount, currencyAmount, blendTime / blendDuration));
				textBlockAmount.Text = string.Format("{0:N0}", blendAmount);
			}
		}
		else
		{
			// After the blend ends, the baseline becomes the current values so the next change
			// animates from here.
			previousAmount = currencyAmount;
			previousCapacity = currencyCapacity;
		}

		// Visible if any real building produces this commodity or has a storage entry beginning
		// with its name; visibility is left unchanged when the card list is null.
		if (hideIfNoBuildings && element != null)
		{
			MetaCard[] buildings = MonoSingletonAuto<ProfileManager>.Instance.Cards("building");
			bool visible = false;

			if (buildings != null)
			{
				for (int i = 0; i < buildings.Length; i++)
				{
					if (buildings[i] != CardDefinitionManager.fakeCard)
					{
						BuildingCardDefinition building = BuildingCardDefinition.Definition(buildings[i]);

						if (building != null)
						{
							if (building.produceFID != null && building.produceFID == commodityType)
							{
								visible = true;
								break;
							}

							if (building.storage != null)
							{
								for (int j = 0; j < building.storage.Length; j++)
								{
									string storeItem = building.storage[j];
									// Prefix match, so storage entries carrying extra text after
									// the commodity name also count.
									if (storeItem.StartsWith(commodityType))
									{
										visible = true;
										break;
									}
								}

								if (visible)
								{
									break;
								}
							}
						}
					}
				}
				element.Visibility = visible ? UIElement.VisibilityType.Visible : UIElement.VisibilityType.Gone;
			}
		}

		if (commodityType == "commodityTrophy" && buttonAdd != null)
		{
			buttonAdd.SetBorderSprite(ModalPVPBattleLogDialog.promptToVisit ? "Button_Red" : "Button_Blue");
		}

		if (cyclingCommoditySet >= 0)
		{
			string[] commoditySet = cyclingCommoditySetData[cyclingCommoditySet];

			cyclingCommodityTimer -= Time.deltaTime;

			if (cyclingCommodityTimer <= 0.0f)
			{
				// Adds the delay rather than assigning it, so time overshot this frame carries
				// over.
				cyclingCommodityTimer += MetaConstsManager.metaConsts.commodityCycleDelay;

				int commodityIndex = commoditySet.FindIndex(0, x => x == commodityType);
				// Wraps around, so index 5 of a six-entry set moves to 0; a type not found gives
				// -1 + 1 = 0, the first entry.
				commodityIndex = (commodityIndex + 1) % commoditySet.Length;

				commodityType = commoditySet[commodityIndex];
				commodityIcon = commoditySet[commodityIndex];

				UIImage image = Helper.FindInChildren<UIImage>(gameObject, "Image:Icon");
				if (image)
				{
					image.AtlasSprite = commodityIcon;
				}

				// Forces a reload of the new type and writes its amount directly; blendDuration 0
				// then skips the animation so the old type's values are not blended in.
				cardVersion = ProfileManager.CardsVersion - 1;
				UpdateCommodity();
				textBlockAmount.Text = string.Format("{0:N0}", currencyAmount);

				blendDuration = 0.0f;
			}
		}
	}

	private void OnAdd(UIControl control)
	{
		if (commodityType == "commodityGem")
		{
			ModalShopDialog.InvokeAsync(false);
		}
		else if (commodityType == "commodityTrophy")
		{
			ModalPVPBattleLogDialog.InvokeAsync();
		}
		else if (commodityType == "commodityPVPShield")
		{
			ModalPVPBattleLogDialog.InvokeAsync();
		}
	}

	private void OnClickToolTip(UIControl uiControl)
	{
		transform.localScale = new Vector3(0.9f, 0.9f, 1);
	}

	private void OnLeaveToolTip(UIControl uiControl)
	{
		transform.localScale = new Vector3(1, 1, 1);
	}

	private void OnReleaseToolTip(UIControl uiControl)
	{
		transform.localScale = new Vector3(1, 1, 1);

		// Floors the per-day total divided by 24, so 100 per day shows as 4 per hour.
		int producePerHour = Mathf.FloorToInt(GetProductionRatePerDay (this.commodityType) / 24.0f);
		int Capacity = GetCapacity (this.commodityType);
		string toolTip = TextManager.Msg("TOOLTIP_PlayerStatBar_" + this.commodityType);

		toolTip = toolTip.Replace("<INCOMEPH>", MenuMode_Helpers.FormatNumber(producePerHour));
		toolTip = toolTip.Replace("<MAX>", MenuMode_Helpers.FormatNumber(Capacity));

		if (cyclingCommoditySet >= 0)
		{
			// Holds the current commodity for an hour while the tip is open; the close callback
			// restores the normal delay.
			cyclingCommodityTimer = 3600.0f;
		}

		ModalToolTipDialog.ShowTip(buttonToolTip, toolTip, ModalToolTipDialog.HorizontalLayout.Auto, ModalToolTipDialog.VerticalLayout.Auto, null, () =>
			{
				if (cyclingCommoditySet >= 0)
				{
					cyclingCommodityTimer = MetaConstsManager.metaConsts.commodityCycleDelay;
				}
			});
	}

	/// <summary>
	/// Forces a reload of the given commodity and restarts the cycle timer; if the values changed,
	/// the 0.1-second duration gives a quick blend from the previous ones.
	/// </summary>
	public void SwitchToCommodity(string commodity)
	{
		cyclingCommodityTimer = MetaConstsManager.metaConsts.commodityCycleDelay;

		commodityType = commodity;
		commodityIcon = commodity;

		UIImage image = Helper.FindInChildren<UIImage>(gameObject, "Image:Icon");
		if (image)
		{
			image.AtlasSprite = commodityIcon;
		}

		cardVersion = ProfileManager.CardsVersion - 1;
		UpdateCommodity();
		blendDuration = 0.1f;
	}
}
