/*
 * Groups references to shared UI elements plus fader images, each pairing a border with its
 * UIFader and a dark flag.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class UIElementContainer
{
	public UIElement uiElement_commonDialog;
	public UIElement uiElement_waitDialog;
	public UIElement uiElement_topStrip;
	public UIElement uiElement_bottomStrip;
	public UIElement uiElement_leftStrip;
	public UIElement uiElement_tutorialDialog;
	public UIElement uiElement_toolTipDialog;
	public UIElement uiElement_playerStats;
	public List<FaderImage> uiElement_faderImages = new List<FaderImage>();


	public sealed class FaderImage
	{
		public UIBorder uiBorder = null;
		public bool isDark = false;
		public UIFader fader = null;


		/// <summary>
		/// uiBorder must be non-null because GetComponent is called on it, and fader stays null if
		/// that border has no UIFader.
		/// </summary>
		public FaderImage(UIBorder uiBorder, bool isDark = false)
		{
			this.uiBorder = uiBorder;
			this.isDark = isDark;
			this.fader = this.uiBorder.GetComponent<UIFader>();
		}
	}
	
}
