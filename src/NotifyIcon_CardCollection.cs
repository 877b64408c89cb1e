/*
 * Counts collection cards that have rewards, shared through static state by every caller. The
 * count is rescanned at most once per 10 seconds, and only when ProfileManager.CardsVersion
 * differs from the last version scanned. Enable(false) stops scanning and zeroes the count.
 * Enable(true) and Sync set the stored version to one below the current one and make the next
 * check due now, so the next GetNotifyCount rescans.
 */
using System;

public sealed class NotifyIcon_CardCollection
{
	public NotifyIcon_CardCollection()
	{
	}

	static bool enableCheck = true;

	public static void Enable(bool enable)
	{
		enableCheck = enable;
		if(enable == false )
		{
			countRewardsToCollect = 0;
		}
		else
		{
			lastGoodCardVersion = ProfileManager.CardsVersion - 1;
			timeNextCheck = DateTime.Now;
		}
	}

	// update our tables to match the updated card data so
	// we don't display the notification as a result o unnotified changes
	public static void Sync()
	{
		lastGoodCardVersion = ProfileManager.CardsVersion - 1;
		timeNextCheck = DateTime.Now;
	}

	static DateTime timeNextCheck = DateTime.Now;
	static bool inCheck = false;
	static int countRewardsToCollect = 0;
	static int lastGoodCardVersion = 0;

	static readonly double updateFrequency = 10.0;
	
	public static int GetNotifyCount()
	{
		// The inCheck flag stops a re-entrant call from starting a second scan.
		if (enableCheck && !inCheck && timeNextCheck < DateTime.Now) {

						inCheck = true;

						if (lastGoodCardVersion != ProfileManager.CardsVersion) {
								lastGoodCardVersion = ProfileManager.CardsVersion;
								countRewardsToCollect = 0;
								MetaCard[] cards = MonoSingletonAuto<ProfileManager>.Instance.CollectionCards ();
								if (cards != null) {
										foreach (MetaCard c in cards) {
												// Cards whose Rewards is null or empty are not
												// counted. For example, reward arrays of lengths 2,
												// 0 and 1 give a count of 2.
												if (c.Rewards != null && c.Rewards.Length > 0) {
														countRewardsToCollect++;
												}
										}
								}
						}

						// The next check is scheduled 10 seconds ahead even when no rescan took
						// place.
						TimeSpan ts = TimeSpan.FromSeconds (updateFrequency);

						timeNextCheck = DateTime.Now + ts;

						inCheck = false;
				} 

		return countRewardsToCollect;
	}
}
