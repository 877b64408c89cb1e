/*
 * Exposes two timed reward slots: index 0 holds the initial reward and index 1 the constant
 * reward. Each query reads the slot's reward index and finish time fresh from ProfileManager.
 * LoadData fills the reward table asynchronously, and validity and availability checks gate
 * claiming. After each refresh, UpdateNotifications replaces the pending notifications with one
 * per valid slot, timed to that slot's remaining wait.
 */
using System;
using System.Collections.Generic;
using static ZALVATIAJson;

public class ConstantRewardData
{
	public int duration = 0;
	public string[] rewards = null;
	public string text = null;
}

public class ConstantRewardManager : MonoSingletonAuto<ConstantRewardManager>
{
	List <ConstantRewardData> constantRewardData;
	/// <summary>
	/// These buffers are reused: ActiveConstantRewards and ActiveConstantRewardFinishTimes return
	/// the same arrays each time, so a reference a caller holds is overwritten by the next call.
	/// </summary>
	int[] activeConstantRewards = new int[2];
	DateTime[] activeConstantRewardFinishTimes = new DateTime[2];

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("ConstantRewards.JSON",		(data) =>
		{
			constantRewardData = ZALVATIAJson.ToObject<List<ConstantRewardData>>(data, JsonLib.UnityJson);
		}
		);
	}

	public new void Awake()
	{}

	public int[] ActiveConstantRewards()
	{
		activeConstantRewards[0] = MonoSingletonAuto<ProfileManager>.Instance.InitialRewardIndex();
		activeConstantRewards[1] = MonoSingletonAuto<ProfileManager>.Instance.ConstantRewardIndex();
		
		return activeConstantRewards;
	}

	public DateTime[] ActiveConstantRewardFinishTimes()
	{
		activeConstantRewardFinishTimes[0] = MonoSingletonAuto<ProfileManager>.Instance.InitialRewardTime().Time();
		activeConstantRewardFinishTimes[1] = MonoSingletonAuto<ProfileManager>.Instance.ConstantRewardTime().Time();

		return activeConstantRewardFinishTimes;
	}

	/// <summary>
	/// An unavailable slot answers false at once; otherwise ProfileManager's server request
	/// decides, and its flag is passed on to del.
	/// </summary>
	public void ClaimActiveReward(int rewardSlot, Action<bool> del)
	{
		if (!RewardAvailable(rewardSlot))
		{
			del(false);
			return;
		}

		int[] rewards = ActiveConstantRewards();
		int reward = rewards[rewardSlot];
		ConstantRewardData rewardData = constantRewardData[reward];

		MonoSingletonAuto<ProfileManager>.Instance.RequestConstantReward(rewardSlot, (error) =>
		{
			del(error);
		});
	}

	public bool CanShowRewards()
	{
		return MonoSingletonAuto<ProfileManager>.Instance.EvaluateExpressionBool(MetaConstsManager.metaConsts.constantRewardsVisibilityCriteria);
	}

	public bool RewardValid(int rewardSlot)
	{
		if (!MetaConstsManager.metaConsts.constantRewardsActive)
		{
			return false;
		}

		int[] rewards = ActiveConstantRewards();
		int reward = rewards[rewardSlot];
		if (reward == -1)
		{
			return false;
		}
		
		// Only slot 1 is bounds-checked against the loaded table, so LoadData must have delivered
		// the table before this check runs.
		if ((rewardSlot == 1) && (reward >= constantRewardData.Count))
		{
			return false;
		}

		return true;
	}

	public bool RewardAvailable(int rewardSlot)
	{
		if (!MetaConstsManager.metaConsts.constantRewardsActive)
		{
			return false;
		}

		int[] rewards = ActiveConstantRewards();
		int reward = rewards[rewardSlot];
		if (reward == -1)
		{
			return false;
		}

		if ((rewardSlot == 1) && (reward >= constantRewardData.Count))
		{
			return false;
		}
		
		ServerTime finishTime = new ServerTime(ActiveConstantRewardFinishTimes()[rewardSlot]);
		// A finish time that is still in the future means the reward is still waiting.
		if (finishTime.IsInTheFuture())
		{
			return false;
		}
		
		return true;
	}

	public TimeSpan GetRewardTimeRemaining(int rewardSlot)
	{
		DateTime finishTime = ActiveConstantRewardFinishTimes()[rewardSlot];
		DateTime currentTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();

		TimeSpan diff = finishTime.Subtract(currentTime);
		
		// The result is rebuilt from the Hours, Minutes and Seconds parts only, so whole days are
		// not carried over. Any negative part, as when the finish time has passed, gives zero; for
		// example, 30 seconds overdue gives Seconds of -30 and returns zero.
		if (diff.Hours < 0 || diff.Minutes < 0 || diff.Seconds < 0)
		{
			return new TimeSpan(0, 0, 0 );
		}
		
		return new TimeSpan(diff.Hours, diff.Minutes, diff.Seconds);
	}

	public void NextReward(int rewardSlot, Action<bool> del)
	{
		ActiveConstantRewards();
		ActiveConstantRewardFinishTimes();
		UpdateNotifications();
		del(false);
	}

	public void SyncRewards()
	{
		ActiveConstantRewards();
		ActiveConstantRewardFinishTimes();

		UpdateNotifications();
	}

	void UpdateNotifications()
	{
		ConstantRewardNotificationTask.RemovePendingRewards();

		// Slots that fail RewardValid get no notification.
		for (int i = 0; i < ActiveConstantRewards().Length; i++)
		{
			if(!RewardValid(i))
			{
				continue;
			}

			double seconds = GetRewardTimeRemaining (i).TotalSeconds;

			ConstantRewardNotificationTask.AddFutureReward(i, seconds);
		}
	}
}
