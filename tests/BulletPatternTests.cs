/*
 * Drives bullet patterns through the player loop. The constructor feeds two weapons and two
 * pattern presets and builds an smg whose fire events are recorded. Tests then set a pattern or
 * preset, switch firing on and check the waves, decoded elements, rate, looping sound, homing and
 * a turret's sweep.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// A weapon fires its bullet pattern from the pattern string (or a preset of the projectile pattern
// data) wave by wave over frames; turrets sweep their aim by their attack patterns.
public class BulletPatternTests
{
	WeaponProjectile weapon;
	/// <summary>
	/// One entry per fire event: here the shots in that wave, and in clips the firer's clip ammo
	/// right after it.
	/// </summary>
	List<int> waves = new List<int>();
	List<int> clips = new List<int>();

	public BulletPatternTests()
	{
		LevelWorld.Boot();
		// The smg's figures feed the W tokens decoded below; the cannon names a pattern preset by
		// a capitalised name.
		LevelWorld.Feed(MonoSingletonAuto<WeaponDatabase>.Instance.LoadData, "Weapons.JSON",
			"[{'friendlyID':'smg','clipCapacity':7,'spread':60,'reloadTimeMin':1.5,'bulletsPerSecond':8,'soundShot':'SFX/Smg','soundShotLooping':true}," +
			"{'friendlyID':'cannon','projectilePattern':'Burst','bulletsPerSecond':8}]");
		// In a pattern, | separates waves, and C, R and P give a wave's shot count, shots per
		// second and pause in ms; double names burst, so presets nest.
		LevelWorld.Feed(AIBrainManager.LoadData, "ProjectilePatterns.JSON",
			"[{'patternPreset':'burst','shotsPerSecond':4,'pattern':'C:3,R:10,P:200|C:1,P:100'},{'patternPreset':'double','pattern':'burst'}]");
		weapon = Weapon("smg");
	}

	WeaponProjectile Weapon(string id)
	{
		WeaponProjectile gun = new GameObject("Gun").AddComponent<WeaponProjectile>();
		gun.BindWeaponDB(WeaponDatabase.CreateWeaponInstance(id));
		gun.onFireEvent += (shots, firer) => { waves.Add(shots); clips.Add(firer.GetCurrentClipAmmo()); };
		return gun;
	}

	[Fact]
	public void WeaponFiresItsPatternWaveByWaveOverFrames()
	{
		weapon.SetBulletPattern("burst");
		weapon.EnableBulletPatternFiring(true);
		// Three shots 0.1 s apart and a 0.2 s pause, then one shot and a 0.1 s pause.
		LevelWorld.Run(0.45f);
		Assert.Empty(waves);
		LevelWorld.Run(0.2f);
		Assert.Equal(new[] { 3, 1 }, waves);
		// The clip runs dry after the last wave, so the weapon's owner swaps or reloads.
		Assert.Equal(new[] { 100, 0 }, clips);
		LevelWorld.Run(0.6f);
		Assert.Equal(new[] { 3, 1, 3, 1 }, waves);

		weapon.EnableBulletPatternFiring(false);
		LevelWorld.Run(1f);
		Assert.Equal(4, waves.Count);
	}

	[Fact]
	public async Task APatternThatWaitsOnNothingFiresOnceAFrame()
	{
		// The pattern has no rate or pause, so it must not spin within a frame. The 5 s limit
		// turns a hang into a failure, and 0.2 s of frames gives five waves of 2.
		Task run = Task.Run(() =>
		{
			weapon.SetBulletPattern("C:2");
			weapon.EnableBulletPatternFiring(true);
			LevelWorld.Run(0.2f);
		});
		Assert.Same(run, await Task.WhenAny(run, Task.Delay(5000)));
		Assert.Equal(new[] { 2, 2, 2, 2, 2 }, waves);
	}

	[Fact]
	public void PatternTokensDecodeIntoWaves()
	{
		// W takes the smg's figures: count 7 from clipCapacity, angle -30 from half its 60 spread,
		// pause 1500 ms from reloadTimeMin 1.5, and rofDelay 125 ms from 8 bullets a second. R:20
		// gives 50 ms, unknown tokens are passed over, and the trailing | adds an empty fourth
		// element.
		weapon.SetBulletPattern("C:W,A:W,A+:W,P:W,R:W|C:2,R:20,P:100,PR:1|S:-1,X:3,bogus,Q:1|");
		List<BulletPatternElement> list = weapon.GetComponent<BulletPattern>().patternList;

		Assert.Equal(4, list.Count);
		Assert.Equal(new[] { 7, -30, 8, 1500, 125 }, new[] { list[0].count, list[0].angle, list[0].angleInc, list[0].pause, list[0].rofDelay });
		Assert.Equal(new[] { 2, 50, 100 }, new[] { list[1].count, list[1].rofDelay, list[1].pause });
		Assert.Equal(new[] { 0, -1, 3 }, new[] { list[2].playAudio, list[2].stopAudio, list[2].iterations });
		Assert.Equal(0, list[3].iterations);
	}

	[Fact]
	public async Task PresetsNestAndGiveTheWeaponItsRate()
	{
		// double expands through burst; the 5 s limit makes a decode that never ends fail.
		Task decode = Task.Run(() => weapon.SetBulletPattern("double"));
		Assert.Same(decode, await Task.WhenAny(decode, Task.Delay(5000)));
		List<BulletPatternElement> list = weapon.GetComponent<BulletPattern>().patternList;
		Assert.Equal(new[] { 3, 1 }, list.ConvertAll(e => e.count));

		// The cannon's Burst finds the burst preset, whose shotsPerSecond of 4 replaces the
		// weapon's 8; a pattern name with no preset gives 1.
		Assert.Equal(4f, Weapon("cannon").GetBulletsPerSecond());
		weapon.WeaponDBInstance.projectilePattern = "nosuch";
		Assert.Equal(1f, weapon.GetBulletsPerSecond());
	}

	[Fact]
	public void LoopingShotSoundLastsWhileThePatternFires()
	{
		weapon.SetBulletPattern("C:5,R:10,S:-2");
		weapon.EnableBulletPatternFiring(true);
		LevelWorld.Run(0.3f);
		// The smg's looping shot sound plays on the weapon while the pattern runs. It stops as
		// soon as firing is switched off, with no further frame.
		Assert.True(Fabric.EventManager.Instance.IsEventActive("SFX/Smg", weapon.gameObject));
		weapon.EnableBulletPatternFiring(false);
		Assert.False(Fabric.EventManager.Instance.IsEventActive("SFX/Smg", weapon.gameObject));
	}

	[Fact]
	public void AHomingShotWithNoBehaviourTurnsTowardsItsDestination()
	{
		GameObject shot = new GameObject("Shot");
		Projectile projectile = shot.AddComponent<Projectile>();
		projectile.speed = 10f;
		projectile.SetLifeTime(10f);
		ProjectileHoming homing = shot.AddComponent<ProjectileHoming>();
		// The shot starts facing +z, square to a destination on the x axis, so its course can only
		// improve by turning.
		homing.vHomingDestination = new Vector3(20f, 0f, 0f);
		// It flies straight for its first second, then steers.
		LevelWorld.Run(1f);
		float onCourse = OnCourse(shot, homing.vHomingDestination);
		LevelWorld.Run(0.5f);
		Assert.True(OnCourse(shot, homing.vHomingDestination) > onCourse + 0.1f);
	}

	// The cosine of the angle between the shot's heading and its way to the destination.
	static float OnCourse(GameObject shot, Vector3 destination)
	{
		return Vector3.Dot(shot.transform.forward, (destination - shot.transform.position).normalized);
	}

	// A turret moved by code or by its animation.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void SweepPatternSwingsATurretAroundItsAim(bool animationTurret)
	{
		GameObject turret = new GameObject("Turret");
		turret.AddComponent<PrefabInstance>();
		turret.AddComponent<Animator>();
		turret.AddComponent<Health>();
		turret.AddComponent<EnemyBaseController>();
		Transform yaw = new GameObject("root").transform;
		yaw.parent = turret.transform;
		turret.AddComponent<AttackPatternManager>();
		AttackPatternSweep sweep = turret.AddComponent<AttackPatternSweep>();
		sweep.patternName.Add("sweep");
		sweep.sweepAngle = 10f;
		sweep.sweepRate = 4f;
		TurretController controller = turret.AddComponent<TurretController>();
		controller.pitchObjectName = string.Empty;
		controller.aimOrder = TurretController.AimOrder.FacingOnly;
		controller.animationTurret = animationTurret;
		AIBrain brain = turret.AddComponent<AIBrain>();
		brain.SetupOwnerInfo();
		PlayerLoop.RunFrame(0.05f);
		controller.SetNewTargetPosition(new Vector3(0f, 0f, 10f));
		// The turret first settles on a target straight ahead, so yaw 0 is the centre of the
		// sweep.
		LevelWorld.Run(2.5f);
		Assert.Equal(0f, Mathf.DeltaAngle(0f, yaw.eulerAngles.y), 2);

		brain.SetAIActions("turretbehaviour:attackPatterns=sweep");
		float widest = 0f;
		// 60 frames of 0.05 s give 3 s of sweep. The widest swing must reach at least 9 of the 10
		// sweepAngle degrees and pass 10 by no more than rounding.
		for (int i = 0; i < 60; i++) {
			PlayerLoop.RunFrame(0.05f);
			widest = Mathf.Max(widest, Mathf.Abs(Mathf.DeltaAngle(0f, yaw.eulerAngles.y)));
		}
		Assert.InRange(widest, 9f, 10.01f);
	}
}
