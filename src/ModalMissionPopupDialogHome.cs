/*
 * Fills a mission popup's stat panel with two kinds of building figures. The first kind is a
 * damage-per-second total and a hit-point total over the building definitions that have a base and
 * no level-up ID, each weighted by its base's building limit. The second kind is
 * per-damage-element sums over the building cards in the player's profile. DoBindings binds the
 * panel before Populate fills it, and Update passes each frame on to the panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModalMissionPopupDialogHome : ModalMissionPopupDialog
{
	private XUIStatPanel statPanel = new XUIStatPanel();

	public override void Populate(MetaMissionData missionData, int viewStage)
	{
		base.Populate(missionData, viewStage);
		AddEventHandlers();
		buttonAttack.PopulateForText(TextManager.Msg("MISSIONPOPUP_Home_AttackPrompt"), null);
		float totalDamage = 0f;
		float totalHitPoints = 0f;
		foreach (BuildingCardDefinition item in MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<BuildingCardDefinition>())
		{
			// Only definitions with an empty levelUpID and a non-empty baseID are counted, and a
			// missing base definition skips the entry.
			if (string.IsNullOrEmpty(item.levelUpID) && !string.IsNullOrEmpty(item.baseID))
			{
				BuildingCardDefinition baseDefinition = item.BaseDefinition();
				if (baseDefinition != null)
				{
					int buildingLimit = baseDefinition.BuildingLimit(9999);
					// A limit of zero or less adds nothing. Otherwise the limit multiplies the
					// stats: a limit of 3 with 20 damage per second adds 60 to totalDamage.
					if (buildingLimit > 0)
					{
						int damagePerSecond = item.GetDamagePerSecond();
						int hitPoints = item.GetHitPoints();
						totalDamage += buildingLimit * damagePerSecond;
						totalHitPoints += buildingLimit * hitPoints;
					}
				}
			}
		}
		Dictionary<DamageHandlerBase.DamageElement, float> damageByElement = new Dictionary<DamageHandlerBase.DamageElement, float>();
		Dictionary<DamageHandlerBase.DamageElement, float> hitPointsByElement = new Dictionary<DamageHandlerBase.DamageElement, float>();
		MetaCard[] buildingCards = MonoSingletonAuto<ProfileManager>.Instance.BuildingCards();
		foreach (MetaCard metaCard in buildingCards)
		{
			BuildingCardDefinition definition = BuildingCardDefinition.Definition(metaCard);
			DamageHandlerBase.DamageElement damageElement = definition.GetDamageElement();
			int cardDamage = definition.GetDamagePerSecond();
			int cardHitPoints = definition.GetHitPoints();
			// The first card of an element stores its value and later cards of that element add to
			// it, so cards with 10 and 15 DPS in the same element give 25.
			damageByElement[damageElement] = (damageByElement.ContainsKey(damageElement) ? (damageByElement[damageElement] + cardDamage) : cardDamage);
			hitPointsByElement[damageElement] = (hitPointsByElement.ContainsKey(damageElement) ? (hitPointsByElement[damageElement] + cardHitPoints) : cardHitPoints);
		}
		statPanel.Setup(totalDamage, totalHitPoints, true, null);
		statPanel.Populate(damageByElement, hitPointsByElement);
	}

	public override void DoBindings()
	{
		// The work only runs while uiButtonClose is null. Once it is set, later calls skip both
		// the base bindings and the stat panel lookup.
		if (uiButtonClose == null)
		{
			base.DoBindings();
			statPanel.Bind(Helper.FindInChildren<UIElement>(base.gameObject, "Grid: Stat Panel"));
		}
	}

	public void Update()
	{
		statPanel.Update();
	}

	public override void CleanUp()
	{
		base.CleanUp();
	}
}
