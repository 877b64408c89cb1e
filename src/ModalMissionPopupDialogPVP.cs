/*
 * Shows daily PVP star progress. It fills a description with half of dailyStarsNeeded, a countdown
 * to the next day start in server time, and five star images filled from the commodityStar card's
 * event value. Each image stands for two units, so a full or half sprite shows every unit. Update
 * redraws the stars and countdown every frame, so both stay current while the popup is open.
 */
using System;
using UnityEngine;

public class ModalMissionPopupDialogPVP : ModalMissionPopupDialog
{
	private UITextBlock uiTextBlockDescription;

	private UITextBlock uiTextBlockTime;

	private UIImage[] uiImageStars = new UIImage[5];

	private static readonly Color colourActiveStar = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);

	private static readonly Color colourInactiveStar = new Color32(0, 0, 0, 168);

	public override void DoBindings()
	{
		if (uiButtonClose == null)
		{
			base.DoBindings();
			uiTextBlockDescription = Helper.FindInChildren<UITextBlock>(this, "TextBlock: Description");
			uiTextBlockTime = Helper.FindInChildren<UITextBlock>(this, "TextBlock: Time");
			for (int i = 0; i < uiImageStars.Length; i++)
			{
				// The images are found by name, from Image:IconStar_0 to Image:IconStar_4.
				uiImageStars[i] = Helper.FindInChildren<UIImage>(this, $"Image:IconStar_{i}");
			}
		}
	}

	public override void Populate(MetaMissionData missionData, int viewStage)
	{
		base.Populate(missionData, viewStage);
		// The value is halved because each star image stands for two units of the count.
		uiTextBlockDescription.Text = TextManager.Msg("MISSIONPOPUP_PVP_Desc").Replace("<VALUE>", (MetaConstsManager.metaConsts.dailyStarsNeeded / 2).ToString());
		PopulateStars();
		AddEventHandlers();
	}

	private void PopulateStars()
	{
		int starCount = 0;
		DateTime utc = RewardManager.QuantiseToDay(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime());
		MetaCard metaCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard("commodityStar");
		// The card's value counts only if its event timestamp equals today's start in server time.
		// A count left from an earlier day reads as 0.
		if (metaCard != null && metaCard.EventTS.Time() == new ServerTime(utc).Time())
		{
			starCount = metaCard.ValueEvent;
		}
		// The countdown runs to the start of the next day in server time.
		string timeText = MenuMode_Helpers.FormatTimeShort(new ServerTime(utc.AddDays(1.0)).SpanToServer());
		// Once the count reaches dailyStarsNeeded, the text counts down to the next day's stars
		// instead of the time remaining.
		if (starCount >= MetaConstsManager.metaConsts.dailyStarsNeeded)
		{
			uiTextBlockTime.Text = TextManager.Msg("MISSIONPOPUP_PVP_TimeUntilNext").Replace("<VALUE>", timeText);
		}
		else
		{
			uiTextBlockTime.Text = TextManager.Msg("MISSIONPOPUP_PVP_TimeRemaining").Replace("<VALUE>", timeText);
		}
		int fullStars = starCount / 2;
		// A count of 7 gives 3 full stars and a half star at index 3, with index 4 inactive. A
		// count of 6 gives a full sprite at index 3 in the inactive colour.
		bool hasHalfStar = starCount % 2 > 0;
		for (int i = 0; i < uiImageStars.Length; i++)
		{
			UIImage starImage = uiImageStars[i];
			if (i < fullStars)
			{
				starImage.AtlasSprite = "Image_Star";
				starImage.VertexColour = colourActiveStar;
			}
			else if (i == fullStars)
			{
				starImage.AtlasSprite = (hasHalfStar ? "Image_StarHalf" : "Image_Star");
				starImage.VertexColour = (hasHalfStar ? colourActiveStar : colourInactiveStar);
			}
			else
			{
				starImage.AtlasSprite = "Image_Star";
				starImage.VertexColour = colourInactiveStar;
			}
		}
	}

	public override void CleanUp()
	{
		base.CleanUp();
	}

	public override void Update()
	{
		base.Update();
		PopulateStars();
	}
}
