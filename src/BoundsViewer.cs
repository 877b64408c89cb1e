using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// class for property detecting in order to test whether occlusion culling has failed
/// </summary>
public class BoundsViewer : MonoSingletonAuto<BoundsViewer>
{
	/// <summary>
	/// should all visible objects display their bounds?
	/// </summary>
	public bool showVisibleSet;

	/// <summary>
	/// should all invisible objects display their bounds?
	/// </summary>
	public bool showInvisibleSet;
	
	
	/// <summary>
	/// should all visible objects display their meshfilter bounds?
	/// </summary>
	public bool showMeshFilterBounds  = true;
	
	/// <summary>
	/// should all visible objects display their meshrenderer bounds?
	/// </summary>
	public bool showMeshRendererBounds  = true;

	/// <summary>
	/// should all visible objects display their renderer bounds?
	/// </summary>
	public bool showRendererBounds  = true;

	/// <summary>
	/// All visible objects
	/// </summary>
	private List<GameObject> visibleSet = new List<GameObject>();
	
	/// <summary>
	/// All invisible objects
	/// </summary>
	private List<GameObject> invisibleSet = new List<GameObject>();

	/// <summary>
	/// The locked selection.
	/// </summary>
	private GameObject lockedSelection;

	/// <summary>
	/// Gets the size of the visible set.
	/// </summary>
	/// <value>The size of the visible set.</value>
	public int VisibleSetSize
	{
		get { return visibleSet.Count; }
	}

	/// <summary>
	/// Gets the size of the invisible set.
	/// </summary>
	/// <value>The size of the invisible set.</value>
	public int InvisibleSetSize
	{
		get { return invisibleSet.Count; }
	}
	 

	/// <summary>
	/// Draws up to three half-transparent cubes per object: blue from the mesh bounds, green from
	/// the MeshRenderer bounds, red from the Renderer bounds. A null object or one without a
	/// Renderer draws nothing.
	/// </summary>
	private void DrawBounds(GameObject obj)
	{
		if(obj != null && obj.GetComponent<Renderer>() != null)
		{
			if (obj.GetComponent<MeshFilter>() && showMeshFilterBounds)
			{
				
				Mesh targetMesh = obj.GetComponent<MeshFilter>().sharedMesh;
				if(targetMesh != null)
				{
					Bounds originalBounds = targetMesh.bounds;
					Vector3 boundsCenter = originalBounds.center;
					// Mesh bounds are in local space and only the position is added, so rotation
					// and scale are not applied and the blue cube can differ from the others.
					boundsCenter += obj.transform.position;
					Vector3 boundsExtents = originalBounds.extents;
					
					
					Gizmos.color = new Color(0f, 0f, 1f, 0.5f);
				
					// Extents are half sizes, so doubling gives the full size; extents (1, 2, 0.5)
					// draw a 2 x 4 x 1 cube.
					Gizmos.DrawCube (boundsCenter, boundsExtents *2);				
					
				}				
			}
			// On a MeshRenderer the green and red cubes come from the same bounds and overlap.
			if (obj.GetComponent<MeshRenderer>() && showMeshRendererBounds) 
			{
				Bounds originalBounds = obj.GetComponent<MeshRenderer>().bounds;
				Vector3 boundsCenter = originalBounds.center;
				Vector3 boundsExtents = originalBounds.extents;
				
				
				Gizmos.color = new Color(0f, 1f, 0f, 0.5f);
				
				Gizmos.DrawCube (boundsCenter, boundsExtents *2);	
								
			}
			if (obj.GetComponent<Renderer>() && showRendererBounds)
			{
				
				Bounds originalBounds = obj.GetComponent<Renderer>().bounds;
				Vector3 boundsCenter = originalBounds.center;
				Vector3 boundsExtents = originalBounds.extents;
				
				
				Gizmos.color = new Color(1f, 0f, 0f, 0.5f);	
			
				Gizmos.DrawCube (boundsCenter, boundsExtents *2);				
					
			}
		}
	}

	/// <summary>
	/// Puts the objects into the respective sets
	/// </summary>
	public void CalculateVisibleSet()
	{
		
		Camera cam = Camera.main;
		
		// With no main camera both sets keep their contents from the previous call.
		if (cam)
		{
			visibleSet.Clear();
			invisibleSet.Clear();
			
			Plane[] planes = GeometryUtility.CalculateFrustumPlanes(cam);
			// FindObjectsOfType returns only active objects, so objects deactivated through
			// ShowInvisibleSetGameObjects are left out of both sets on the next call.
			Object[] renderers = Object.FindObjectsOfType( typeof( Renderer ) );
			
			foreach ( Object renderer in renderers )
			{
			
				Renderer r = renderer as Renderer;
				
				// Only the frustum is tested, so an object hidden behind other geometry still
				// counts as visible.
				if ( GeometryUtility.TestPlanesAABB( planes, r.bounds ) )
				{
					visibleSet.Add(r.gameObject);
				}
				else
				{
					invisibleSet.Add(r.gameObject);
				}
			}
		}
		
		
	}

	/// <summary>
	/// Show or hide all objects in invisible set
	/// </summary>
	/// <param name="show">If set to <c>true</c> [show].</param>
	public void ShowInvisibleSet(bool show)
	{

		// Acts on the set from the last CalculateVisibleSet call and does not recompute it.
		foreach(GameObject go in invisibleSet)
		{	
			go.GetComponent<Renderer>().enabled = show;
		}
		
	}
	
	/// <summary>
	/// Shows the invisible set game objects.
	/// </summary>
	/// <param name="show">If set to <c>true</c> [show].</param>
	public void ShowInvisibleSetGameObjects(bool show)
	{
		foreach(GameObject go in invisibleSet)
		{	
			go.SetActive(show);
		}
	}


	
}
