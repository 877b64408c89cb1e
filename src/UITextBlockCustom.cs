/// <summary>
/// A text block that lives outside the screen layouts (on timelines, in the 3D scene): setting
/// RefreshText changes the text and lays it out and redraws it at once.
/// </summary>
public class UITextBlockCustom : UITextBlock
{
	public string RefreshText
	{
		get { return Text; }
		set
		{
			Text = value;
			ForceUpdate();
		}
	}
}
