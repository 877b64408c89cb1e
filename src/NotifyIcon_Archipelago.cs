/*
 * Reports whether PvP star rewards can be claimed, as a badge count of 0 or 1. The real check runs
 * at most once per second, and only when the profile's card version has changed. All state is
 * static. Enable(false) clears the flag and sets the remembered version one below the current one,
 * so the first check after re-enabling recomputes.
 */
using System;

public sealed class NotifyIcon_Archipelago
{
	static bool enableCheck = true;
	static DateTime timeNextCheck = DateTime.Now;
	static bool inCheck = false;
	static bool haveRewardsToCollect = false;
	static int lastGoodCardVersion = 0;

	static readonly double updateFrequency = 1.0f;

	public static void Enable(bool enable)
	{
		enableCheck = enable;
		if (enable == false)
		{
			haveRewardsToCollect = false;
			lastGoodCardVersion = ProfileManager.CardsVersion - 1;
		}
	}

	public static void Sync()
	{
		timeNextCheck = DateTime.Now;
	}

	public static int GetNotifyCount()
	{
		bool haveRewardsToCollect = GetHasRewardsToCollect();
		return haveRewardsToCollect ? 1 : 0;
	}

	public static bool GetHasRewardsToCollect()
	{
		if (enableCheck == true && inCheck == false)
		{
			if (timeNextCheck < DateTime.Now)
			{
				inCheck = true;

				// An optimization. 
				// If we don't have new cards, then don't check for new rewards to be collected
				if (lastGoodCardVersion != ProfileManager.CardsVersion)
				{
					lastGoodCardVersion = ProfileManager.CardsVersion;

					int starCountX2 = UIIslandPvPStars.GetStarCountX2();
					haveRewardsToCollect = UIIslandPvPStars.GetCanClaimReward(starCountX2);
				}

				// Even when the version is unchanged, the next check waits a further second; Sync
				// cuts that wait short.
				timeNextCheck = DateTime.Now + TimeSpan.FromSeconds(updateFrequency);
				inCheck = false;
			}
		}

		return haveRewardsToCollect;
	}
}
