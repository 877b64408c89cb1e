/*
 * Holds a character's health and raises onDeathEvent when a change takes it from above zero to
 * zero or below. Each frame it also feeds the normalised value to an optional enemy health bar.
 * The component is recycled through an object pool: PoolObject_Start drops the bar reference and
 * reruns Start, and PoolObject_OnDestroy empties and detaches the bar. After
 * RedirectToSquadController, damage goes to the squad controller's Health instead, which absorbs
 * this health into its own total.
 */
using UnityEngine;

public sealed class Health : MonoBehaviour, IPoolRecycleable
{
	public delegate void OnDeathHandler(GameObject go);
	public event OnDeathHandler onDeathEvent;
	public GameObject shieldHUDPrefab;
	private float maxHealth;
	public float healthBarScale = 1f;
	public Vector3 offset = new Vector3(0f, 2f, 0f);
	private EnemyHealthBar enemyHealthBar;
	/// <summary>
	/// The health property reads val() from hv and writes with Set(value, syncval()), so every
	/// health change goes through this object.
	/// </summary>
	private CA hv = new CA(0f, 0f);
	/// <summary>
	/// Reset to 0.1 and counted down only while dead, so WasRecentlyAlive stays true for about a
	/// tenth of a second after death.
	/// </summary>
	private float deadTimer;
	private bool dynamicMemory;
	private float dynamicAllocThreshold;
	private float dynamicAllocDelay;
	private Health redirectHealth;

	void IPoolRecycleable.PoolObject_Warmup()
	{
	}
	/// <summary>
	/// Removes every subscriber, including ones added by other components.
	/// </summary>
	public void ClearDeathEvents()
	{
		this.onDeathEvent = null;
	}

	public float MaxHealth
	{
		get
		{
			return this.maxHealth;
		}
		set
		{
			this.maxHealth = value;
		}
	}

	public EnemyHealthBar EnemyHealthBar
	{
		get
		{
			return this.enemyHealthBar;
		}
	}

	public float health
	{
		get
		{
			return this.hv.val();
		}
		set
		{
			this.hv.Set(value, this.hv.syncval());
		}
	}

	public void MakeDynamic(float threshold)
	{
		this.dynamicMemory = true;
		this.dynamicAllocThreshold = threshold;
		this.dynamicAllocDelay = 0f;
	}

	public void PoolObject_Start()
	{
		this.enemyHealthBar = null;
		this.Start();
	}

	public void PoolObject_OnDestroy()
	{
		this.ClearHealthBar();
		this.DestroyHudIcons();
	}

	public void DestroyHudIcons()
	{
		if (this.enemyHealthBar != null)
		{
			this.enemyHealthBar.DetachFromEnemy();
			this.enemyHealthBar = null;
		}
	}

	private void Start()
	{
		// Uses the current value as both health and maximum, so whatever health holds before Start
		// becomes the full-health cap.
		this.SetFullHealth(this.health, this.health);
		this.deadTimer = 0.1f;
		// Passing true includes inactive children, so every HealthActivateObject is linked to this
		// component.
		HealthActivateObject[] healthActivateObjects = base.GetComponentsInChildren<HealthActivateObject>(true);
		for (int i = 0; i < healthActivateObjects.Length; i++)
		{
			healthActivateObjects[i].AttachHealthComponent(this);
		}
	}

	public void CreateEnemyHealthBar()
	{
		if (this.enemyHealthBar == null && this.shieldHUDPrefab != null)
		{
			// If the pool returns nothing, the bar stays null and a later ShowHealthBar call can
			// try again.
			GameObject healthBarObject = ZALVATIA.SceneManager.ObjectPools.Instantiate(this.shieldHUDPrefab, ZALVATIA.SceneManager.GetPartition(PartitionID.HUD));
            if (healthBarObject == null)
            {
                return;
            }
			this.enemyHealthBar = healthBarObject.GetComponent<EnemyHealthBar>();
			if (this.enemyHealthBar)
			{
				this.enemyHealthBar.Init(this, base.transform.GetComponent<CharController>());
			}
		}
	}

	public void ShowHealthBar()
	{
		if (this.enemyHealthBar == null)
		{
			CharController charController = base.transform.GetComponent<CharController>();
			// Only characters whose controller requests a health HUD get a bar created on demand.
			if (charController != null && charController.requiresHealthHUD)
			{
				this.CreateEnemyHealthBar();
			}
		}
		if (this.enemyHealthBar != null)
		{
			this.enemyHealthBar.ShowHealth();
		}
	}

	private void Update()
	{
		if (this.IsDead())
		{
			this.deadTimer -= Time.deltaTime;
			return;
		}
		// After MakeDynamic, living time accumulates and hv is rebuilt from its current val and
		// syncval once it exceeds the threshold. With a threshold of 2, that is roughly every two
		// seconds.
		if (this.dynamicMemory)
		{
			this.dynamicAllocDelay += Time.deltaTime;
			if (this.dynamicAllocDelay > this.dynamicAllocThreshold)
			{
				this.dynamicAllocDelay = 0f;
				this.hv = new CA(this.hv.val(), this.hv.syncval());
			}
		}
		if (this.enemyHealthBar)
		{
			this.enemyHealthBar.targetHealth = this.NormalisedHealth();
		}
	}

	public float GetHealth()
	{
		return this.health;
	}

	public void IncrementHealth(float amountInc)
	{
		float newHealth = this.health + amountInc;
		// Keeps the result between 0 and the maximum, e.g. 80 + 30 with a maximum of 100 gives
		// 100.
		newHealth = Mathf.Clamp(newHealth, 0f, this.maxHealth);
		this.SetHealth(newHealth);
	}

	public void SetHealth(float amount)
	{
		float previousHealth = this.health;
		if (amount < 0f)
		{
			amount = 0f;
		}
		this.health = amount;
		// The event fires only on the transition to zero, so repeated damage to an already dead
		// character does not raise it again.
		if (previousHealth > 0f && this.health <= 0f && this.onDeathEvent != null)
		{
			this.onDeathEvent(base.gameObject);
		}
	}

	public void SetDamage(float damage)
	{
		if (this.redirectHealth != null)
		{
			// Redirected damage is also added to the mission's mission_dmgtk total before it is
			// forwarded.
			MonoSingletonAuto<MissionManager>.Instance.mission_dmgtk += damage;
			this.redirectHealth.SetDamage(damage);
		}
		else
		{
			this.SetHealth(this.health - damage);
		}
	}

	public void FlashShield()
	{
		if (this.enemyHealthBar)
		{
			this.enemyHealthBar.FlashShield();
		}
	}

	public void ShowShield()
	{
		if (this.enemyHealthBar)
		{
			this.enemyHealthBar.ShowShield();
		}
	}

	public void OnChildDamaged(DamageLevel child, float hitDamageAmount)
	{
		this.SetDamage(hitDamageAmount);
	}

	public void SetFullHealth(float h, float max)
	{
		this.health = h;
		this.maxHealth = max;
		this.deadTimer = 0.1f;
	}

	public void Reset()
	{
		this.health = this.maxHealth;
	}

	public void ClearHealthBar()
	{
		if (this.enemyHealthBar)
		{
			this.enemyHealthBar.targetHealth = 0f;
		}
	}

	public float NormalisedHealth()
	{
		float result;
		// A zero or negative maximum yields 0 rather than dividing by it.
		if (this.maxHealth > 0f)
		{
			result = this.health / this.maxHealth;
		}
		else
		{
			result = 0f;
		}
		return result;
	}

	public bool IsDead()
	{
		return this.health <= 0f;
	}

	public bool WasRecentlyAlive()
	{
		return this.deadTimer > 0f;
	}

	public void RedirectToSquadController()
	{
		Health squadHealth = MonoSingletonAuto<SquadController>.Instance.GetHealthComponent();
		this.redirectHealth = squadHealth;
		// For example, squad health 100 plus this 50 gives the squad 150 health and a 150 maximum,
		// and this component's own value is left as it was.
		float pooledHealth = squadHealth.health + this.health;
		squadHealth.SetHealth(pooledHealth);
		squadHealth.MaxHealth = pooledHealth;
	}
}
