using UnityEngine;
using ZALVATIA;



/// <summary>
/// Pin that bounces down onto its building, rises to clear the building's colliders and wobbles to
/// face the map camera.
/// </summary>
public class MapPin : MonoBehaviour
{
	// timer
	private float timer;
	
	// dropping
	private const float maxDropTime = 1.0f;
	private const float maxDropHeight = 50.0f;
	
	// wobbling
	private const float twiddleTimeScalar = 50.0f;
	private const float twiddleAngleScalar = 15.0f;
	private float twiddleAngle;

	// cache
	private Vector3 basePosWorld = Vector3.zero;
	private Vector3 basePosLocal = Vector3.zero;
	private Camera refCam;
	
	// building location
	private GridLocation buildingLocation;
	
	// building collider height
	private float colliderMaxHeight;
	


	// mutator
	public GridLocation BuildingLocation
	{
		get { return buildingLocation; }
		set { buildingLocation = value; }
	}



	
	private void Start()
	{
		// cache
		basePosWorld = this.transform.position;
		basePosLocal = this.transform.localPosition;
		
		// random twiddle from a normalized range
		timer = Random.Range(0.0f, 0.05f);
		// Random phase in the wobble cycle so neighbouring pins do not swing in step.
		twiddleAngle = Random.Range(0.0f, twiddleAngleScalar * 2.0f);
		
		// collider offset starts at ground
		colliderMaxHeight = 0.0f;
	}
	
	
	
	private void LateUpdate()
	{	
		Vector3 pos;
		
		// total offsets
		pos = Vector3.zero;
		
		// run timer
		timer += Time.deltaTime;
		// During the first second the drop offset runs from full height down to 0; collider height
		// is only tracked after landing.
		if (timer < maxDropTime)
		{
			// yo-yo timer
			// timer = 0 when enter, = maxDropTime midway, = 0 when exit
			float t = maxDropTime - timer;
			
			// ease-in drop
			float d = EasingFunctions.BounceEaseIn(t, 0.0f, 1.0f, 1.0f);
			// Scales the eased 0 to 1 value to a drop of up to 50 units.
			pos = (Vector3.up * maxDropHeight) * d;
		}
		else
		{
			// update max height above collider
			UpdateColliderMaxHeight();
		}
		
		// build collider height offset vector
		Vector3 colliderOffset = (Vector3.up * colliderMaxHeight);
		
		// set final pos
		transform.localPosition = basePosLocal + pos + colliderOffset;
		
		
		// find 3d map cam
		if (refCam == null)
		{
			refCam = MenuController.GetMap3DCamera();
			if (refCam == null)
			{
				return;
			}
		}

        // do twiddling
        twiddleAngle += Time.deltaTime * twiddleTimeScalar;
		// Keeps the angle bounded for float precision; sin is periodic so the wobble is
		// unaffected.
		if (twiddleAngle > 360.0f)
		{
			twiddleAngle -= 360.0f;
		}
		
		// vec from cam to marker
		Vector3 vecDelta = (this.transform.position - refCam.transform.position);
		
		// make flat
		vecDelta.y = 0.0f;
		// With the camera directly overhead the flattened vector is zero and Normalize leaves it
		// zero, giving a heading of 0.
		vecDelta.Normalize();

		// angle towards cam
		float ang1 = Mathf.Atan2(vecDelta.x, vecDelta.z) * Mathf.Rad2Deg;
		
		// build twiddle angle
		float ang2 = Mathf.Sin(twiddleAngle * Mathf.Deg2Rad) * twiddleAngleScalar;

		// add together and build final rotation
		transform.rotation = Quaternion.Euler(0.0f, ang1 + ang2, 0.0f);
	}
	
	
	
	
	/// <summary>
	/// Raises the pin so it sits above the tallest collider of the building in its grid cell;
	/// returns early when any lookup fails.
	/// </summary>
	public void UpdateColliderMaxHeight()
	{
		// get grid
		Grid grid = LevelBuilder.Instance.GetGrid();
		if (grid == null)
		{
			return;
		}
		
		// get cell for pin location
		GridCell cell = grid.Cell(buildingLocation);
		if (cell == null)
		{
			return;
		}
		
		// get cell bc
		BuildingController bc = cell.BuildingController;
		if (bc == null)
		{
			return;
		}
		
		// can only update height while building is alive
		// * we want to freeze pin position when building is destroyed
		// * pin may have already started bouncing, so we want to grab last height
		AIBrain brain = bc.GetComponentInChildren<AIBrain>(true);
		// A building with no AIBrain is treated as destroyed, which freezes the pin at its last
		// height.
		if (brain == null)
		{
			return;
		}
		
		// find new max height above pin
		float newMaxHeight = 0.0f;
		Collider[] colliders = bc.GetComponentsInChildren<Collider>(true);
		foreach (Collider aCollider in colliders)
		{
			// find height above
			float aHeight = aCollider.bounds.max.y - basePosWorld.y;
			if (aHeight > newMaxHeight)
			{
				// bigger than current
				newMaxHeight = aHeight;
			}
		}

		// lerp to chosen new height -- only bounce up though, dont lerp back down
		float chosenHeight = Mathf.Max(colliderMaxHeight, newMaxHeight);
		// Height only grows; easing at 10 times frame time, e.g. about a sixth of the gap per
		// frame at 60 fps.
		colliderMaxHeight = Mathf.Lerp(colliderMaxHeight, chosenHeight, Time.deltaTime * 10.0f);
	}
}
