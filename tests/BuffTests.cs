/*
 * Each test boots a raid with the Buffs list, equips buffs from it and asks BuffManager for
 * modified stats or damage. The effect strings show how each step works on the value: "+" adds,
 * "%" scales, "#" replaces and "-" subtracts. StatA is (100 + 10) × 1.5 = 165. StatB is replaced
 * by 40 and then raised by 5 to 45. StatC is 100 − 300, held at 0. StatD is scaled by −25% to 75.
 */
using UnityEngine;
using Xunit;

// Buffs: the general buffs the squad's cards, skills and the opponent bring, and how BuffManager
// changes stats and damage strings with them.
public class BuffTests
{
	/// <summary>
	/// The single-quoted JSON holds each buff's stats, effects, values and optional conditions, and
	/// the tests below are worked out from these numbers.
	/// </summary>
	const string Buffs = "[{'friendlyID':'buffAtk','modifyStat':['SquadAttack'],'effect':['{0}%'],'values':[50]}," +
		"{'friendlyID':'buffHP','modifyStat':['SquadHP'],'effect':['{0}%'],'values':[20]}," +
		"{'friendlyID':'buffSkill','modifyStat':['SkillAttack'],'effect':['+{0}'],'values':[30]}," +
		"{'friendlyID':'buffSteps','modifyStat':['StatA','StatA','StatB','StatB','StatC','StatD'],'effect':['+{0}','{1}%','#{2}','+{3}','-{4}','%{5}'],'values':[10,50,40,5,300,-25]}," +
		"{'friendlyID':'buffTank','modifyStat':['SquadHP'],'effect':['+{0}'],'condition':['tank_ON'],'values':[50]}," +
		"{'friendlyID':'buffRed','modifyStat':['SquadHP'],'effect':['+{0}'],'condition':['ourElement=$RED'],'values':[7]}," +
		"{'friendlyID':'buffFort','modifyStat':['BuildingHP'],'effect':['{0}%'],'values':[100]}]";

	public BuffTests()
	{
		// Each test starts from a reset player loop, so the buff state of one test does not meet
		// the next.
		PlayerLoop.Reset();
	}

	/// <summary>
	/// Builds a receiver with an element and condition keys, which stat conditions such as tank_ON
	/// or ourElement=$RED are checked against.
	/// </summary>
	static DamageReceiver Receiver(DamageHandlerBase.DamageElement element, string keys)
	{
		DamageReceiver receiver = new DamageReceiver();
		receiver.ParseReceiver(element, keys);
		return receiver;
	}

	[Fact]
	public void SquadBuffsAndTheActiveSkillsBuffRaiseTheSquadsStats()
	{
		Raid.Boot(buffs: Buffs);
		Raid.PickSquad(0, 1);
		// The raid is started on a layout that holds one HQ building.
		Raid.Start("buildingHQ_1:6:6:0");
		Raid.LevelReady();

		// The squad HP buff of 20% turns 300 into 360.
		Assert.Equal(360f, BuffManager.Instance.ModifyStat(300f, "SquadHP"));

		DamageAttacker attacker = new DamageAttacker();
		string damage = BuffManager.Instance.ModifyDamageString(string.Empty, "SquadAttack", attacker);
		damage = BuffManager.Instance.ModifyDamageString(damage, "SkillAttack", attacker);
		// The damage string built by the two calls above is parsed with a base of 100, and
		// conditions are updated before the skill runs, so only the 50% attack buff counts: 150.
		attacker.ParseAttacker(DamageHandlerBase.DamageElement.BLUE, 100f, damage);
		attacker.ParseConditionStrings();
		attacker.UpdateConditions(0);
		Assert.Equal(150f, attacker.ApplyToReceiver(null));

		// The skill's buff counts only while the skill runs.
		SquadSkillManager.Instance.GetEquippedSkill(0).durationTimer = 5f;
		attacker.UpdateConditions(1);
		// Now the skill's +30 adds to the 150 to give 180.
		Assert.Equal(180f, attacker.ApplyToReceiver(null));
	}

	[Fact]
	public void StatEffectsAddScaleOrReplaceAndNeverGoBelowZero()
	{
		Raid.Boot(buffs: Buffs);
		BuffManager.Instance.EquipGeneralBuff("buffSteps");

		Assert.Equal(165f, BuffManager.Instance.ModifyStat(100f, "StatA"));
		Assert.Equal(45f, BuffManager.Instance.ModifyStat(100f, "StatB"));
		Assert.Equal(0f, BuffManager.Instance.ModifyStat(100f, "StatC"));
		Assert.Equal(75f, BuffManager.Instance.ModifyStat(100f, "StatD"));

		// A gold boost of 25% turns 40% into 50%; only the sources asked for count.
		BuffManager.Instance.EquipHeroItemBuff("buffHP", new float[] { 40f }, EquippedBuff.SourceType.heroAttribute, 0.25f);
		// The values passed ({40}) are used here: 40% boosted by 25% gives 150. Filtering to
		// generalSkill sources leaves the hero attribute buff out, so the value stays 100.
		Assert.Equal(150f, BuffManager.Instance.ModifyStat(100f, "SquadHP"));
		Assert.Equal(100f, BuffManager.Instance.ModifyStat(100f, "SquadHP", buffTypes: EquippedBuff.SourceType.generalSkill));
	}

	[Fact]
	public void StatConditionsAreJudgedAgainstTheReceiver()
	{
		Raid.Boot(buffs: Buffs);
		BuffManager.Instance.EquipGeneralBuff("buffTank");
		BuffManager.Instance.EquipGeneralBuff("buffRed");

		// Tank gives +50 and red gives +7, so a red tank gets 157, a blue tank 150, and a blue
		// receiver without the key 100.
		Assert.Equal(157f, BuffManager.Instance.ModifyStat(100f, "SquadHP", false, Receiver(DamageHandlerBase.DamageElement.RED, "tank_ON")));
		Assert.Equal(150f, BuffManager.Instance.ModifyStat(100f, "SquadHP", false, Receiver(DamageHandlerBase.DamageElement.BLUE, "tank_ON")));
		Assert.Equal(100f, BuffManager.Instance.ModifyStat(100f, "SquadHP", false, Receiver(DamageHandlerBase.DamageElement.BLUE, string.Empty)));

		// A buff held while a squad member lives adds that to its condition.
		BuffManager.Instance.EquipSquadPassiveAliveBuff("buffTank", null, (MetaID)"squad1_1");
		// The second copy of the tank buff adds nothing here, so the total stays 150.
		Assert.Equal(150f, BuffManager.Instance.ModifyStat(100f, "SquadHP", false, Receiver(DamageHandlerBase.DamageElement.BLUE, "tank_ON")));
	}

	[Fact]
	public void BuildingsTakeTheirOpponentsBuffs()
	{
		Raid.Boot(buffs: Buffs);
		BuffManager.Instance.EquipOpponentBuff("buffFort", null, EquippedBuff.SourceType.heroAttribute);

		// The opponent's 100% fort buff doubles 1000 to 2000; forceOwnBuffs leaves opponent buffs
		// out and returns 1000.
		Assert.Equal(2000f, BuffManager.Instance.ModifyStat(1000f, "BuildingHP"));
		Assert.Equal(1000f, BuffManager.Instance.ModifyStat(1000f, "BuildingHP", forceOwnBuffs: true));
	}
}
