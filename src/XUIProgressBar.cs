/*
 * Shows a value within a min/max range as the fill amount of a child image named Value and, if one
 * is found, as templated text in a child named ValueText. Setters only store changed values and
 * raise needsToRepaint. Nothing reaches the UI until Update runs, and Update does nothing when no
 * setter has changed anything.
 */
using UnityEngine;

public sealed class XUIProgressBar
{
	private UIElement		uiParent;
	private UIImage			uiImageValue;
	private UITextBlock 	uiTextBlockValue;

	private float 		rangeMin;
	private float 		rangeMax;
	private float		range;
	private float 		value;

	private string 	valueTextTemplate		= "<VALUE> / <MAX>";
	/// <summary>
	/// Starts true so the first Update after binding draws, provided a positive range has been set
	/// by then.
	/// </summary>
	private bool	needsToRepaint			= true;

	public XUIProgressBar()
	{}

	public void Bind( UIElement uiParent, string textTemplate = null )
	{
		this.uiParent 		= uiParent;
		uiImageValue 		= Helper.FindInChildren<UIImage>( this.uiParent, "Value" );
		uiTextBlockValue 	= Helper.FindInChildren<UITextBlock>( this.uiParent, "ValueText" );

		// A null template keeps the default; SetTextTemplate can change it later and forces a
		// repaint.
		if ( textTemplate != null )
		{
			this.valueTextTemplate = textTemplate;
		}
	}
	
	public void SetActive( bool isActive )
	{
		uiParent.gameObject.SetActive( isActive );
	}

	public void SetVisibility( UIElement.VisibilityType visibility )
	{
		uiParent.Visibility = visibility;
	}
		
	public void ShowText( bool show )
	{
		if ( uiTextBlockValue != null )
		{
			uiTextBlockValue.gameObject.SetActive( show );
		}
	}
	
	public void SetTextColour( Color color )
	{
		if ( uiTextBlockValue != null )
		{
			uiTextBlockValue.FontColour = color;
		}
	}

	public void SetTextTemplate( string textTemplate )
	{
		if ( this.valueTextTemplate != textTemplate )
		{
			this.valueTextTemplate = textTemplate;
			this.needsToRepaint = true;
		}
	}

	public void SetRange( float min, float max )
	{
		if ( this.rangeMin != min || this.rangeMax != max )
		{
			this.rangeMin 	= min;
			this.rangeMax 	= max;
			this.range 		= this.rangeMax - this.rangeMin;
			this.needsToRepaint = true;
		}
	}
	
	public void SetValue( float value )
	{
		if ( this.value != value )
		{
			this.value = value;
			this.needsToRepaint = true;
		}
	}

	public void SetValueBarColour( Color color )
	{
		if ( uiImageValue != null )
		{
			uiImageValue.VertexColour = color;
		}
	}

	public void Update()
	{
		if ( !this.needsToRepaint )
		{
			return;
		}

		// The flag is cleared before the range check, so with a zero or negative range nothing is
		// drawn until a later setter changes a value.
		this.needsToRepaint = false;

		if ( this.range <= 0.0f )
		{
			return;
		}

		float clampedValue	= Mathf.Clamp( this.value, this.rangeMin, this.rangeMax );
		// Example: with range 100 to 300, value 350 clamps to 300, giving (300-100)/200 = 1.0;
		// value 150 gives 50/200 = 0.25.
		float percentage 	= ( clampedValue - this.rangeMin ) / this.range;

		uiImageValue.FillAmount = percentage;

		if ( uiTextBlockValue != null )
		{
			// <VALUE> and <MAX> are replaced with the clamped value and rangeMax, so the default
			// template reads value over max.
			string valueText = this.valueTextTemplate.Replace( "<VALUE>", MenuMode_Helpers.FormatNumber( clampedValue ) );
			valueText = valueText.Replace( "<MAX>", MenuMode_Helpers.FormatNumber( this.rangeMax ) );
			uiTextBlockValue.Text = valueText;
		}
	}

	/// Set the progress bar text.
	public void SetText( string text )
	{
		// Text set here stays until the next Update that repaints, which overwrites it from the
		// template.
		if ( uiTextBlockValue != null )
		{
			uiTextBlockValue.Text = text;
		}
	}

};
