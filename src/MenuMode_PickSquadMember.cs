using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The squad member screen used to pick a new squad member from the meta constants' onboarding
/// selection: each candidate is shown as a squad member is (character, rank, stats against the
/// onboarding maxima) from the pick camera, the previous and next buttons of the pick carousel move
/// between candidates, and the level-up button picks the one shown.
/// </summary>
public sealed class MenuMode_PickSquadMember : MenuMode_SquadMember
{
	private static int candidateIndex;

	private GameObject goCarousel;

	private XUIButton buttonPrevious = new XUIButton();

	private XUIButton buttonNext = new XUIButton();

	private UITextBlock uiTextBlockCandidate;

	private bool picking;

	private static string[] Candidates()
	{
		string[] candidates = MetaConstsManager.metaConsts.onboardingSquadSelection;
		return candidates ?? new string[0];
	}

	/// <summary>
	/// The candidate shown is held as the screen's pending card, so the squad member screen shows
	/// it as it would an owned card.
	/// </summary>
	public override void Begin(MenuController menuController, int prevMode)
	{
		string[] candidates = Candidates();
		candidateIndex = (candidates.Length > 0) ? ((candidateIndex % candidates.Length) + candidates.Length) % candidates.Length : 0;
		pendingSquadCard = (candidates.Length > 0) ? MonoSingletonAuto<CardDefinitionManager>.Instance.DummyCardFromFriendlyID(candidates[candidateIndex]) : null;
		picking = false;
		base.Begin(menuController, prevMode);
		BindCarousel();
		ShowCandidate();
	}

	private void BindCarousel()
	{
		if (goCarousel == null)
		{
			GameObject prefab = MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPickSquadCarousel;
			UIElement parent = Helper.FindInChildren<UIElement>(MenuController.GetSceneRootNode(MenuMode_SquadMember.modeScene), "Grid: PickSquad");
			if (prefab == null || parent == null)
			{
				return;
			}
			goCarousel = UnityEngine.Object.Instantiate(prefab);
			parent.AddChild(goCarousel.GetComponent<UIElement>());
			Helper.SetLayer(goCarousel, parent.gameObject.layer, true);
			goCarousel.transform.localScale = Vector3.one;
			buttonPrevious.Bind(Helper.FindInChildren<UIButton>(goCarousel, "Button: Previous"), OnClickPrevious);
			buttonNext.Bind(Helper.FindInChildren<UIButton>(goCarousel, "Button: Next"), OnClickNext);
			uiTextBlockCandidate = Helper.FindInChildren<UITextBlock>(goCarousel, "TextBlock: Candidate");
		}
		goCarousel.SetActive(true);
		buttonPrevious.InstallEventHandlers();
		buttonNext.InstallEventHandlers();
	}

	private void ShowCandidate()
	{
		if (pendingSquadCard == null)
		{
			return;
		}
		MetaConsts consts = MetaConstsManager.metaConsts;
		PopulateSquadMemberDetailsFromCard(pendingSquadCard, false, true, (int)consts.onboardingPickSquadMaxHP, consts.onboardingPickSquadMaxATK);
		uiElementFavourite.Visibility = UIElement.VisibilityType.Collapsed;
		itemInfoStrip.GetPurchaseButtonLevelUp().PopulateForText(TextManager.Msg("PICKSQUAD_ButtonText_Pick"), null);
		if (uiTextBlockCandidate != null)
		{
			uiTextBlockCandidate.Text = string.Format("{0}/{1}", candidateIndex + 1, Candidates().Length);
		}
	}

	/// <summary>
	/// A new candidate needs its character spawned, so the screen begins again with it.
	/// </summary>
	private void MoveCandidate(int step)
	{
		if (picking || Candidates().Length < 2)
		{
			return;
		}
		Fabric.EventManager.Instance.PostEvent("Hud/Select");
		candidateIndex += step;
		MenuController.SetMode(MenuController.MenuModes.pickSquadCard);
	}

	private void OnClickPrevious(UIControl uiControl)
	{
		MoveCandidate(-1);
	}

	private void OnClickNext(UIControl uiControl)
	{
		MoveCandidate(1);
	}

	protected override void SetNormalCamera()
	{
		currentCameraTarget = MenuMode_SquadMember.pickSquadCameraName;
	}

	protected override bool CanFire()
	{
		return false;
	}

	/// <summary>
	/// Picks the candidate shown; the pick tutorial, when it is the active one, ends with it.
	/// </summary>
	public override void OnClickLevelUp(UIControl uiControl)
	{
		if (picking || pendingSquadCard == null)
		{
			return;
		}
		picking = true;
		string friendlyID = pendingSquadCard.FID;
		UIHelper.ShowServerWaitDialog();
		MonoSingletonAuto<ProfileManager>.Instance.RequestPickSquad(friendlyID, delegate(bool error)
		{
			UIHelper.DismissServerWaitDialog();
			picking = false;
			if (error)
			{
				ServerErrorHandler.ProcessServerError();
				return;
			}
			string tutorialID = MonoSingletonAuto<TutorialEventManager>.Instance.GetActiveTutorialID();
			if (!string.IsNullOrEmpty(tutorialID) && tutorialID.StartsWith("pickSquadCard"))
			{
				MonoSingletonAuto<TutorialEventManager>.Instance.Consume(tutorialID);
				MonoSingletonAuto<TutorialEventManager>.Instance.SetActiveTutorialID(null);
				UITutorialArrowHelpers.tutorialType = UITutorialArrowHelpers.TutorialType.None;
			}
			candidateIndex = 0;
			MenuController.TransitionToPreviousMode();
		});
	}

	public override void End(MenuController menuController, int nextMode)
	{
		pendingSquadCard = null;
		buttonPrevious.RemoveEventHandlers();
		buttonNext.RemoveEventHandlers();
		if (goCarousel != null)
		{
			goCarousel.SetActive(false);
		}
		base.End(menuController, nextMode);
	}
}
