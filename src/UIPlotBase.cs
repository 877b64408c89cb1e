/*
 * Base behaviour for clickable plots on the archipelago map. Bind creates a disabled instance of
 * the plot's button prefab under this object, and LateUpdate switches it on while the plot is
 * active. UpdateRotationScale builds the scale, height and yaw of that instance from the base,
 * perspective and parent factors, which the click, release and leave handlers change.
 * PlayEffectCollect spawns a resource particle effect that flies toward the matching currency
 * icon, plus a rising amount text. Update then keeps both pinned to the plot's screen position and
 * destroys the whole plot once the effect root is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPlotBase : MonoBehaviour
{
	protected GameObject prefabGO;

	protected GameObject effectRoot;

	protected GameObject goEffect;

	protected GameObject goEffectText;

	private UITextBlock textBlockCollectionAmount;

	public string plotTypeString = string.Empty;

	public int plotIndex = 99999;

	protected float buttonBaseHeight = 0.7f;

	protected float buttonBaseScale = 1f;

	protected float buttonPerspectiveScale = 1f;

	protected float buttonPerspectiveRotation;

	protected float buttonParentAdjustScale = 1f;

	private GridLocation gridLocation = new GridLocation(0, 0);

	protected string missionUID = string.Empty;

	private string plotTheme = string.Empty;

	protected UIRoot uiRoot;

	private bool playingEffect;

	/// <summary>
	/// Rise speed of the amount text, in offset units per second.
	/// </summary>
	private static float collectionAmountTimeScaler = 120f;

	/// <summary>
	/// Offset at which the rise ends. It is negative because the offset goes down. At 120 per
	/// second the rise takes about 1.67 s.
	/// </summary>
	private static float collectionAmountMaxDistance = -200f;

	private static Color collectionAmountColourGold = new Color32(254, 180, 19, byte.MaxValue);

	/// <summary>
	/// Instantiates the prefab only once; a later Bind keeps the existing instance. The PrefabLink
	/// Awake calls are made by hand because Unity does not run Awake on objects that start
	/// inactive.
	/// </summary>
	public virtual void Bind(ArchGrid grid, GameObject prefab)
	{
		if (prefab != null && prefabGO == null)
		{
			prefabGO = Helper.InstantiateDisabled(prefab);
			Helper.SetParentLocal(prefabGO, base.transform);
			ZALVATIA.PrefabLink[] prefabLinks = prefabGO.GetComponentsInChildren<ZALVATIA.PrefabLink>(true);
			foreach (ZALVATIA.PrefabLink prefabLink in prefabLinks)
			{
				prefabLink.Awake();
			}
		}
		buttonBaseScale = 1f;
		// Cancels this object's own x scale, so the prefab's size depends only on the base and
		// perspective factors. For example, a local scale of 2 gives 0.5.
		buttonParentAdjustScale = 1f / base.transform.localScale.x;
		uiRoot = Helper.FindInChildren<UIRoot>(this, "Root");
	}

	public virtual void Bind(ArchGrid grid)
	{
	}

	public virtual void Destroy()
	{
		UnityEngine.Object.Destroy(prefabGO);
	}

	public virtual void SetButtonPerspectiveRotation(float rotation)
	{
		buttonPerspectiveRotation = rotation;
	}

	public virtual void SetButtonPerspectiveScale(float scale)
	{
		buttonPerspectiveScale = scale;
	}

	public virtual void SetButtonBaseScale(float scale)
	{
		buttonBaseScale = scale;
	}

	public virtual void SetMissionUID(string missionUID, int previousStage)
	{
		this.missionUID = missionUID;
	}

	public string MissionUID()
	{
		return missionUID;
	}

	public UIRoot GetUIRoot()
	{
		return uiRoot;
	}

	public virtual void ClearMissionUID()
	{
	}

	public virtual void UpdateRotationScale()
	{
		if (prefabGO != null)
		{
			// For example, pressing sets the base to 0.9; with perspective 1 and parent adjust 0.5
			// the scale is 0.45. With the default base height of 0.7 and a perspective of 0.02,
			// the height is 0.7 − 0.7 = 0.
			float scale = buttonBaseScale * buttonPerspectiveScale * buttonParentAdjustScale;
			prefabGO.transform.localScale = new Vector3(scale, scale, scale);
			Vector3 localPosition = prefabGO.transform.localPosition;
			localPosition.y = buttonBaseHeight - buttonPerspectiveScale * 35f;
			prefabGO.transform.localPosition = localPosition;
			Vector3 eulerAngles = prefabGO.transform.eulerAngles;
			eulerAngles.y = buttonPerspectiveRotation;
			prefabGO.transform.eulerAngles = eulerAngles;
		}
	}

	/// <summary>
	/// Runs every frame, so the disabled instance from Bind appears after the first frame in which
	/// the plot is active.
	/// </summary>
	public void LateUpdate()
	{
		if (base.gameObject.activeSelf && prefabGO != null)
		{
			prefabGO.SetActive(true);
		}
	}

	public virtual void OnClick()
	{
		MonoSingletonAuto<ThemeManager>.Instance.SelectTheme(PlotTheme());
		buttonBaseScale = 0.9f;
		UpdateRotationScale();
	}

	public virtual void OnRelease()
	{
		buttonBaseScale = 1f;
		UpdateRotationScale();
	}

	public virtual void OnLeave()
	{
		buttonBaseScale = 1f;
		UpdateRotationScale();
	}

	public virtual void Update()
	{
		if (playingEffect && goEffect != null)
		{
			// An empty effect root means every spawned effect has finished or was removed, for
			// example by KillPlayingEffects. At that point the whole plot object is destroyed, not
			// just the effect.
			if (effectRoot.transform.childCount == 0)
			{
				playingEffect = false;
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			Camera map3DCamera = MenuController.GetMap3DCamera();
			Vector3 position = map3DCamera.WorldToScreenPoint(effectRoot.transform.position);
			// Shifts the screen-space y down by the screen height. For example, a projected y of
			// 800 on a 1080-pixel screen becomes −280.
			position.y = -Screen.height + position.y;
			if (goEffect != null)
			{
				goEffect.transform.position = position;
			}
			if (goEffectText != null)
			{
				goEffectText.transform.position = position;
				// Because the text only animates inside the playingEffect branch, it rises only
				// when PlayEffect actually started a particle effect.
				textBlockCollectionAmount.Offset = new Vector2(0f, textBlockCollectionAmount.Offset.y - Time.deltaTime * collectionAmountTimeScaler);
				float riseFraction = textBlockCollectionAmount.Offset.y / collectionAmountMaxDistance;
				// Fully opaque for the first half of the rise, then fades linearly; at riseFraction 0.75
				// the alpha is 0.5.
				float alpha = ((!(riseFraction > 0.5f)) ? 1f : (1f - (riseFraction - 0.5f) * 2f));
				textBlockCollectionAmount.FontColour = new Color(textBlockCollectionAmount.FontColour.r, textBlockCollectionAmount.FontColour.g, textBlockCollectionAmount.FontColour.b, alpha);
				// Once the rise is complete, the text is collapsed and its offset reset, so the
				// same text object can be shown again.
				if (riseFraction >= 1f)
				{
					textBlockCollectionAmount.Visibility = UIElement.VisibilityType.Collapsed;
					textBlockCollectionAmount.Offset = Vector2.zero;
				}
			}
		}
	}

	/// <summary>
	/// Does nothing when either the prefab or the effect root is missing. When an attractor target
	/// is given, the effect's attractors (on the effect root object and its children) pull their
	/// particles toward it.
	/// </summary>
	private void PlayEffect(GameObject goPrefab, GameObject goAttractorTarget)
	{
		if (goPrefab != null && effectRoot != null)
		{
			goEffect = ZALVATIA.SceneManager.ObjectPools.Instantiate(goPrefab);
			if (goEffect != null)
			{
				Camera map3DCamera = MenuController.GetMap3DCamera();
				Vector3 position = map3DCamera.WorldToScreenPoint(effectRoot.transform.position);
				position.y = -Screen.height + position.y;
				Helper.SetParentLocal(goEffect, effectRoot.transform);
				goEffect.transform.position = position;
				goEffect.transform.localEulerAngles = Vector3.zero;
				goEffect.transform.localScale = Vector3.one;
				Helper.SetLayer(goEffect, 13, true);
				playingEffect = true;
				if (goAttractorTarget != null)
				{
					ParticlePositionAttractor attractor = goEffect.GetComponent<ParticlePositionAttractor>();
					if (attractor != null)
					{
						attractor.Target = goAttractorTarget;
					}
					ParticlePositionAttractor[] childAttractors = goEffect.GetComponentsInChildren<ParticlePositionAttractor>();
					foreach (ParticlePositionAttractor particlePositionAttractor in childAttractors)
					{
						particlePositionAttractor.Target = goAttractorTarget;
					}
				}
			}
		}
	}

	/// <summary>
	/// Amounts of zero or less show nothing. The first commodity entry that matches picks the HD or
	/// SD effect for the current UI definition. The amount text is spawned even when no entry
	/// matches, so effectRoot must have been set by the subclass.
	/// </summary>
	public void PlayEffectCollect(int amount, string commodity, UIElement attractorElement)
	{
		if (amount <= 0)
		{
			return;
		}
		List<CommodityEffectInfo> commodityEffects = MonoSingleton<UIGame>.Instance.commodityEffects;
		if (commodityEffects != null)
		{
			for (int i = 0; i < commodityEffects.Count; i++)
			{
				if (commodityEffects[i].commodity == commodity)
				{
					PlayEffect((UIManager.Definition == UIDefinition.HD) ? commodityEffects[i].effectHD : commodityEffects[i].effectSD, attractorElement.gameObject);
					break;
				}
			}
		}
		goEffectText = ZALVATIA.SceneManager.ObjectPools.Instantiate(MonoSingleton<MenuController>.Instance.uiPrefabs.prefabPlotEffectText);
		Camera map3DCamera = MenuController.GetMap3DCamera();
		Vector3 position = map3DCamera.WorldToScreenPoint(effectRoot.transform.position);
		position.y = -Screen.height + position.y;
		Helper.SetParentLocal(goEffectText, effectRoot.transform);
		goEffectText.transform.position = position;
		goEffectText.transform.localEulerAngles = Vector3.zero;
		goEffectText.transform.localScale = Vector3.one;
		Helper.SetLayer(goEffectText, 13, true);
		textBlockCollectionAmount = Helper.FindInChildren<UITextBlock>(goEffectText, "TextBlock:CollectionAmount");
		textBlockCollectionAmount.Text = amount.ToString();
		textBlockCollectionAmount.FontColour = collectionAmountColourGold;
		textBlockCollectionAmount.Offset = Vector2.zero;
		textBlockCollectionAmount.Visibility = UIElement.VisibilityType.Visible;
	}

	public void PlayEffectCollect(int amount, string commodity)
	{
		// Finds the currency icon named after the commodity inside the player stats panel; it
		// becomes the target the particles fly toward.
		UIElement playerStatsElement = MonoSingleton<MenuController>.Instance.uiCommonElements.uiElement_playerStats;
		UIElement currencyElement = Helper.FindInChildren<UIGrid>(playerStatsElement, "PF_Currency:" + commodity);
		UIImage attractorElement = Helper.FindInChildren<UIImage>(currencyElement, "Image:Icon");
		// Only these four commodities have a collect sound. The sound is posted before the amount
		// check in the other overload, so it plays even for amounts of zero or less.
		switch (commodity)
		{
		case "commodityGem":
			Fabric.EventManager.Instance.PostEvent("Hud/Resource/Collect_Gems");
			break;
		case "commodityGold":
			Fabric.EventManager.Instance.PostEvent("Hud/Resource/Collect_Gold");
			break;
		case "commodityOil":
			Fabric.EventManager.Instance.PostEvent("Hud/Resource/Collect_Oil");
			break;
		case "commodityElixir":
			Fabric.EventManager.Instance.PostEvent("Hud/Resource/Collect_Elixir");
			break;
		}
		PlayEffectCollect(amount, commodity, attractorElement);
	}

	public void KillPlayingEffects()
	{
		Helper.DestroyAllChildren(effectRoot);
	}

	public void SetPlotTheme(string theme)
	{
		plotTheme = theme;
	}

	/// <summary>
	/// Runs the stored theme through the theme manager on every call, so OnClick always selects a
	/// theme the manager has accepted.
	/// </summary>
	public string PlotTheme()
	{
		return MonoSingletonAuto<ThemeManager>.Instance.ValidateTheme(plotTheme);
	}
}
