using System;

/// <summary>
/// Sent with the cover point events ("OnNewCoverPoint", "OnNewCoverPointCamera",
/// "OnEndCoverPoint", "OnCoverPointComplete"): the cover point concerned.
/// </summary>
public class CoverPointEventArgs : EventArgs
{
	public CoverPoint coverPointIn;

	public CoverPointEventArgs(CoverPoint coverPoint)
	{
		coverPointIn = coverPoint;
	}
}
