/*
 * Runs scripted projectile fire for one weapon. A pattern string is expanded through presets from
 * AIBrainManager and parsed into one BulletPatternElement per wave. The ProcessBullets coroutine
 * then plays those elements in order, firing bursts through the bound WeaponProjectile, waiting on
 * pause, rate-of-fire and synch timers, and reporting each wave's shot count back to the weapon.
 * EnableFiring starts and stops that coroutine and refreshes the shot sound from the weapon's
 * database entry. Shot audio goes through Fabric, either as one event per shot or as one looping
 * event started once and stopped later. A static synch timer, advanced once per frame across all
 * instances, lets patterns on different weapons line up their waves.
 */
using UnityEngine;
using ZALVATIA;
using System.Collections;
using System.Collections.Generic;
using Fabric;

#region Define

/// <summary>
/// One wave of a pattern, filled from its KEY:VALUE tokens; times are in milliseconds and angles in
/// degrees of yaw.
/// </summary>
[System.Serializable]
public class BulletPatternElement
{
	/// <summary>
	/// Bullets fired in each iteration of the wave.
	/// </summary>
	public int count = 0;

	/// <summary>
	/// Added to the launch angle after each bullet, starting from angle; angleIncRand is the
	/// half-width of a random spread around angle.
	/// </summary>
	public int angleInc = 0;
	public int angle = 0;
	public int angleIncRand = 0;
	
	/// <summary>
	/// Milliseconds waited after each iteration, or once for an element with no iterations.
	/// </summary>
	public int pause = 0;

	/// <summary>
	/// Milliseconds between shots in a burst; it is only waited while playAudio is above zero, and
	/// values of 1 or less fire the whole burst in one frame with a single sound.
	/// </summary>
	public int rofDelay = 0;
	
	/// <summary>
	/// Times the burst is repeated; the parser sets 0 for a wave with no recognised token, so that
	/// element only waits its pause.
	/// </summary>
	public int iterations = 1;

	/// <summary>
	/// Sideways launch offset in thousandths of a unit along the right axis; offsetInc is added per
	/// bullet.
	/// </summary>
	public int offset = 0;
	public int offsetInc = 0;
	

	public int Id = 0;

	/// <summary>
	/// Period in milliseconds; after the wave, the coroutine waits until the shared synch timer
	/// reaches its next multiple.
	/// </summary>
	public int synch = 0;

	/// <summary>
	/// Milliseconds waited before the first element, once in the component's lifetime.
	/// </summary>
	public int pauseInitial = 0;
	public int pauseInitialRandomise = 0;

	/// <summary>
	/// stopAudio above zero stops a looping sound that many milliseconds after each burst, and zero
	/// stops it at once; -1 also clears playAudio so that no sound plays.
	/// </summary>
	public int playAudio = 1;
	public int stopAudio = 1;
	
	public float counter = 0.0f;

	/// <summary>
	/// When above zero, the weapon object is destroyed through the object pool after this wave, and
	/// the coroutine ends.
	/// </summary>
	public int killWeapon = 0;
	public int stopWave = 0;
	
	public int karma = 0;
	public int glory = 0;
	
	public bool resetFiring = false;
	
	public List<string> messagesBefore = new List<string>();
	public List<string> messagesAfter = new List<string>();

}

#endregion Define.

public class BulletPattern : MonoBehaviour
{
	#region Class variables.

	/// <summary>
	/// Raw pattern text: waves are separated by '|', tokens by ',', and each token is KEY:VALUE or
	/// a preset name.
	/// </summary>
	public string patternString = string.Empty;

	public List<BulletPatternElement> patternList = new List<BulletPatternElement>();

	public GameObject	projectilePrefab = null;

	public WeaponProjectile	weapon = null;
	public AIAction_Fire2 aiAction = null;

	/// <summary>
	/// Handle of the running ProcessBullets; null means not firing, which lets EnableFiring avoid
	/// starting a second copy.
	/// </summary>
	Coroutine		coRoutine = null;

	bool loopingAudio = false;

	/// <summary>
	/// Lets the looping event be posted once on start and once on stop, however many shots or stop
	/// requests arrive.
	/// </summary>
	bool loopingAudioStarted = false;

	string shotSound = string.Empty;

	/// <summary>
	/// Never set back to true, so the initial pause happens once per component, not once per
	/// EnableFiring.
	/// </summary>
	private bool	firstLoop = true;

	public bool isShooting = false;

	// Spin
	WeaponSpinner weaponSpinner = null;

	// Synch.
	static float synchTimer = 0.0f;

	/// <summary>
	/// Shared by all instances: any Update clears it, and the first LateUpdate after that adds
	/// deltaTime to synchTimer and sets it, so the timer advances once per frame however many
	/// patterns exist.
	/// </summary>
	static bool synchedThisFrame = false;

	static Dictionary<string, int> aft = null;

	// Fire target override
	public Vector3? vFireAt = null;

	#endregion Class variables.

	#region Class constants.

	/// <summary>
	/// pauseTimer and rofTimer keep the overshoot of each wait, so the next wait starts already
	/// partly done.
	/// </summary>
	float pauseTimer = 0.0f;

	float rofTimer = 0.0f;

	/// <summary>
	/// Set when the coroutine destroys its weapon; the next Update calls EnableFiring(false) to
	/// stop audio and clear the handle so that firing can be started again.
	/// </summary>
	bool bDestroyed = false;

	#endregion Class constants.

	#region Class functions.

	/// <summary>
	/// Standard Unity function called to initialise values.
	/// </summary>
	private void Start()
	{
		InitialisePresets();

		// Builds patternList from patternString as set on the component.
		DecodePatternString();

		weaponSpinner = this.GetComponent<WeaponSpinner>();
	}

	/// <summary>
	/// Standard Unity function called to update values.
	/// </summary>
	private void Update()
	{
		synchedThisFrame = false;

		if(bDestroyed)
		{
			EnableFiring(false);
			bDestroyed = false;
		}
	}

	void LateUpdate()
	{
		if(!synchedThisFrame)
		{
			synchTimer += Time.deltaTime;
			synchedThisFrame = true;
		}
	}

	/// <summary>
	/// Initialise up fire pattern variables
	/// </summary>
	private void InitialisePresets()
	{
	}

	/// <summary>
	/// Replaces the pattern and rebuilds patternList with preset expansion; it does not start or
	/// stop firing.
	/// </summary>
	public void SetAttackPattern(string attackPattern)
	{
		patternString = attackPattern;
		DecodePatternString();
	}

	/// <summary>
	/// Parses the string as a single wave with no preset lookup and appends it to the existing list
	/// without clearing it.
	/// </summary>
	public void SetAttackPatternWave(string attackPattern)
	{
		patternString = attackPattern;
		DecodePatternString_Wave(attackPattern);
	}

	public void SetShotSound(string _shotSound, bool _isLooping)
	{
		shotSound = _shotSound;
		loopingAudio = _isLooping;
	}

	/// <summary>
	/// The sound settings are reread before starting or stopping, so the stop below targets the
	/// weapon's current shot sound.
	/// </summary>
	public void EnableFiring(bool bEnable)
	{
		if (weapon != null && weapon.WeaponDBInstance != null)
		{
			loopingAudio = weapon.WeaponDBInstance.soundShotLooping;
			shotSound = weapon.WeaponDBInstance.soundShot;
		}

		if (bEnable)
		{
			if(coRoutine == null)
			{
				coRoutine = StartCoroutine("ProcessBullets");
			}
		}
		else
		{
			if(coRoutine != null)
			{
				// CheckStopAudio(0) stops a looping shot sound immediately rather than after a
				// delay.
				StopCoroutine(coRoutine);

				CheckStopAudio(0);

				coRoutine = null;
			}
		}
	}

	/// <summary>
	/// Expands presets in passes, then splits the result into waves. For example, if a token names
	/// a preset whose text is "C:5,P:200", pass one appends "C:5,P:200," to both strings, and pass
	/// two finds no presets among "C:5", "P:200" and "" and stops. When any token expands, only
	/// expanded text is kept, so literal tokens next to a preset name are dropped.
	/// </summary>
	private void DecodePatternString()
	{
		patternList.Clear();

		bool needToProcessAgain = true;
		string finalExpansion = string.Empty;
		string[] wavesToProcess = patternString.Split(',');
		while(needToProcessAgain)
		{
			needToProcessAgain = false;

			bool needToSplitAgain = false;
			string passExpansion = string.Empty;

			for(int i1 = 0; i1 < wavesToProcess.Length; i1++)
			{
				// Each token found as a preset is replaced by its text and the text added in this
				// pass is searched again, so presets may nest. A preset that expands to itself
				// never ends the loop.
				string countedExpand = AIBrainManager.Instance.GetProjectilePatternPreset(wavesToProcess[i1]);

				if(countedExpand != string.Empty)
				{
					needToProcessAgain = true;

					// finalExpansion gathers the output of every pass, while passExpansion holds
					// only this pass's output, which is the next pass's search input.
					finalExpansion += countedExpand + ",";
					passExpansion += countedExpand + ",";

					needToSplitAgain = true;
				}
			}

			if(needToSplitAgain)
			{
				wavesToProcess = passExpansion.Split(',');
			}
		}

		// If nothing expanded just use original.
		if(finalExpansion == string.Empty)
		{
			// final expansion will only be created if valid preset codes.
			finalExpansion = patternString;
		}

		// Split up waves.
		string[] waves = finalExpansion.Split('|');

		// Each '|' section becomes one element, in order.
		for(int ii = 0; ii < waves.Length; ii++)
		{
			DecodePatternString_Wave(waves[ii]);
		}
	}

	/// <summary>
	/// Tokens that do not split into exactly two parts on ':', and keys not listed, are skipped. A
	/// value of "W" takes the figure from the weapon database, and other values go through
	/// int.Parse, which throws FormatException on non-integers. An empty wave, such as the one
	/// after a trailing '|', yields an element with 0 iterations.
	/// </summary>
	private void DecodePatternString_Wave(string singleWave)
	{
		BulletPatternElement bpe = new BulletPatternElement();

		bool isBPEModified = false;

		string[] tokens = singleWave.Split(',');

		for(int ii = 0; ii < tokens.Length; ii++)
		{
			string[] toks = tokens[ii].Split(':');
			
			if(toks.Length == 2)
			{
				switch(toks[0])
				{
					case "ID":
						bpe.Id = int.Parse(toks[1]);
						isBPEModified = true;
						break;
					case "C":
						isBPEModified = true;
						if(toks[1] == "W")
							bpe.count = WeaponDB_GetCount();
						else
							if(GetKeyVal(toks[1]) > 0)
								bpe.count = GetKeyVal(toks[1]);
						break;
					case "A":
						isBPEModified = true;
						if(toks[1] == "W")
							bpe.angle = WeaponDB_GetAngleStart();
						else
							bpe.angle = GetKeyVal(toks[1]);
						break;
					case "AR":
						isBPEModified = true;
						// Adds rather than assigns, so repeated AR tokens add up.
						bpe.angleIncRand += GetKeyVal(toks[1]);
						break;
					case "A+":
						isBPEModified = true;
						if(toks[1] == "W")
							bpe.angleInc = WeaponDB_GetAngleIncrement();
						else
							bpe.angleInc = GetKeyVal(toks[1]);
						break;
					case "O":
						isBPEModified = true;
						bpe.offset = GetKeyVal(toks[1]);
						break;
					case "O+":
						isBPEModified = true;
						bpe.offsetInc = GetKeyVal(toks[1]);
						break;
					case "P":
						isBPEModified = true;
						if(toks[1] == "W")
							bpe.pause = WeaponDB_GetReload();
						else
							bpe.pause = GetKeyVal(toks[1]);
						break;
					case "PR":
						isBPEModified = true;
						// Random.Range on ints excludes the maximum, so PR:100 adds 0 to 99 ms; it
						// is rolled once at parse time, not per burst.
						bpe.pause += Random.Range(0, GetKeyVal(toks[1]));
						break;
					case "PI":
						isBPEModified = true;
						bpe.pauseInitial = GetKeyVal(toks[1]);
						break;
					case "PIR":
						isBPEModified = true;
						bpe.pauseInitial += GetKeyVal(toks[1]);
						break;
					// R is a rate in shots per second, so R:4 gives a delay of 1000 / 4 = 250 ms;
					// RD below sets the delay in milliseconds directly.
					case "R":
						isBPEModified = true;
						if(toks[1] == "W")
							bpe.rofDelay = WeaponDB_GetROFDelay();
						else
							bpe.rofDelay = 1000 / GetKeyVal(toks[1]);
						break;
					case "RD":
						isBPEModified = true;
						bpe.rofDelay = GetKeyVal(toks[1]);
						break;
					case "S":
						isBPEModified = true;
						bpe.stopAudio = GetKeyVal(toks[1]);
						if(bpe.stopAudio == -1)
						{
							// Never play audio (suppressed).
							bpe.playAudio = 0;
						}
						break;
					case "K":
						isBPEModified = true;
						bpe.killWeapon = GetKeyVal(toks[1]);
						break;
					case "X":
						isBPEModified = true;
						bpe.iterations = GetKeyVal(toks[1]);
						break;
					case "SYNCH":
						isBPEModified = true;
						bpe.synch = GetKeyVal(toks[1]);
						break;
				}
			}
		}

		if(isBPEModified == false)
		{
			bpe.iterations = 0;
		}

		patternList.Add(bpe);
	}

	private int GetKeyVal(string sKeyVal)
	{
		int retVal = 0;

		retVal = int.Parse(sKeyVal);

		return retVal;
	}

	/// <summary>
	/// Builds a pattern string in the same token format from the weapon's database values, or
	/// returns an empty string with no weapon.
	/// </summary>
	private string DecodeWeaponDatabaseEntry()
	{
		string weaponDBInstance = string.Empty;

		if(weapon != null)
		{
			weaponDBInstance	= string.Format("C:{0},A:{1},AR:0,A+:{2},P:{3},RD:{4}",
							WeaponDB_GetCount(),
							WeaponDB_GetAngleStart(),
							WeaponDB_GetAngleIncrement(),
							WeaponDB_GetReload(),
							WeaponDB_GetROFDelay() );
		}

		return weaponDBInstance;
	}

	private int WeaponDB_GetCount()
	{
		int iWeaponCount = 0;
		if(weapon != null && weapon.WeaponDBInstance != null)
		{
			iWeaponCount = weapon.WeaponDBInstance.clipCapacity;
		}

		return iWeaponCount;
	}

	/// <summary>
	/// Centres the spread on the aim, so a spread of 60 starts at -30.
	/// </summary>
	private int WeaponDB_GetAngleStart()
	{
		int iWeaponAngleStart = 0;
		if(weapon != null && weapon.WeaponDBInstance != null)
		{
			iWeaponAngleStart = (int)(-weapon.WeaponDBInstance.spread / 2.0f);
		}

		return iWeaponAngleStart;
	}

	/// <summary>
	/// The cast applies to spread before integer division: a spread of 60 with a clip of 6 gives
	/// 10, so bullets go out at -30, -20 and so on up to 20.
	/// </summary>
	private int WeaponDB_GetAngleIncrement()
	{
		int iWeaponAngleStart = 0;
		if(weapon != null && weapon.WeaponDBInstance != null)
		{
			iWeaponAngleStart = (int)weapon.WeaponDBInstance.spread / (weapon.WeaponDBInstance.clipCapacity);
		}

		return iWeaponAngleStart;
	}

	private int WeaponDB_GetReload()
	{
		int iWeaponReloadTimeMin = 0;
		if(weapon != null && weapon.WeaponDBInstance != null)
		{
			// Seconds to milliseconds, so 1.5 gives 1500.
			iWeaponReloadTimeMin = (int)(weapon.WeaponDBInstance.reloadTimeMin * 1000.0f);
		}

		return iWeaponReloadTimeMin;
	}

	private int WeaponDB_GetROFDelay()
	{
		int iWeaponROF = 0;
		if(weapon != null && weapon.WeaponDBInstance != null)
		{
            if (weapon.WeaponDBInstance.bulletsPerSecond > 0)
            {
                // A rate of 4 bullets per second gives 250 ms; a zero rate leaves 0, which plays
                // as no delay.
                iWeaponROF = (int)(1000f / weapon.WeaponDBInstance.bulletsPerSecond);
            }
		}

		return iWeaponROF;
	}

	/// <summary>
	/// Bullet processing coroutine.
	/// </summary>
	public IEnumerator ProcessBullets()
	{
		// Loops over patternList forever until stopped; each element is read fresh by index, and
		// all waits are measured by summing Time.deltaTime.
		while(true)
		{
			int bpeIndex = 0;
			// Frame at the start of the pass, compared at the end to detect a pass that never
			// yielded.
			int passFrame = Time.frameCount;

			for(int elementIndex = 0; elementIndex < patternList.Count; elementIndex++)
			{
				BulletPatternElement bpe = patternList[elementIndex];

				// Only the first element reached applies its pauseInitial, since the flag is
				// cleared right after.
				if(firstLoop)
				{
					float initialPauseTimer = 0.0f;
					float fInitialPauseDelay = bpe.pauseInitial / 1000f;
					while(initialPauseTimer < fInitialPauseDelay)
					{
						initialPauseTimer += Time.deltaTime;
						yield return Core.WaitForEndOfFrame;
					}

					firstLoop = false;
				}

				bool burstSoundPlayed = false;
				int bulletsFired = 0;

				isShooting = false;

				// An element with no iterations fires nothing and only handles audio and its
				// pause.
				if(bpe.iterations <= 0)
				{
					CheckStopAudio(bpe.stopAudio);

					float fPauseDelay = bpe.pause / 1000f;
					// With a pause of 100 ms and 16 ms frames, the loop ends at 112 ms, and the 12
					// ms left over stays in pauseTimer for the next wait.
					while(pauseTimer < fPauseDelay)
					{
						pauseTimer += Time.deltaTime;
						yield return Core.WaitForEndOfFrame;
					}

					// Maintain remainder.
					if(fPauseDelay > 0f)
						pauseTimer -= fPauseDelay;
				}

				for(int iterations = 0; iterations < bpe.iterations; iterations++)
				{
					// Clip ammo is set to 100 before every iteration, and to 0 after the last
					// element of a pass.
					weapon.SetCurrentClipAmmo(100);

					// Random.Range on ints excludes the maximum, so AR:10 shifts the start angle
					// by -10 to 9 degrees.
					int launchAngle = bpe.angle + Random.Range(-bpe.angleIncRand, bpe.angleIncRand);
					float launchPos = bpe.offset / 1000f;
					for(int i = 0; i < bpe.count; i++)
					{
						isShooting = true;

						if(bpe.playAudio > 0)
						{
							// A delay above 1 ms waits between shots and plays a sound per shot;
							// otherwise one sound covers the burst.
							if(bpe.rofDelay > 1)
							{
								float fROFDelay = bpe.rofDelay / 1000f;
								while(rofTimer < fROFDelay)
								{
									rofTimer += Time.deltaTime;
									yield return Core.WaitForEndOfFrame;
								}
								
								rofTimer -= fROFDelay;

								PlayBulletSound();
							}
							else
							{
								if(!burstSoundPlayed)
								{
									PlayBulletSound();
									burstSoundPlayed = true;
								}
							}
						}

						// All weapons must have the "weaponTipLocator".				
						// Launch the bullet.
						if(weapon != null && weapon.weaponTipLocator != null)
						{
							// Override fire at point
							if(vFireAt != null)
							{
								// Aims the tip at the override point; the else branch resets the
								// local rotation so that an earlier LookAt does not carry over.
								weapon.weaponTipLocator.transform.LookAt(vFireAt.Value);
							}
							else
							{
								// Reset
								weapon.weaponTipLocator.transform.localRotation = Quaternion.identity;
							}

							// The offset runs along the tip's right axis, and the yaw is applied
							// on top of the tip's rotation.
							Vector3 bulletLaunchPosition = weapon.weaponTipLocator.position + (weapon.weaponTipLocator.right * launchPos);
							FireBullet(bulletLaunchPosition, weapon.weaponTipLocator.rotation * Quaternion.Euler(0.0f, launchAngle, 0.0f));

							bulletsFired++;
						}
						else
						{
							// Without a tip locator, the launch yaw is in world space and does not
							// take in this object's rotation.
							Vector3 bulletLaunchPosition = this.transform.position + (this.transform.right * launchPos);
							FireBullet(bulletLaunchPosition, Quaternion.Euler(0.0f, launchAngle, 0.0f));

							bulletsFired++;
						}

						launchAngle += bpe.angleInc;

						// With AR above zero, every bullet rerolls around the base angle, so
						// angleInc has no lasting effect.
						if(bpe.angleIncRand > 0)
						{
							launchAngle = bpe.angle + Random.Range(-bpe.angleIncRand, bpe.angleIncRand);
						}

						// O:-500 and O+:250 with C:5 give offsets of -0.5, -0.25, 0, 0.25 and 0.5
						// units.
						launchPos += bpe.offsetInc / 1000f;

					}
					isShooting = false;

					CheckStopAudio(bpe.stopAudio);

					float fPauseDelay = bpe.pause / 1000f;
					while(pauseTimer < fPauseDelay)
					{
						pauseTimer += Time.deltaTime;
						yield return Core.WaitForEndOfFrame;
					}

					// Maintain remainder.
					if(fPauseDelay > 0f)
						pauseTimer -= fPauseDelay;
				}

				isShooting = false;

				// Counts elements finished in this pass; it reaching patternList.Count marks the
				// last one.
				bpeIndex++;

				// Communicate number of bullets received.
				if(weapon != null)
				{
					// This is last burst shot, so dry up weapon to cause swap
					if(bpeIndex >= patternList.Count)
					{
						weapon.SetCurrentClipAmmo(0);
					}
					
					// bulletsFired is reset per element, so this reports the shots of all of its
					// iterations together.
					weapon.DoFireEvent(bulletsFired);

					if(bpe.killWeapon > 0)
					{
						// Cleared before the destroy, so the same element object does not trigger
						// it a second time.
						bpe.killWeapon = 0;

						SceneManager.ObjectPools.Destroy(weapon.gameObject);

						bDestroyed = true;

						yield break;
					}
				}

				// With synch 500 and synchTimer at 1.2 s, 1.2 % 0.5 is 0.2, so the wait is 0.3 s
				// and the next wave starts on the shared 0.5 s boundary; exactly on a boundary, it
				// waits a full period.
				if(bpe.synch > 0.0f)
				{
					float fsynchSeconds = bpe.synch / 1000.0f;
					float outOfSynch = fsynchSeconds - (synchTimer % fsynchSeconds);

					yield return new WaitForSeconds(outOfSynch);
				}
			}

			// A pass that waited on nothing (no waves, or no pause, rate or synch) waits a frame,
			// so the loop does not run forever within one frame.
			if(passFrame == Time.frameCount)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Above zero, the stop is scheduled by method name through Invoke after that many
	/// milliseconds; zero stops now; negative values do nothing.
	/// </summary>
	private void CheckStopAudio(int stopAudio)
	{
		if(stopAudio > 0)
		{
			Invoke("StopLoopingAudio", stopAudio / 1000.0f);
			return;
		}
		else if(stopAudio == 0)
		{
			PlayLoopingSound(false);
		}
	}

	private void StopLoopingAudio()
	{
		PlayLoopingSound(false);
	}

	/// <summary>
	/// Does nothing for non-looping sounds, and posts a start only when stopped and a stop only
	/// when started.
	/// </summary>
	private void PlayLoopingSound(bool play = true)
	{
		if(!loopingAudio)
		{
			return;
		}

		if(play)
		{
			if(!loopingAudioStarted && !string.IsNullOrEmpty(shotSound))
			{
				Fabric.EventManager.Instance.PostEvent(shotSound, this.gameObject);
				loopingAudioStarted = true;
			}
		}
		else
		{
			if(loopingAudioStarted && !string.IsNullOrEmpty(shotSound))
			{
				Fabric.EventManager.Instance.PostEvent(shotSound, EventAction.Stop, this.gameObject);
				loopingAudioStarted = false;
			}
		}
	}

	/// <summary>
	/// A non-looping sound posts an event every shot; a looping one is only started if not already
	/// running.
	/// </summary>
	private void PlayBulletSound()
	{
		if(!loopingAudio)
		{
			if(!string.IsNullOrEmpty(shotSound))
			{
				Fabric.EventManager.Instance.PostEvent(shotSound, this.gameObject);
			}
		}
		else if(!loopingAudioStarted)
		{
			PlayLoopingSound(true);
		}
	}

	/// <summary>
	/// Flags the spinner and asks the weapon to create the projectile at the given position and
	/// rotation; without a weapon, nothing is created.
	/// </summary>
	private void FireBullet(Vector3 vStartPos, Quaternion qRot)
	{
		if(weapon != null)
		{
			// There is an assumption that spinning means a bullet was fired.
			if(weaponSpinner != null)
			{
				weaponSpinner.bulletPatternFired = true;
			}

			GameObject projectile = weapon.CreateProjectile(vStartPos, qRot, 0, -1);
		}
	}

	#endregion Class functions.
}
