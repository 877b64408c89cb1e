/*
 * Shows a commodity cost: the amount label turns red when the profile holds less than the amount,
 * and the icon sprite is set to the commodity name. Set parses text and assigns through the
 * Commodity setter, which stores the value and refreshes the widgets.
 */
using UnityEngine;

public class UICommodityAmount : MonoBehaviour
{
	CommodityAmount commodity;
	UITextBlock textBlockAmount;
	UIImage imageCurrency;

	void Awake()
	{
		textBlockAmount = Helper.FindInChildren<UITextBlock>(gameObject, "TextBlock:Amount");
		imageCurrency = Helper.FindInChildren<UIImage>(gameObject, "Image:Currency");
	}

	void Refresh()
	{
		if (textBlockAmount)
		{
			Color color = Color.white;
			if (MonoSingletonAuto<ProfileManager>.Instance.Commodity(commodity.Commodity) < commodity.Amount)
			   {
				color = new Color32(244, 90, 90, 255);
			}

			textBlockAmount.Text = string.Format("{0:n0}", commodity.Amount);
			textBlockAmount.FontColour = color;
		}

		if(imageCurrency)
		{
			imageCurrency.AtlasSprite = commodity.Commodity;
		}
	}

	public CommodityAmount Commodity
	{
		set
		{
			commodity = value;
			Refresh();
		}
	}

	public void Set(string rawCommodity)
	{
		// "commodityGem:25" gives name and amount 25; any other part count or a non-integer amount
		// returns leaving the display unchanged.
		string[] parts = rawCommodity.Split(new char[] {':'});

		if (parts.Length != 2)
		{
			return;
		}

		int amount = 0;
		if (!int.TryParse(parts[1], out amount))
		{
			return;
		}

		CommodityAmount commodity = new CommodityAmount(parts[0], amount);
		Commodity = commodity;
	}
}
