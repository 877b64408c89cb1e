using System.Collections.Generic;

/// <summary>
/// The client's summary of a finished mission or PvP attack, sent as JSON with the end request:
/// the mission and stage, the result (won, exit reason, damage percent and stars, time), the squad
/// used, and what was recorded in the fight (damage dealt and taken, kills, medals by element,
/// troops killed, buildings' health and ammo left by card ID, abilities used).
/// </summary>
public class MetaEndMissionData
{
	public string Hash;
	public int Stage;
	public bool Won;
	public string Reason;
	public int Damage;
	public int Stars;
	public float Time;
	public string Barracks;
	public string[] Squad;
	public int[] SquadUsed;
	public float DamageDealt;
	public float DamageTaken;
	public int SlowMo;
	public int Kills;
	public Dictionary<string, int> Medals;
	public Dictionary<string, int> TroopKills;
	public Dictionary<string, float> BuildingHealth;
	public Dictionary<string, float> BuildingAmmo;
	public string[] Abilities;
}
