/*
 * Scales a 3D object to match UI sizing and shows or hides its mesh renderers with a UI element's
 * visibility. Start records the original local scale, position and, when found, the own
 * UIElement's ZIndex, then computes a factor from the parent's render width or
 * UIManager.DefinitionScalar. DoScale multiplies the element's ZIndex by that factor, or the
 * object's x and y position when there is no element. Update can rerun DoScale each frame and
 * toggles renderers only when visibility changes.
 */
using UnityEngine;

public sealed class UI3DScaler : MonoBehaviour
{
	public bool constantUpdate = false;
	public bool useParentRenderSize = false;
	
	private Vector3 orgScale = Vector3.one;
	private UIElement element;
	private UIElement parentElement;
	private float scale = 1f;
	private Vector3 orgPosition = Vector3.zero;
	private int orgZIndex = 0;
	
	/// <summary>
	/// Null until the first Update, so the first check always sets the renderers.
	/// </summary>
	bool? previousVisibility = null;
	
	void DoScale()
	{
		float uiSize = 1f;
		
		if(useParentRenderSize)
		{
	        UIElement parentUI = transform.GetComponentInParent<UIElement>();
			
	        if (parentUI != null)
			{
				// A parent width of 500 gives 0.5, so an original x position of 40 becomes 20.
				uiSize = 0.001f * parentUI.RenderSize.width;
				
				if(!element)
				{
					transform.localScale = new Vector3(uiSize * orgScale.x, uiSize * orgScale.y, uiSize * orgScale.z);
				}
			}
		}
		else
		{
			uiSize = UIManager.DefinitionScalar;
		}
		
		if(element)
		{
			int zIndex = orgZIndex;
			
			// The cast truncates, so 10 times 1.25 gives 12.
			element.ZIndex = (int)(zIndex * uiSize);
		}
		else
		{
			Vector3 pos = transform.localPosition;
									
			pos.x = orgPosition.x * uiSize;
			pos.y = orgPosition.y * uiSize;
			
			transform.localPosition = pos;
		}
	}
		
	void Start()
	{
		orgScale = transform.localScale;
		orgPosition = transform.localPosition;
		
		if(useParentRenderSize)
		{
	        UIElement parentUI = transform.GetComponentInParent<UIElement>();
			
	        if (parentUI != null)
	        {
				scale = 0.001f * parentUI.RenderSize.width;	
			}
		}
		else
		{
			scale = UIManager.DefinitionScalar;
			element = GetComponent<UIElement>();
			if(element)
				orgZIndex = element.ZIndex;
		}
		
		DoScale();
		
		if(!element)
		{
			transform.localScale = new Vector3(scale * orgScale.x, scale * orgScale.y, scale * orgScale.z);
			
			// Walks up to the nearest ancestor UIElement, whose visibility then drives the
			// renderers.
			Transform parent = transform.parent;
			
			while(parent)
			{
				parentElement = parent.GetComponent<UIElement>();
				
				if(parentElement)
					break;
				
				parent = parent.parent;
			}
		}
		else parentElement = element;
	}
		
	void Update()
	{
		if(constantUpdate)
			DoScale();
		
		if(parentElement)
		{
			bool parentVisible = parentElement.GetIsVisibleInHierarchy();
			
			if(parentVisible != previousVisibility || !previousVisibility.HasValue)
			{
				if(parentVisible)
					SetRenderers(true);
				else
					SetRenderers(false);
				
				previousVisibility = parentVisible;
			}
		}
	}
	
	void SetRenderers(bool state)
	{
		// Covers every MeshRenderer under that element, including those on other child objects.
		MeshRenderer[] renderers = parentElement.GetComponentsInChildren<MeshRenderer>();
		
		if(renderers != null)
		{
			foreach(MeshRenderer rend in renderers)
			{
				rend.enabled = state;
			}
		}
	}

	void OnDestroy()
	{
		element = null;
	}	
}
