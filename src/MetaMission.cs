/// <summary>
/// Base of a running mission (MissionInstance): the kind of stage being played and, in a survival
/// stage, how far the cash rewards have progressed.
/// </summary>
public class MetaMission
{
	public MetaMissionType	stageType;
	public int				cashProgression;

	/// <summary>
	/// Moves the survival cash rewards on one step; CoverPoint calls it as each point is cleared.
	/// </summary>
	public virtual void AdvanceCashProgression()
	{
		cashProgression++;
	}
}
