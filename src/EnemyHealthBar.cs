/*
 * Pooled world-space bar that shows a character's health fraction and an optional shield
 * animation. Init sets the starting fraction and transform, ShowHealth turns display on and picks
 * an element colour, and callers then write targetHealth. Each LateUpdate eases the shown value
 * toward the target and keeps the bar visible on a countdown after damage. While visible, it
 * places the bar above the character through the HUD positioner and writes _Health to the
 * materials. After DetachFromEnemy, it returns the object to the pool once the countdown ends.
 */
using UnityEngine;
using ZALVATIA;

public class EnemyHealthBar: MonoBehaviour, IPoolRecycleable
{
	private CharController character;

	private ZALVATIA.TimelineController shieldController;

	private HUD_3DHUDWorldPositioner positioner;

	private float currHealth;

	private float healthTweenSpeed;

	private float currMaterialValue;

	private float healthBarTimer;

	private bool showShield;

	private bool showHealth;

	private Vector3 rootOffset;

	private Color elementColor;

	void IPoolRecycleable.PoolObject_Warmup()
	{
	}

	/// <summary>
	/// Clearing rootOffset on reuse makes LateUpdate measure the head offset again for the next
	/// character.
	/// </summary>
	void IPoolRecycleable.PoolObject_Start()
	{
		rootOffset = Vector3.zero;
		Start();
	}

	void IPoolRecycleable.PoolObject_OnDestroy()
	{
	}
	
	/// <summary>
	/// Health fraction written by callers; Init computes it as health divided by max health.
	/// </summary>
	public float targetHealth
	{
		private get;
		set;
	}

	public void Init(Health h, CharController c)
	{
		showHealth = false;
		character = c;
		// A max health of zero or less would give a meaningless fraction, so the bar starts empty
		// instead.
		if (h.MaxHealth > 0f)
		{
			currHealth = h.health / h.MaxHealth;
			targetHealth = h.health / h.MaxHealth;
		}
		else
		{
			currHealth = 0f;
			targetHealth = 0f;
		}
		gameObject.transform.localPosition = new Vector3(0.65f, 2f, 0f);
		gameObject.transform.localScale = new Vector3(0.13f, 0.13f, 0.13f);
		gameObject.transform.rotation = Quaternion.identity;
		healthTweenSpeed = 2f;
		healthBarTimer = 0f;
		if (shieldController)
		{
			shieldController.PlayRange("blank", false);
		}
	}

	public void SetBarColour()
	{
		// Black means no element, and LateUpdate then leaves _BarColor unchanged.
		elementColor = Color.black;
		if (character != null && character.damageHandlerRef != null)
		{
			switch (character.damageHandlerRef.GetDamageElement())
			{
			case DamageHandlerBase.DamageElement.BLUE:
				elementColor = Color.blue;
				break;
			case DamageHandlerBase.DamageElement.RED:
				elementColor = Color.red;
				break;
			case DamageHandlerBase.DamageElement.GREEN:
				elementColor = Color.green;
				break;
			case DamageHandlerBase.DamageElement.PURPLE:
				elementColor = new Color(0.75f, 0f, 0.75f);
				break;
			case DamageHandlerBase.DamageElement.YELLOW:
				elementColor = Color.yellow;
				break;
			}
		}
	}

	public void ShowHealth()
	{
		showHealth = true;
		SetBarColour();
	}

	private void Start()
	{
		showShield = false;
		shieldController = GetComponent<ZALVATIA.TimelineController>();
		positioner = GetComponent<HUD_3DHUDWorldPositioner>();
		if ((bool)positioner)
		{
			positioner.forcedUpdate_InitialiseLayout = false;
			positioner.forcedUpdate_UpdateAnchors = false;
			// In manual mode, LateUpdate supplies the world target and forces an update on each
			// frame the bar is visible.
			positioner.manualUpdate = true;
		}
		// This sentinel guarantees the first LateUpdate writes the material value.
		currMaterialValue = -999f;
	}

	public void DetachFromEnemy()
	{
		// With no character the bar stops following and is returned to the pool once
		// healthBarTimer runs out.
		character = null;
		rootOffset = Vector3.zero;
		positioner.worldTargetAdjust = Vector3.zero;
		positioner.screenPosAdjust = Vector3.zero;
	}

	private void LateUpdate()
	{
		if (targetHealth != currHealth)
		{
			// At speed 2 per second, a drop from 1.0 to 0.4 takes 0.3 s; while animating below
			// 0.999 the timer is reset to 1.5 s each frame, and at zero to 0.25 s.
			currHealth = Mathf.MoveTowards(currHealth, targetHealth, healthTweenSpeed * Time.deltaTime);
			if (targetHealth < 0.999f)
			{
				healthBarTimer = 1.5f;
			}
			if (targetHealth <= 0f && currHealth <= 0f)
			{
				healthBarTimer = 0.25f;
			}
		}
		if ((bool)positioner && healthBarTimer > 0f)
		{
			base.transform.rotation = Quaternion.identity;
			if (character != null)
			{
				Vector3 barPosition = character.transform.position + Vector3.up * 1.5f;
				// A zero offset means not yet measured; the head offset is measured once and then
				// reused.
				if (rootOffset == Vector3.zero)
				{
					if ((bool)character.GetHead())
					{
						barPosition = character.GetHeadPos();
					}
					rootOffset = barPosition - character.transform.position;
				}
				else
				{
					barPosition = rootOffset + character.transform.position;
				}
				Camera mainCamera = CameraManager.GetMainCamera();
				if (mainCamera != null)
				{
					// Lifting 0.5 along the camera's up axis keeps the bar above the head on
					// screen.
					barPosition += mainCamera.transform.up * 0.5f;
				}
				else
				{
					barPosition += Vector3.up * 0.5f;
				}
				positioner.SetWorldTargetPositionAndUpdate(barPosition, true);
				positioner.ForcedUpdate();
			}
		}
		// A living character shows at least 0.05, so a sliver stays visible: 0.02 becomes 0.05 and
		// 1.0 becomes 0.999, while zero health sends -0.1.
		float materialValue = Mathf.Min(currHealth, 0.999f);
		if (currHealth > 0f)
		{
			materialValue = Mathf.Max(0.05f, materialValue);
		}
		else if (materialValue <= 0f)
		{
			materialValue = -0.1f;
		}
		// Materials are written only when the clamped value changes.
		if (materialValue != currMaterialValue)
		{
			Material[] materials = base.gameObject.GetComponent<Renderer>().materials;
			foreach (Material material in materials)
			{
				material.SetFloat("_Health", materialValue);
				if (elementColor != Color.black)
				{
					material.SetColor("_BarColor", elementColor);
				}
			}
			currMaterialValue = materialValue;
		}
		if (healthBarTimer > 0f)
		{
			healthBarTimer -= Time.deltaTime;
		}
		MeshRenderer[] meshRenderers = base.gameObject.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer meshRenderer in meshRenderers)
		{
			// The bar is visible only while the timer runs and after ShowHealth has been called.
			meshRenderer.enabled = healthBarTimer > 0f && showHealth;
		}
		// The object returns to the pool only once it is detached and the timer has expired.
		if (healthBarTimer <= 0f && character == null)
		{
			ZALVATIA.SceneManager.ObjectPools.Destroy(gameObject);
		}
	}

	/// <summary>
	/// Plays the controller's "flash" range; without a TimelineController on the object it only
	/// sets the flag.
	/// </summary>
	public void FlashShield()
	{
		showShield = true;
		if ((bool)shieldController)
		{
			shieldController.PlayRange("flash", false);
		}
	}

	public void ShowShield()
	{
		showShield = true;
		if ((bool)shieldController)
		{
			shieldController.PlayRange("idle", false);
		}
		if ((bool)positioner)
		{
			positioner.ForcedUpdate();
		}
	}
}
