/// <summary>
/// The mission being played: which mission and stage, the island attacked and its enemy decks
/// (with the squad's own deck, "squad"). Built by MissionManager when a mission proceeds.
/// </summary>
public class MissionInstance : MetaMission
{
	public string missionUID;
	public MetaMissionData missionData;
	public MetaMissionStat missionStat;
	public MetaStageData stageData;
	public IslandCards islandCards;
	public bool isPVPMission;
	public bool isLocalBaseTestMission;
	public int bossHealth = -1;
	/// <summary>
	/// Cap on enemies per action stage: one value, or a min and max; null keeps the stage default.
	/// </summary>
	public int[] maxEnemiesPerActionStage;

	private MissionDecks missionDecks;

	public MissionInstance(string missionUID, MetaMissionData missionData, MetaMissionStat missionStat, IslandCards islandCards, MissionDecks missionDecks)
	{
		this.missionUID = missionUID;
		this.missionData = missionData;
		this.missionStat = missionStat;
		this.islandCards = islandCards;
		this.missionDecks = missionDecks;

		if (missionData != null && missionData.stages != null && missionStat != null &&
			missionStat.Stage >= 0 && missionStat.Stage < missionData.stages.Count)
		{
			stageData = missionData.stages[missionStat.Stage];
			bossHealth = stageData.bossHealth;
		}

		stageType = (missionData != null && missionData.modeType == "survival") ? MetaMissionType.Survival : MetaMissionType.Standard;
	}

	public MissionDecks MissionDecks
	{
		get { return missionDecks; }
	}

	public bool IsLocalBaseTestMission()
	{
		return isLocalBaseTestMission;
	}

	/// <summary>
	/// A raid is a cartel mission, whose boss health is shared by the cartel.
	/// </summary>
	public bool IsRaidType()
	{
		return missionData != null && missionData.IsCartel();
	}
}
