/*
 * Checks that enemy AI scripts become brain actions. The constructor reboots the shared world and
 * feeds four scripts keyed by aiKey. Each test then spawns or assembles an enemy, advances the
 * player loop, and reads back action weights, modes, parsed parameters or the motion they cause.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

// Enemy brains run the scripts of their cards (presets from the AI behaviour data), through the
// player loop: the action table makes the actions, their weights pick the one in charge.
public class AIBrainTests
{
	public AIBrainTests()
	{
		LevelWorld.Boot();
		// Actions are space-separated as name:param=value; PRESET:key stands for another entry's
		// script, and | separates alternatives.
		LevelWorld.AIScripts("[{'aiKey':'grunt','aiString':'hit:hitReactTime=0.5 death:deathTime=2'}," +
			"{'aiKey':'runner','aiString':'PRESET:legs'},{'aiKey':'legs','aiString':'moveto|patrol'}," +
			"{'aiKey':'gs_squad_attacker','aiString':'squadhit squaddeath:deathTime=0.5 squadteleport squadinactive'}]");
	}

	[Fact]
	public void SpawnedEnemyReactsToHitsThenDiesByItsScript()
	{
		EnemyBaseSpawn spawn = LevelWorld.Spawner("troops", "enemy:grunt|H:100|AI:grunt");
		PlayerLoop.RunFrame(0.1f);
		AIBrain brain = spawn.enemy.GetComponent<AIBrain>();
		AIAction hit = brain.FindAIAction("hit");
		AIAction death = brain.FindAIAction("death");

		// 40 damage of the enemy's 100 health: within a frame the hit action takes the HIT weight,
		// and after the script's 0.5 s hitReactTime the weight falls back to 0.
		LevelWorld.Shoot(spawn.enemyController, 40);
		PlayerLoop.RunFrame(0.1f);
		Assert.Equal((int)AIAction.ActionWeights.HIT, hit.ActionWeight());
		LevelWorld.Run(0.5f);
		Assert.Equal(0, hit.ActionWeight());

		// The next 60 empties the health: death takes the Death mode, the enemy object already
		// compares equal to null, and the brain goes after the 2 s deathTime.
		LevelWorld.Shoot(spawn.enemyController, 60);
		PlayerLoop.RunFrame(0.1f);
		Assert.Equal((int)AIBrainManager.ActionModes.Death, death.LogicController().CurrentMode);
		Assert.True(spawn.enemy == null);
		LevelWorld.Run(2f);
		Assert.True(brain == null);
	}

	[Fact]
	public void ScriptsExpandNestedPresetsIntoAlternatives()
	{
		// runner yields legs's two alternatives through PRESET, death keeps its parameter, the
		// missing preset adds nothing, and each expanded script ends in a space.
		EnemyCard card = new EnemyCard("enemy:x|AI:runner|AI:death:deathTime=1|AI:PRESET:nosuch");
		Assert.Equal(new[] { "death:deathTime=1 ", "moveto ", "patrol " }, card.expandedAIStrings);
	}

	[Fact]
	public void ScriptParametersSetTypedFieldsOfOneActionPerKey()
	{
		EnemyBaseSpawn spawn = LevelWorld.Spawner("troops", "enemy:grunt|H:100|AI:grunt");
		spawn.aiActionOverride = true;
		// nosuch is passed over and Hit matches no action. Both death entries set fields of one
		// action: a bool, an int, a comma list of ints and a float.
		spawn.aiActions = "hit:hitReactTime=0.25:nosuch=1 Hit death:deleteOffscreen=true:extraDeath=3:deathAnims=5,6 death:weaponDrop=2";
		PlayerLoop.RunFrame(0.1f);
		AIBrain brain = spawn.enemy.GetComponent<AIBrain>();

		Assert.Equal(0.25f, ((AIAction_Hit)brain.FindAIAction("hit")).hitReactTime);
		Assert.Null(brain.FindAIAction("Hit"));
		AIAction_Death death = (AIAction_Death)brain.FindAIAction("death");
		Assert.True(death.deleteOffscreen);
		Assert.Equal(3, death.extraDeath);
		Assert.Equal(new List<int> { 5, 6 }, death.deathAnims);
		Assert.Equal(2f, death.weaponDrop);
	}

	[Fact]
	public void ScriptNumbersReadTheSameOnADeviceWithCommaDecimals()
	{
		CultureInfo device = CultureInfo.CurrentCulture;
		CultureInfo commaDecimals = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		commaDecimals.NumberFormat.NumberDecimalSeparator = ",";
		commaDecimals.NumberFormat.NumberGroupSeparator = ".";
		// With a comma decimal separator and dot grouping, the grunt script's 0.5 must still read
		// as one half; the finally block restores the culture for the tests that follow.
		CultureInfo.CurrentCulture = commaDecimals;
		try
		{
			EnemyBaseSpawn spawn = LevelWorld.Spawner("troops", "enemy:grunt|H:100|AI:grunt");
			PlayerLoop.RunFrame(0.1f);
			Assert.Equal(0.5f, ((AIAction_Hit)spawn.enemy.GetComponent<AIBrain>().FindAIAction("hit")).hitReactTime);
		}
		finally
		{
			CultureInfo.CurrentCulture = device;
		}
	}

	[Fact]
	public void BurstAggressionSetsTheBurstToAShareOfTheClip()
	{
		LevelWorld.Feed(MonoSingletonAuto<WeaponDatabase>.Instance.LoadData, "Weapons.JSON", "[{'friendlyID':'smg','clipCapacity':7}]");
		GameObject enemy = new GameObject("Enemy");
		enemy.AddComponent<PrefabInstance>();
		enemy.AddComponent<Animator>();
		enemy.AddComponent<Health>();
		EnemyBaseController controller = enemy.AddComponent<EnemyBaseController>();
		WeaponProjectile gun = new GameObject("Gun").AddComponent<WeaponProjectile>();
		gun.BindWeaponDB(WeaponDatabase.CreateWeaponInstance("smg"));
		controller.AddWeapon(gun.transform);
		// The 7-shot clip fed above times 0.5 is 3.5, and after one frame the brain sets a burst
		// of 3.
		enemy.AddComponent<AIBrain>().SetAIActions("fire:burstAggression=0.5");
		PlayerLoop.RunFrame(0.05f);
		Assert.Equal(3, controller.burstCountAI);
	}

	static Transform Part(Transform parent, string name, Vector3 position)
	{
		Transform part = new GameObject(name).transform;
		part.parent = parent;
		part.position = position;
		return part;
	}

	[Fact]
	public void TurretScriptSetsItsAimingOrderAndTimes()
	{
		// The turret as its prefab holds it: a yaw part "root" carrying the pitch part "head".
		GameObject turret = new GameObject("Turret");
		turret.AddComponent<PrefabInstance>();
		turret.AddComponent<Health>();
		turret.AddComponent<EnemyBaseController>();
		// head sits one unit above root, so (10, -9, 0) lies 10 across and 10 below it.
		Transform yaw = Part(turret.transform, "root", Vector3.zero);
		Transform pitch = Part(yaw, "head", Vector3.up);
		Part(pitch, "barrel", Vector3.up);
		TurretController controller = turret.AddComponent<TurretController>();
		turret.AddComponent<AIBrain>().SetAIActions("turretbehaviour:turnTime=1:pitchTime=0.5:aimMode=2");
		PlayerLoop.RunFrame(0.05f);

		// To the right and 45 degrees below the head: pitch first, then yaw.
		controller.SetNewTargetPosition(new Vector3(10f, -9f, 0f));
		// At 0.3 s the yaw is unmoved. By 0.6 s the 0.5 s pitchTime has brought the pitch to 45
		// degrees, and the 1 s turnTime then takes the yaw to 90 by 1.7 s.
		LevelWorld.Run(0.3f);
		Assert.Equal(0f, yaw.eulerAngles.y, 3);
		Assert.False(controller.GetOnTarget());
		LevelWorld.Run(0.3f);
		Assert.Equal(45f, pitch.eulerAngles.x, 1);
		LevelWorld.Run(1.1f);
		Assert.Equal(90f, yaw.eulerAngles.y, 1);
		Assert.Equal(45f, pitch.eulerAngles.x, 1);
		Assert.True(controller.GetOnTarget());
	}

	[Fact]
	public void SquadMemberSwappedInAfterADeathTakesItsPlaceAndIsBrieflySafe()
	{
		LevelWorld.StartMission(2);
		LevelWorld.LoadLevel(2);
		LevelWorld.Run(5.5f);
		SquadController squad = MonoSingletonAuto<SquadController>.Instance;
		EnemyBaseController first = squad.GetSquad()[0];
		EnemyBaseController second = squad.GetSquad()[1];
		Assert.False(second.aiBrain.iAmActive);
		first.transform.position = new Vector3(5f, 0f, 5f);

		// The second member comes in at the first's position within 0.8 s. 30 damage at once
		// leaves its 100 health, while the same shot 1.5 s later brings it to 70.
		LevelWorld.Shoot(first, 1000);
		LevelWorld.Run(0.8f);
		Assert.True(second.aiBrain.iAmActive);
		Assert.Equal(first.transform.position, second.transform.position);
		LevelWorld.Shoot(second, 30);
		Assert.Equal(100f, second.GetHealth());
		LevelWorld.Run(1.5f);
		LevelWorld.Shoot(second, 30);
		Assert.Equal(70f, second.GetHealth());
	}
}
