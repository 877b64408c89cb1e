/*
 * Static helpers that decide whether the player can join a cartel and refresh cartel data from the
 * server. The three CanJoinCartel overloads compare a hero level, taken from the current hero
 * card, total XP or a card array, with the configured minimum. The coroutines request cartel data
 * and then member data one after the other, and OnCartelChanged runs that refresh behind a wait
 * dialog before calling its callback.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;

public static class CartelHelpers
{
	public static bool CanJoinCartel()
	{
		var hc = HeroCardDefinition.GetHeroCardDefinition();
		if (hc != null)
			return (hc.level >= MetaConstsManager.metaConsts.cartelMinHeroLevel);

		return false;
	}

	public static bool CanJoinCartel(int totalXP)
	{
		int playerLevel = MenuMode_Helpers.GetXPProgressAsLevel(totalXP);
		return (playerLevel >= MetaConstsManager.metaConsts.cartelMinHeroLevel);
	}

	/// <summary>
	/// Only the first hero-typed card is checked, so an array with no hero card or a card with no
	/// matching definition gives false.
	/// </summary>
	public static bool CanJoinCartel(MetaCard[] cards)
	{
		var heroCards = from x in cards where x.Type() == ProfileManager.HeroCardType select x;
		var heroCardArray = heroCards.Select( x => x ).ToArray();

		if(heroCardArray.Length > 0)
		{
			var hcVariant = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(heroCardArray[0].FID);
			if(hcVariant != null)
			{
				return (hcVariant.level >= MetaConstsManager.metaConsts.cartelMinHeroLevel);
			}
		}

		return false;
	}

	public static bool GetIsPlayerCartelValid()
	{
		Profile profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();
		return (profile != null && profile.CartelUID != null && profile.CartelUID.Valid());
	}

	public static bool CheckCartelJoinCriteria(int trophies, MetaCartel cartel)
	{
		return (trophies >= cartel.MinTrophies);
	}

	/// <summary>
	/// Sorts by Access, then MinTrophies ascending, then member count descending because the last
	/// comparison is negated: with equal access and trophies, 30 members sorts before 12.
	/// </summary>
	public static int Compare(MetaCartel x, MetaCartel y)
	{
		int comparison = x.Access.CompareTo(y.Access);
		if (comparison != 0) return comparison;

		comparison = x.MinTrophies.CompareTo(y.MinTrophies);
		if (comparison != 0) return comparison;

		return -x.NumMembers.CompareTo(y.NumMembers);
	}

	/// <summary>
	/// Each wait loop polls once a frame until its callback sets responseComplete. An error goes to
	/// ServerErrorHandler but does not stop the member request.
	/// </summary>
	public static IEnumerator RequestCartelData_Async()
	{
		bool responseComplete = false;
		bool responseError = false;

		if (!GetIsPlayerCartelValid())
			yield break;

		MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID, 
			delegate(bool error)
			{
				responseComplete = true;
				responseError = error;
			});

		while (!responseComplete)
			yield return null;

		if(responseError) ServerErrorHandler.ProcessServerError();

		// Resetting the flags keeps the second wait loop from ending at once on the first
		// response.
		responseComplete = false;
		responseError = false;

		MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(
			delegate(bool error) 
			{ 
				responseComplete = true; 
				responseError = error; 
			});

		while (!responseComplete)
			yield return null;

		if(responseError) ServerErrorHandler.ProcessServerError();
	}

	/// <summary>
	/// Calls del(false) when there is no valid cartel or both requests succeed, and del(true) on
	/// the first failed request, which skips the rest.
	/// </summary>
	public static IEnumerator RequestCartelData_Async(ServerDataManager.ServerResponseDel del)
	{
		bool responseComplete = false;
		bool responseError = false;

		if(!GetIsPlayerCartelValid())
		{
			del(false);
			yield break;
		}

		MonoSingletonAuto<ProfileManager>.Instance.RequestCartelData(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID, 
			delegate(bool error)
			{
				responseComplete = true;
				responseError = error;
			});

		while (!responseComplete)
			yield return null;

		if(responseError)
		{
			del(true);
			yield break;
		}

		responseComplete = false;
		responseError = false;

		MonoSingletonAuto<ProfileManager>.Instance.RequestCartelMember(
			delegate(bool error) 
			{ 
				responseComplete = true; 
				responseError = error; 
			});

		while (!responseComplete)
			yield return null;

		if(responseError)
		{
			del(true);
			yield break;
		}

		del(false);
	}

	public static void OnCartelChanged(Action callback)
	{
		MonoSingletonAuto<IslandManager>.Instance.ReleaseUIIsland();

		MenuController.Instance.StartCoroutine(RefreshDataOnCartelChange_Async(callback));
	}

	static IEnumerator RefreshDataOnCartelChange_Async(Action callback)
	{
		UIHelper.ShowServerWaitDialog(-1f);

		// Yielding the nested coroutine keeps the dialog up until both requests finish.
		yield return MenuController.Instance.StartCoroutine(RequestCartelData_Async());

		UIHelper.DismissServerWaitDialog();

		if(callback != null)
			callback();
	}
}
