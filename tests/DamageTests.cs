/*
 * Checks raid damage numbers end to end. Each test boots a raid with the element tables and scales
 * in Consts, and in most tests the buffs in Buffs too. It then builds attackers and receivers and
 * asserts the health or damage that results. Troop makes a health-carrying enemy from a card
 * string under a given parent. Attacker builds a DamageAttacker whose modifier string the buff
 * manager supplies for one stat, with its conditions parsed and evaluated for shot 0.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Damage in a raid: attackers built from a base attack and the buffs' damage strings, receivers
// with an element and keys, the element tables and damage scales of MetaConsts, and the health
// of buildings, towers and squad members that takes the result.
public class DamageTests
{
	// Against RED: RED 100, BLUE 150, GREEN 50; against BLUE: RED 50. Player damage doubled,
	// enemy damage halved.
	const string Consts = "{'damageRedFactors':[100,150,50,100,100],'damageBlueFactors':[50,100,150,100,100],'damagePlayerScale':'2','damageEnemyScale':'0.5'}";
	/// <summary>
	/// The effect strings use the modifier forms the tests rely on: '{0}%' scales, '+{0}' adds and
	/// '#{0}' replaces. Entries with a condition apply only while it holds; buffTank's also
	/// switches the CRITICAL key on.
	/// </summary>
	const string Buffs = "[{'friendlyID':'buffAtk','modifyStat':['SquadAttack'],'effect':['{0}%'],'values':[50]}," +
		"{'friendlyID':'buffHP','modifyStat':['SquadHP'],'effect':['{0}%'],'values':[20]}," +
		"{'friendlyID':'buffSkill','modifyStat':['SkillAttack'],'effect':['+{0}'],'values':[30]}," +
		"{'friendlyID':'buffTank','modifyStat':['SquadAttack'],'effect':['+{0} CRITICAL_ON'],'condition':['tank_ON'],'values':[100]}," +
		"{'friendlyID':'buffThird','modifyStat':['SquadAttack'],'effect':['#{0}'],'condition':['Shot//3'],'values':[1]}]";

	/// <summary>
	/// xUnit builds a new instance for every test, so resetting the engine world here keeps objects
	/// from one test out of the next.
	/// </summary>
	public DamageTests()
	{
		PlayerLoop.Reset();
	}

	/// <summary>
	/// The card string's H part sets the troop's health, as the tower's 1000 shows, and RCV gives
	/// receiver keys such as tank_ON; a null parent leaves the troop at the scene root.
	/// </summary>
	static EnemyBaseController Troop(Transform parent, string card)
	{
		GameObject troop = new GameObject("troop");
		troop.transform.parent = parent;
		troop.AddComponent<Health>();
		EnemyBaseController controller = troop.AddComponent<EnemyBaseController>();
		controller.InitialiseFromCard(new EnemyCard(card), null);
		return controller;
	}

	/// <summary>
	/// Order matters: owner first, then element, base attack and the buff manager's modifier string
	/// for the stat modifyType (built from an empty string for this attacker), then conditions are
	/// parsed and evaluated for shot 0.
	/// </summary>
	static DamageAttacker Attacker(DamageHandlerBase.Owner owner, DamageHandlerBase.DamageElement element, float attack, string modifyType)
	{
		DamageAttacker attacker = new DamageAttacker();
		attacker.SetOwner(owner);
		attacker.ParseAttacker(element, attack, BuffManager.Instance.ModifyDamageString(string.Empty, modifyType, attacker));
		attacker.ParseConditionStrings();
		attacker.UpdateConditions(0);
		return attacker;
	}

	[Fact]
	public void ASpecialAttackHitsTheTowersOfTheBuildingUnderAttackStepByStep()
	{
		// The tower is parented to the HQ, and the HQ is made the active building, so the skill's
		// damage reaches that tower.
		Raid.Boot(Consts, Buffs);
		Raid.PickSquad(0);
		Raid.Start("buildingHQ_1:6:6:0");
		Raid.LevelReady();
		BuildingController hq = Raid.Cell(6, 6).BuildingController;
		Health tower = Troop(hq.transform, "enemy:tower|H:1000").healthComponent;
		GunSquadGameController.Instance.SetActiveBuilding(hq);

		// The skill's effect (kept, as an asset is, out of the running scene) with its damage part,
		// which the effect's timeline drives; the skill button places a copy facing the camera.
		GameObject assets = new GameObject("Assets");
		assets.SetActive(false);
		GameObject effect = new GameObject("effect");
		effect.transform.parent = assets.transform;
		new GameObject("damage").AddComponent<ApplyBuildingDamage>().transform.parent = effect.transform;
		// In Unity a component added to an inactive object does not wake until the object is
		// activated, so the 'blast' entry is in specialAttackData before GameResourceHolder
		// starts.
		GameObject holder = new GameObject("Resources");
		holder.SetActive(false);
		holder.AddComponent<GameResourceHolder>().specialAttackData.Add(new SpecialAttackData { effectName = "blast", specialAttackPrefabReference = effect });
		holder.SetActive(true);
		// The placed copy faces the camera, so one must exist before the button is pressed.
		CameraManager.Instance.EditorCamera = new GameObject("camera").AddComponent<Camera>();
		PlayerLoop.RunFrame(0.1f);
		SquadSkillManager.Instance.ActivateSkillButton(0);
		// The damage part is taken from the equipped skill's timeline, the placed copy, not from
		// the inactive asset.
		ApplyBuildingDamage damage = SquadSkillManager.Instance.GetEquippedSkill(0).timeline.GetComponentInChildren<ApplyBuildingDamage>();

		// Attack 100 x skill scale 2, +50% squad attack, +30 while the skill is active, doubled
		// for the player: 660 in all, dealt as the percentage rises by more than 5 (or to 100).
		damage.PercentageDamageToApply = 4f;
		Assert.Equal(1000f, tower.health);
		// 10 is 10 above the last applied mark of 0, and 10% of 660 is 66, so 1000 - 66 = 934.
		damage.PercentageDamageToApply = 10f;
		Assert.Equal(934f, tower.health);
		// 14 is only 4 above the mark of 10, so no hit.
		damage.PercentageDamageToApply = 14f;
		Assert.Equal(934f, tower.health);
		// From 10 to 100 is 90%, or 594, so 934 - 594 = 340.
		damage.PercentageDamageToApply = 100f;
		Assert.Equal(340f, tower.health);
		// Dropping to 0 deals nothing but resets the mark, so the rise to 50 deals 330 and leaves
		// 10.
		damage.PercentageDamageToApply = 0f;
		damage.PercentageDamageToApply = 50f;
		Assert.Equal(10f, tower.health);
	}

	[Fact]
	public void ASkillWithNoEffectStillUsesItsTurnAndTimers()
	{
		Raid.Boot(Consts, Buffs);
		Raid.PickSquad(0);
		Raid.Start("buildingHQ_1:6:6:0");
		Raid.LevelReady();
		EquippedSkill skill = SquadSkillManager.Instance.GetEquippedSkill(0);
		// With no effect name there is nothing to place, yet the press still succeeds and counts.
		skill.def.effectName = string.Empty;
		// One use only, so the second press must return false.
		skill.def.uses = 1;

		Assert.True(SquadSkillManager.Instance.ActivateSkillButton(0));
		Assert.Equal(1, skill.usedCount);
		Assert.Equal(5f, skill.durationTimer);
		Assert.False(SquadSkillManager.Instance.ActivateSkillButton(0));
	}

	[Fact]
	public void AHitOnABuildingCountsTowardsTheRaidsDamage()
	{
		Raid.Boot(Consts, Buffs);
		Raid.PickSquad(0);
		Raid.Start("buildingHQ_1:6:6:0", "buildingWall_1:6:9:0");
		Raid.LevelReady();
		BuildingController hq = Raid.Cell(6, 6).BuildingController;
		// The group is given the HQ's current health; hits reach the HQ through the group's
		// receiver.
		hq.InitialiseDestructibleGroup(hq.GetCurrentHealth());

		// A BLUE squad shot on the RED HQ: 100 +50%, x150% for the element, doubled.
		HitInfo hit = new HitInfo();
		hit.attackDamageHandler = Attacker(DamageHandlerBase.Owner.Player, DamageHandlerBase.DamageElement.BLUE, 100f, "SquadAttack");
		hit.receiverDamageHandler = hq.GetComponentInChildren<BuildingDestructibleGroup>().ReceiverDamageHandler;
		Assert.True(hit.receiverDamageHandler.HasKey("building"));
		// (100 + 50%) x 150% for BLUE on RED x 2 for the player is 450, so 1000 becomes 550.
		hit.SetDamage(hit.attackDamageHandler.ApplyToReceiver(hit.receiverDamageHandler));
		hq.DoApplyDamage(hit, false, false);

		Assert.Equal(550f, hq.GetCurrentHealth());
		Assert.Equal(0.55f, hq.GetNormalisedHealth(), 3);
		// 450 of the island's 1200 hit points.
		Assert.Equal(37, MissionManager.Instance.CalculateDamagePercent());
	}

	[Fact]
	public void ASquadMemberStartsWithItsBuffedHealthAndTakesEnemyHitsScaled()
	{
		Raid.Boot(Consts, Buffs);
		Raid.PickSquad(1);
		Raid.Start("buildingHQ_1:6:6:0");
		Raid.LevelReady();

		PlayerBaseSpawn spawn = new GameObject("squad spawn").AddComponent<PlayerBaseSpawn>();
		spawn.enemyDeck = "squad";
		EnemyManager.Instance.SpawnEnemy(spawn, true);
		EnemyBaseController controller = spawn.enemyController;
		Health health = controller.healthComponent;
		// 360 is 300 raised by buffHP's 20%.
		Assert.Equal(360f, health.health);

		HitInfo hit = new HitInfo();
		hit.attackDamageHandler = Attacker(DamageHandlerBase.Owner.Enemy, DamageHandlerBase.DamageElement.RED, 41f, "EnemyAttack");
		// 41 halved by damageEnemyScale is 20.5, applied as 21, so 360 - 21 = 339.
		Assert.Equal(21f, controller.ApplyHitDamage(hit));
		Assert.Equal(339f, health.health);
	}

	[Fact]
	public void ModifiersAddScaleOrReplaceAndSomeAimAtOneElementOrStat()
	{
		// Only the constants are loaded; the modifier string is given straight to the attacker.
		Raid.Boot(Consts);
		DamageAttacker attacker = new DamageAttacker();
		attacker.ParseAttacker(DamageHandlerBase.DamageElement.RED, 100f, "+20 50% BLUE:#10 GREEN:-500 clip:+5 clip:10% nonsense");

		// Adds come before scaling: (100 + 20) x 150% = 180. The element-keyed and 'clip' parts
		// and the unknown word change nothing for a plain receiver.
		Assert.Equal(180f, attacker.ApplyToReceiver(new DamageReceiver()));
		DamageReceiver blue = new DamageReceiver();
		blue.ParseReceiver(DamageHandlerBase.DamageElement.BLUE, string.Empty);
		// 'BLUE:#10' replaces the figure with 10, then RED against BLUE at 50 halves it to 5.
		Assert.Equal(5f, attacker.ApplyToReceiver(blue));
		DamageReceiver green = new DamageReceiver();
		green.ParseReceiver(DamageHandlerBase.DamageElement.GREEN, string.Empty);
		// 180 - 500 would be negative; the result stays at 0.
		Assert.Equal(0f, attacker.ApplyToReceiver(green));
		// 'clip' starts from 0: +5, then +10%, gives 5.5.
		Assert.Equal(5.5f, attacker.GetResolvedDamage("clip"), 3);
		// The lowercase element name returns the plain figure of 180.
		Assert.Equal(180f, attacker.GetResolvedDamage("red"));
	}

	[Fact]
	public void ConditionalEffectsWaitForTheirTargetOrShot()
	{
		Raid.Boot(Consts, Buffs);
		// Equipped as general buffs, both conditioned entries become part of the SquadAttack
		// string.
		BuffManager.Instance.EquipGeneralBuff("buffTank");
		BuffManager.Instance.EquipGeneralBuff("buffThird");
		DamageAttacker attacker = Attacker(DamageHandlerBase.Owner.Undefined, DamageHandlerBase.DamageElement.RED, 10f, "SquadAttack");
		// The tank's RCV key tank_ON meets buffTank's condition; the grunt has no key.
		DamageReceiver tank = Troop(null, "enemy:tank|H:500|RCV:tank_ON").damageHandlerRef;
		DamageReceiver other = Troop(null, "enemy:grunt|H:500").damageHandlerRef;

		// 10 + 100 = 110 on the tank, and the same effect switches CRITICAL on for it.
		Assert.Equal(110f, attacker.ApplyToReceiver(tank));
		Assert.True(attacker.IsKeyActive("CRITICAL", tank));
		Assert.Equal(10f, attacker.ApplyToReceiver(other));
		Assert.False(attacker.IsKeyActive("CRITICAL", other));
		// "Shot//3" holds on every third shot, counted from 0.
		attacker.UpdateConditions(2);
		// Shot 2 is the third shot, so buffThird's '#1' replaces 10 with 1.
		Assert.Equal(1f, attacker.ApplyToReceiver(other));
		attacker.UpdateConditions(3);
		// At shot 3 the condition no longer holds and the plain 10 returns.
		Assert.Equal(10f, attacker.ApplyToReceiver(other));
	}

	[Fact]
	public void AOneHitKillTakesAllOfATroopsHealth()
	{
		Raid.Boot(Consts);
		EnemyBaseController troop = Troop(null, "enemy:grunt|H:500");
		HitInfo hit = new HitInfo();
		hit.attackDamageHandler = new DamageAttacker();
		// The ONEHITKILL_ON key makes the hit take all 500 health despite an attack of 1, and the
		// hit is marked OneHitKill.
		hit.attackDamageHandler.ParseAttacker(DamageHandlerBase.DamageElement.RED, 1f, "ONEHITKILL_ON");

		troop.ApplyHitDamage(hit);
		Assert.True(troop.healthComponent.IsDead());
		Assert.Equal(HitInfo.DamageType.OneHitKill, hit.damageType);
	}
}
