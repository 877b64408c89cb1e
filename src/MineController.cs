/*
 * Runs a hidden mine owned by the BuildingController above it. Initialise reads the island cards
 * to decide whether the mine is shown and whether it was already used, then attaches the mine and
 * wreck models. Callers step it through its modes by checking the nearest squad member against
 * three shrinking ranges and calling the Trigger methods. Update only raises the model into place
 * during Reveal and Explode, then moves to the matching finished mode.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

public class MineController : MonoBehaviour 
{
	public enum MineMode
	{
		Asleep,
		Primed,
		Reveal,
		RevealFinished,
		Explode,
		ExplodeFinished
	}

	const float distancePrime		= 9.0f;			// mine must be inside this distance to the nearest squad member to be primed
	const float distanceReveal		= 6.0f;			// mine must be inside this distance to the nearest squad member to be revealed
	const float distanceExplode		= 2.0f;			// mine must be inside this distance to the nearest squad member to explode
	

	public GameObject revealVFXPrefab;
	public GameObject explodeVFXPrefab;

	[HideInInspector]
	public PrefabLink minePrefabLink;
	[HideInInspector]
	public PrefabLink destroyedPrefabLink;

	GameObject	mineObj;
	GameObject	destroyedObj;

	Bounds		mineBounds;
	Bounds		destroyedBounds;
	
	
	private MineMode			mode			= MineMode.Asleep;
	private bool visible, consumed;
	private float				revealTimer;
	private float				revealMaxTime;
	private BuildingController	ownerBuilding;
	
	
	

	/*
	 * Awake()
	 */
	private void Awake() 
	{
		// Each PrefabLink is woken by hand so that its PrefabInstance exists before it is toggled.
		PrefabLink[] links = this.GetComponents<PrefabLink>();
		foreach (var link in links)
		{
			link.Awake();
		}

		minePrefabLink.PrefabInstance.SetActive(true);
		destroyedPrefabLink.PrefabInstance.SetActive(false);
	}
	
	/*
	 * Start()
	 */
	private void Start() 
	{
		Initialise();
	}
	
	/*
	 * Update()
	 */
	private void Update() 
	{
		switch (mode)
		{
			case MineMode.Reveal:
			{
				revealTimer = Mathf.Min( revealTimer + Time.deltaTime, revealMaxTime);
				RevealObject_SetPos( mineObj, mineBounds );
				if (revealTimer >= revealMaxTime)
				{
					mode = MineMode.RevealFinished;
				}
			}
			break;


			case MineMode.RevealFinished:
			{}
			break;

			
			case MineMode.Explode:
			{
				revealTimer = Mathf.Min( revealTimer + Time.deltaTime, revealMaxTime);
				RevealObject_SetPos( destroyedObj, destroyedBounds );
				if (revealTimer >= revealMaxTime)
				{
					mode = MineMode.ExplodeFinished;
				}
			}
			break;


			case MineMode.ExplodeFinished:
			{}
			break;
		}
	}
	
	public void RevealObject_SetPos(GameObject obj, Bounds bounds)
	{
		if (obj != null)
		{
			// The model sinks by its bounds height times the remaining fraction. Height 2 at 0.05
			// of 0.1 seconds sits at -1 and reaches 0 at the end. A zero max time puts it at rest.
			float scalar = revealMaxTime != 0 ? revealTimer / revealMaxTime : 1.0f;
			
			obj.transform.localPosition = new Vector3(0.0f, -(bounds.size.y * (1.0f - scalar)), 0.0f );
		}
	}

	public static void GetMineArmedStatus(BuildingController building, IslandCards islandCards, out bool visible, out bool consumed)
	{
		// Missing inputs leave the mine hidden and marked as used. On PvE the mine is never used.
		// Elsewhere the card's AmmoConsumed decides, and it stays used if no card is found.
		visible = false;
		consumed = true;
		if(islandCards == null || building == null)
			return;

		var islandType = LevelBuilder.Instance.GetIslandType();
		visible = LevelBuilder.Instance.IsEditorLevel() && islandType == LevelBuilder.IslandType.PvE && !MenuMode_IslandInspector.IsShowingIslandForPlayer();

		if(islandType != LevelBuilder.IslandType.PvE)
		{
			var card = islandCards.Card(building.BuildingCardMetaID());
			if(card != null)
				consumed = card.AmmoConsumed();
		}
		else
			consumed = false;
	}

	public void Initialise()
	{
		var islandCards = MissionManager.GetIslandCards();
		// Without island cards or a parent building it returns early, leaving the mode at Asleep.
		if(islandCards == null)
			return;

		BuildingController building = GetComponentInParent<BuildingController>();
		if (building == null)
			return;

		SetOwnerBuilding(building);
		GetMineArmedStatus(building, islandCards, out visible, out consumed);

		// The models are attached and measured only once, so a repeat call keeps them.
		if (mineObj == null && destroyedObj == null)
		{
            if (minePrefabLink != null)
                mineObj = AttachLinkedObject(minePrefabLink, Vector3.zero, Quaternion.identity);
            if (destroyedPrefabLink != null)
                destroyedObj = AttachLinkedObject(destroyedPrefabLink, Vector3.zero, Quaternion.identity);

			FindBounds( mineObj, ref mineBounds );
			FindBounds( destroyedObj, ref destroyedBounds );
		}

		// A used mine destroys its building at once and shows the wreck only when visible. An
		// unused mine calls Sleep(false) on the building.
		if(consumed)
		{
			building.InstantDestroy();
			SetVisibility(false, visible);
			mode = MineMode.ExplodeFinished;
		}
		else
		{
			building.Sleep(false);
			SetVisibility(visible, false);
			mode = MineMode.Asleep;
		}

		// Equal values give a scalar of 1, so a position update places the model at rest.
		revealTimer = 0.1f;
		revealMaxTime = 0.1f;

		
	}

	
	public MineMode GetMode()
	{
		return mode;
    }

    public bool IsConsumed()
    {
        return consumed;
    }
	
	public bool InPrimeRange()
	{
		float dist = GetDistanceToNearestSquadMember();
		return dist < distancePrime;
	}
	
	public bool InRevealRange()
	{
		float dist = GetDistanceToNearestSquadMember();
		return dist < distanceReveal;
	}
	
	public bool InExplodeRange()
	{
		float dist = GetDistanceToNearestSquadMember();
		return dist < distanceExplode;
	}
	
	public void SetVisibility(bool mineVisibility, bool destroyedVisibility)
	{
		if (mineObj != null)
		{
			mineObj.SetActive(mineVisibility);
		}
		if (destroyedObj != null)
		{
			destroyedObj.SetActive(destroyedVisibility);
		}
	}

	// Attach one of ourposition linked objects as a child of the mine controller
	GameObject AttachLinkedObject(PrefabLink prefabLink, Vector3 pos, Quaternion rot)
	{
		if (prefabLink == null)
			return null;

		if (prefabLink.PrefabInstance == null)
			return null;

		// The existing instance is reparented rather than copied.
		GameObject attachedObj = prefabLink.PrefabInstance;
		attachedObj.transform.parent = transform;
		attachedObj.transform.localPosition = pos;
		attachedObj.transform.localRotation = rot;
		return attachedObj;
	}

	public static bool FindBounds(GameObject obj, ref Bounds bounds)
	{
		// Bounds start as a zero-size box at the origin and stay that way, returning false, when
		// no MeshRenderer is found. The result is in world space.
		bounds.min = bounds.max = new Vector3(0,0,0);
		if (obj == null)
			return false;

		bool first = false;
		
		MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>(true);
		foreach (var renderer in renderers)
		{
			if (!first)
			{
				bounds = renderer.bounds;
				first = true;
			}
			else
			{
				bounds.Encapsulate( renderer.bounds );
			}
		}
		return first;
	}
	
	public void TriggerPrime()
	{
		Fabric.EventManager.Instance.PostEvent("CS/MineField1_Intro");
		
		mode = MineMode.Primed;
	}
	
	public void TriggerReveal()
	{
		CreateVFXObject(revealVFXPrefab);
		SetVisibility(true, false);
		
		// Starts fully sunk; Update then raises the model over 0.1 seconds.
		revealTimer		= 0.0f;
		revealMaxTime	= 0.1f;
		RevealObject_SetPos( mineObj, mineBounds );

		Fabric.EventManager.Instance.PostEvent("CS/MineField2_Reveal");

		mode = MineMode.Reveal;
	}
	
	
	public void TriggerExplode()
	{
		CreateVFXObject(explodeVFXPrefab);
		SetVisibility(false, true);
		
		revealTimer 	= 0.0f;
		revealMaxTime 	= 0.1f;
		RevealObject_SetPos(destroyedObj, destroyedBounds );

		Fabric.EventManager.Instance.PostEvent("CS/MineField3_Explode");
		
		mode = MineMode.Explode;
	}
	
	
	public float GetDistanceToNearestSquadMember()
	{
		Vector3 pos = this.transform.position;
		
		// With an empty squad the result is the root of float.MaxValue, so every range test is
		// false.
		float nearestDist2 = float.MaxValue;
		
		List<EnemyBaseController> squad = MonoSingletonAuto<SquadController>.Instance.GetSquad();
		for (int i = 0; i < squad.Count; i ++)
		{
		 	float dist2 = (squad[i].transform.position - pos).sqrMagnitude;
			if (dist2 < nearestDist2)
			{
				nearestDist2 = dist2;
			}
		}
		
		return Mathf.Sqrt(nearestDist2);
	}


	public GameObject CreateVFXObject(GameObject vfxPrefab)
	{
		if (vfxPrefab == null)
			return null;

		GameObject spawnedObject = SceneManager.ObjectPools.Instantiate(
			vfxPrefab, 
			transform.position, 
			transform.rotation, 
			null, false);

		if (spawnedObject == null)
			return null;

		SceneManager.AddToPartition(spawnedObject.transform, PartitionID.VFX);

		return spawnedObject;
	}

	void SetOwnerBuilding(BuildingController bc)
	{
		ownerBuilding = bc;
    }
	
	public BuildingController OwnerBuilding()
	{
		return ownerBuilding;
    }

}
