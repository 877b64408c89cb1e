/*
 * Draws a border around a single child element as its own mesh. The border is a solid colour, a
 * custom material or a nine-slice atlas sprite, and it can also be turned off. Each property
 * setter stores the new value and raises a named change notification only when the value differs.
 * The first UIBorder to run Awake registers handlers that turn those names into invalidation,
 * material rebuilds, tint updates or shadow updates. Measure and arrange reserve border plus
 * padding around the child. BuildMesh makes sure the mesh, filter, renderer and material exist,
 * hands the inputs to UIBorderDrawer, and copies its vertex lists into the mesh.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

public sealed class UIBorder : UIDecorator, IAtlas
{
	/// <summary>
	/// None makes BuildMesh remove the mesh components. Solid picks a solid shader by alpha,
	/// Material copies or pools imageMaterial, and NineSlice draws an atlas sprite using the
	/// atlas's active material.
	/// </summary>
	public enum BorderType
	{
		None=0,
		Solid,
		Material,
		NineSlice
	}

	[SerializeField]
	protected BorderType type = BorderType.Solid;
	public BorderType Type
	{
		get { return type; }
		set
		{
			if (type != value)
			{
				type = value;
				NotifyPropertyChanged ("Type");
			}
		}
	}

	/// <summary>
	/// When true, the value is handed to UIBorderDrawer as dataIN.fill. Changing it invalidates
	/// measure and mesh.
	/// </summary>
	[SerializeField]
	protected bool fill;
	public bool Fill
	{
		get { return fill; }
		set
		{
			if (fill != value)
			{
				fill = value;
				NotifyPropertyChanged ("Fill");
			}
		}
	}

	[SerializeField]
	protected Color colour = Color.white;
	/// <summary>
	/// Colour is applied in two ways: here directly on the renderer's material, and again through
	/// the "Colour" handlers (OnColorChanged and CreateMaterial).
	/// </summary>
	public Color Colour {
		get {
			return colour;
		}
		set {
			if (colour != value) {
				colour = value;
				MeshRenderer mr = GetComponent<MeshRenderer> ();
				if (sharedMaterial != null && mr && mr.sharedMaterial) {
					// In a batched group the pooled material is keyed by colour, so the manager
					// swaps it for a matching one before the renderer is updated.
					if (UIMaterialManager.ShouldBatch (batchingGroup)) 
					{
						sharedMaterial = MonoSingletonAuto<UIMaterialManager>.Instance.ModifySharedMaterial(sharedMaterial, batchingGroup, colour, root);
						mr.sharedMaterial = sharedMaterial;
					}

					// Assigned through mr.sharedMaterial so the change reaches whichever material
					// the renderer now holds.
					mr.sharedMaterial.color = colour;
				}
				NotifyPropertyChanged ("Colour");
			}
		}
	}

	[SerializeField]
	protected Color vertexColour = Color.white;
	public Color VertexColour {
		get {
			return vertexColour;
		}
		set {
			if (vertexColour != value) {
				vertexColour = value;
				NotifyPropertyChanged ("VertexColour");
			}
		}
	}

	[SerializeField]
	protected UIAtlas atlas;
	public UIAtlas Atlas {
		get {
			return atlas;
		}
		set {
			if (atlas != value) {
				atlas = value;
				NotifyPropertyChanged ("Atlas");
			}
		}
	}

	[SerializeField]
	protected string atlasSprite = string.Empty;
	public string AtlasSprite {
		get {
			return atlasSprite;
		}
		set {
			if (atlasSprite != value) {
				atlasSprite = value;
				NotifyPropertyChanged ("AtlasSprite");
			}
		}
	}

	[SerializeField]
	protected Material atlasOverrideMaterial;
	public Material AtlasOverrideMaterial
	{
		get { return atlasOverrideMaterial; }
		set
		{
			if (atlasOverrideMaterial != value)
			{
				atlasOverrideMaterial = value;
				NotifyPropertyChanged ("AtlasOverrideMaterial");
			}
		}
	}

	[SerializeField]
	protected Material imageMaterial;
	public Material ImageMaterial
	{
		get { return imageMaterial; }
		set
		{
			if (imageMaterial != value)
			{
				imageMaterial = value;
				NotifyPropertyChanged ("ImageMaterial");
			}
		}
	}


	[SerializeField]
	protected bool setBorderFromSprite;
	/// <summary>
	/// The border sizes are copied from the sprite at once, before the notification triggers a
	/// re-measure.
	/// </summary>
	public bool SetBorderFromSprite
	{
		get { return setBorderFromSprite; }
		set
		{
			if (setBorderFromSprite != value)
			{
				setBorderFromSprite = value;
				SetBorderFromAtlasSprite();
				NotifyPropertyChanged ("SetBorderFromSprite");
			}
		}
	}

	[SerializeField]
	protected bool setInnerMarginFromSprite;
	/// <summary>
	/// SetInnerMarginFromAtlasSprite checks this flag itself, so turning it off leaves the child's
	/// current margin unchanged.
	/// </summary>
	public bool SetInnerMarginFromSprite
	{
		get { return setInnerMarginFromSprite; }
		set
		{
			if (setInnerMarginFromSprite != value)
			{
				setInnerMarginFromSprite = value;
				SetInnerMarginFromAtlasSprite();
				NotifyPropertyChanged ("SetInnerMarginFromSprite");
			}
		}
	}

  [SerializeField]
  protected bool generateUV2;
  public bool GenerateUV2
  {
    get { return generateUV2; }
    set
    {
      if (generateUV2 != value)
      {
        generateUV2 = value;
        NotifyPropertyChanged ("GenerateUV2");
      }
    }
  }

	[SerializeField]
	protected bool castShadows;
	public bool CastShadows {
		get {
			return castShadows;
		}
		set {
			if (castShadows != value) {
				castShadows = value;
				NotifyPropertyChanged ("CastShadows");
			}
		}
	}
	
	[SerializeField]
	protected bool receiveShadows;
	public bool ReceiveShadows {
		get {
			return receiveShadows;
		}
		set {
			if (receiveShadows != value) {
				receiveShadows = value;
				NotifyPropertyChanged ("ReceiveShadows");
			}
		}
	}

	/// <summary>
	/// UIMaterialManager.ShouldBatch(batchingGroup) decides whether the material is retained from
	/// and released to the manager's pool, or created and destroyed by this component.
	/// </summary>
	[SerializeField]
  protected int batchingGroup;
	public int BatchingGroup {
		get { return batchingGroup; } 
		set {
			if (batchingGroup != value) {
				batchingGroup = value;
				NotifyPropertyChanged ("BatchingGroup");
			}
		}
	}

	/// <summary>
	/// The mesh is created and destroyed here. The material is either pool-owned or owned by this
	/// instance, depending on batchingGroup at the moment it is released.
	/// </summary>
	private UIBorderDrawer borderDrawer;
	private Mesh sharedMesh;
	private Material sharedMaterial;
	private MeshFilter meshFilter;
	private MeshRenderer meshRenderer;

	protected override void Awake ()
	{
    base.Awake ();

    // Every handler receives the notifying instance as x, so one registration serves all
    // UIBorders. The static flag stops later Awake calls from registering duplicates.
    if ((UIElement.propertyChangedSubscriberFlags & UIElement.PropertyChangedSubscriberFlags.UIBorder) == 0)
    {
      new PropertyChangedSubscriber<UIBorder>("Type").Do (x => x.Invalidate(UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.Mesh));
      new PropertyChangedSubscriber<UIBorder>("Fill").Do (x => x.Invalidate(UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.Mesh));
      new PropertyChangedSubscriber<UIBorder>("Colour").Do (x => x.OnColorChanged());
      new PropertyChangedSubscriber<UIBorder>("VertexColour").Do(x => x.Invalidate (UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.Mesh));
      new PropertyChangedSubscriber<UIBorder>("GenerateUV2").Do(x => x.Invalidate (UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.Mesh));
      new PropertyChangedSubscriber<UIBorder>("Atlas").Do (x => x.Invalidate (UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.LayoutElement | UIElement.InvalidateFlags.Mesh));
      new PropertyChangedSubscriber<UIBorder>("AtlasSprite").Do (x => x.Invalidate (UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.LayoutElement | UIElement.InvalidateFlags.Mesh));
      new PropertyChangedSubscriber<UIBorder>("AtlasOverrideMaterial").Do (x => x.Invalidate (UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.LayoutElement | UIElement.InvalidateFlags.Mesh));
      new PropertyChangedSubscriber<UIBorder>("ImageMaterial").Do (x => x.Invalidate (UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.LayoutElement | UIElement.InvalidateFlags.Mesh));
      new PropertyChangedSubscriber<UIBorder>("SetBorderFromSprite").Do (x => x.Invalidate (UIElement.InvalidateFlags.Measure | UIElement.InvalidateFlags.LayoutElement | UIElement.InvalidateFlags.Mesh));
      // Properties that affect the shader, texture or pooling key get a second handler that
      // rebuilds the material.
      new PropertyChangedSubscriber<UIBorder>("Type").Do (x => x.CreateMaterial());
      new PropertyChangedSubscriber<UIBorder>("Colour").Do (x => x.CreateMaterial());
      new PropertyChangedSubscriber<UIBorder>("Atlas").Do (x => x.CreateMaterial());
      new PropertyChangedSubscriber<UIBorder>("AtlasSprite").Do (x => x.CreateMaterial());
      new PropertyChangedSubscriber<UIBorder>("AtlasOverrideMaterial").Do (x => x.CreateMaterial());
      new PropertyChangedSubscriber<UIBorder>("BatchingGroup").Do (x => x.CreateMaterial());
      new PropertyChangedSubscriber<UIBorder>("VertexColour").Do (x => x.CreateMaterial());
      new PropertyChangedSubscriber<UIBorder>("ImageMaterial").Do (x => x.CreateMaterial());
      new PropertyChangedSubscriber<UIBorder>("CastShadows").Do (x => x.OnCastShadowsChanged(x.CastShadows));
      new PropertyChangedSubscriber<UIBorder>("ReceiveShadows").Do (x => x.OnReceiveShadowsChanged(x.ReceiveShadows));

      UIElement.propertyChangedSubscriberFlags |= UIElement.PropertyChangedSubscriberFlags.UIBorder;
    }

	  // Serialized flags are applied on wake. The inner margin only lands if a child already
	  // exists; AddChild covers children added later.
	  if (setBorderFromSprite)
	  {
		  this.SetBorderFromAtlasSprite();
	  }
    
    if (setInnerMarginFromSprite)
    {
      this.SetInnerMarginFromAtlasSprite();
    }
	}
	
	protected override void OnDestroy ()
	{
		if (sharedMesh)
		{
			Object.Destroy(sharedMesh);
			sharedMesh = null;
		}

		// A pooled material is handed back to the manager only when the manager instance is still
		// valid. An owned material is destroyed outright.
		if (sharedMaterial)
      	{
			if (UIMaterialManager.ShouldBatch (batchingGroup)) {
				if (MonoSingletonAuto<UIMaterialManager>.ValidInstance ()) {
					MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial (sharedMaterial, true);
				}
			} else {
				Object.Destroy (sharedMaterial);
			}
        	sharedMaterial = null;
		}

		if (borderDrawer != null) {
			borderDrawer.OnDestroy();
			borderDrawer = null;
		}

		imageMaterial = null;
		atlas = null;
		atlasOverrideMaterial = null;
		meshFilter = null;
		meshRenderer = null;
		materialFloatValues = null;

		base.OnDestroy ();
	}

	/// <summary>
	/// Color times a float scales all four channels, so white (1,1,1,1) becomes (0.5,0.5,0.5,0.5).
	/// Alpha is halved along with RGB.
	/// </summary>
	protected void SetMaterialColour()
	{
		if (sharedMaterial)
			sharedMaterial.SetColor("_TintColor", colour * 0.5f);
	}

	/// <summary>
	/// Values queued while no material existed are applied, then cleared so each one is written
	/// only once.
	/// </summary>
	protected void SetMaterialValues()
	{
		if (sharedMaterial && materialFloatValues != null)
		{	
			foreach (KeyValuePair<string, float> pair in materialFloatValues)
				sharedMaterial.SetFloat(pair.Key, pair.Value); 

			materialFloatValues.Clear (); 
		}
	}

	/// <summary>
	/// Float values queued until a material exists, keyed by shader property name. A second write
	/// to the same name overwrites the first, so only the last value is applied.
	/// </summary>
	Dictionary<string, float> materialFloatValues = new Dictionary<string, float>();
	/// <summary>
	/// Returns true when the value was written immediately, or false when it was queued for the
	/// next CreateMaterial.
	/// </summary>
	public bool SetMaterialPressed (bool pressed)
	{	
		if (sharedMaterial) {
			sharedMaterial.SetFloat ("_Pressed", pressed ? 1.0f : 0.0f);
			return true;
		} else {
			materialFloatValues ["_Pressed"] = pressed ? 1.0f : 0.0f;
		}
		return false;
	}

	/// <summary>
	/// Unlike SetMaterialValue, the scale is not queued: with no material it is dropped and false
	/// is returned.
	/// </summary>
	public bool SetMaterialScale (Vector2 scale)
	{	
		if (sharedMaterial) {
			sharedMaterial.mainTextureScale = scale;
			return true;
		}
		return false;
	}

	public bool SetMaterialValue (string name, float value)
	{	
		if (sharedMaterial) {
			sharedMaterial.SetFloat (name, value);
			return true;
		} else {
			materialFloatValues [name] = value;
		}
		return false;
	}

	/// <summary>
	/// Also not queued: a colour set before a material exists is lost.
	/// </summary>
	public bool SetMaterialColour (string name, Color colour)
	{	
		if (sharedMaterial) {
			sharedMaterial.SetColor (name, colour);
			return true; 
		}
		return false;
	}

  /// <summary>
  /// Has an effect only for NineSlice. Each side's pixel size is divided by
  /// UIManager.DefinitionScalar and truncated, so 15 px at a scalar of 2 becomes 7. Measure is
  /// invalidated even when the atlas or sprite is missing.
  /// </summary>
  public void SetBorderFromAtlasSprite()
  {
    if (type == BorderType.NineSlice)
    {
      if (atlas != null)
    	{
        UIAtlas.SpriteInfo si = atlas.GetNamedSpriteInfo (atlasSprite);
    		UIAtlas.SpriteUVs suv = atlas.GetNamedSpriteUVs (atlasSprite);

    		// A null suv means the sprite name was not found, and the border keeps its previous
    		// values.
    		if (suv != null)
        {
          RectOffset borderOffset = atlas.GetBorderSizeInPixels(si, suv);
          borderOffset.left = (int)(borderOffset.left / UIManager.DefinitionScalar);
          borderOffset.right = (int)(borderOffset.right / UIManager.DefinitionScalar);
          borderOffset.top = (int)(borderOffset.top / UIManager.DefinitionScalar);
          borderOffset.bottom = (int)(borderOffset.bottom / UIManager.DefinitionScalar);

          border.left = borderOffset.left;
          border.right = borderOffset.right;
          border.top = borderOffset.top;
          border.bottom = borderOffset.bottom;
    		}
    	}

      Invalidate(InvalidateFlags.Measure);
    }
  }

  /// <summary>
  /// Same pixel-to-definition conversion as the border, but the result becomes the child's Margin.
  /// The child, the atlas, NineSlice and the flag are all required.
  /// </summary>
  public void SetInnerMarginFromAtlasSprite()
  {
    if (setInnerMarginFromSprite &&
      type == BorderType.NineSlice && 
      atlas != null && child != null)
    {
      UIAtlas.SpriteInfo si = atlas.GetNamedSpriteInfo (atlasSprite);
      UIAtlas.SpriteUVs suv = atlas.GetNamedSpriteUVs (atlasSprite);
      if (suv != null)
      {
        RectOffset innerMarginOffset = atlas.GetInnerMarginSizeInPixels(si, suv);
        innerMarginOffset.left = (int)(innerMarginOffset.left / UIManager.DefinitionScalar);
        innerMarginOffset.right = (int)(innerMarginOffset.right / UIManager.DefinitionScalar);
        innerMarginOffset.top = (int)(innerMarginOffset.top / UIManager.DefinitionScalar);
        innerMarginOffset.bottom = (int)(innerMarginOffset.bottom / UIManager.DefinitionScalar);
        child.Margin = innerMarginOffset;
      }
    }
  }

  /// <summary>
  /// A newly added child receives the sprite's inner margin straight away.
  /// </summary>
  public override void AddChild(UIElement childToAdd)
  {
    base.AddChild(childToAdd);
    this.SetInnerMarginFromAtlasSprite();
  }


	/// <summary>
	/// The child is offered the constraint minus border plus padding, clamped at zero. With a
	/// 100x50 constraint and 20x10 of border and padding, the child gets 80x40; if it wants 60x30,
	/// the result is 80x40. With no child, the result is just border plus padding.
	/// </summary>
	protected override Size MeasureOverride (Size constraintSize)
	{
    Size sizeBorder = UIUtility.AdjustForDefinition(RectOffsetToSize(border));
    Size sizePadding = UIUtility.AdjustForDefinition(RectOffsetToSize(padding));
    Size size = new Size();
    Size borderSize = new Size(sizeBorder.width + sizePadding.width, sizeBorder.height + sizePadding.height);

    if (child) {
      Size childSize = new Size (Mathf.Max (0f, constraintSize.width - borderSize.width), Mathf.Max (0f, constraintSize.height - borderSize.height));
			child.Measure (childSize);
      size.width = child.DesiredSize.width + borderSize.width;
      size.height = child.DesiredSize.height + borderSize.height;
    } else {
      size = borderSize;
    }

    return size;
	}

	/// <summary>
	/// The final rect is shrunk by the border and then by the padding, and the child is arranged in
	/// what remains. The returned size is always finalSize unchanged.
	/// </summary>
	protected override Size ArrangeOverride (Size finalSize)
	{
    Rect rt = new Rect(0f, 0f, finalSize.width, finalSize.height);
    Rect rtAfterBorder = DeflateRect(rt, UIUtility.AdjustForDefinition(border));

    if (child) {
      Rect childRect = DeflateRect(rtAfterBorder, UIUtility.AdjustForDefinition(padding));
      child.Arrange (childRect);
    }
    
		return finalSize;
	}

  /// <summary>
  /// Moves the origin by left and top and removes both sides from each dimension. Width 100 with
  /// left 10 and right 15 gives x 10 and width 75. A size never goes below zero.
  /// </summary>
  private static Rect DeflateRect(Rect rt, RectOffset thick)
  {
    return new Rect(rt.xMin + thick.left, rt.yMin + thick.top, 
                    Mathf.Max(0f, rt.width - thick.left - thick.right), Mathf.Max(0f, rt.height - thick.top - thick.bottom));
  }
  
  
  #region MESH

  /// <summary>
  /// First decides whether the current material can be kept, and keeps it only when unbatched and
  /// the shader or name still matches. A batched material is always released and retained again.
  /// Then it builds the new material, assigns it to the renderer, enables the vertex colour
  /// keyword, and applies the tint and any queued values.
  /// </summary>
  private void CreateMaterial()
  {
    bool regen = true;

    if (sharedMaterial)
    {
      switch (type)
      {
        case BorderType.Solid:
        if (!UIMaterialManager.ShouldBatch(batchingGroup))
        {
          // Both alphas must be exactly 1 for the opaque shader. Any alpha below 1 requires the
          // transparent one.
          bool fullColour = colour.a == 1 && vertexColour.a == 1;
          if(fullColour && sharedMaterial.shader.name == "ZALVATIA/GUI/DiffuseSolid")
          {
            regen = false;
          }
          else if(!fullColour && (sharedMaterial.shader.name == "ZALVATIA/GUI/TransparentSolid"))
          {
            regen = false;
          }
        }
        break;
        
        case BorderType.NineSlice:
        if (!UIMaterialManager.ShouldBatch(batchingGroup) && atlas)
        {
          Material activeMaterial = atlas.GetActiveMaterial(true);
          if (activeMaterial && sharedMaterial.name == activeMaterial.name)
          {
            regen = false;
          } 
        }
        break;
        
        case BorderType.Material:
        if (!UIMaterialManager.ShouldBatch(batchingGroup) && imageMaterial && sharedMaterial.name == imageMaterial.name)
        {
          regen = false;
        }
        break;
      }
      
      if (regen)
      {
        if (UIMaterialManager.ShouldBatch(batchingGroup)) {
          MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(sharedMaterial, true);
        } else {
          // Destroy is deferred and cannot be used outside play mode, so the editor path destroys
          // immediately.
          if (Application.isPlaying)
            Object.Destroy(sharedMaterial);
          else
            Object.DestroyImmediate(sharedMaterial);
        }
        
        sharedMaterial = null;
      }
    }
    
    if (regen)
    {
      switch (type)
      {
        case BorderType.Solid:
        {
          Shader shader;
          // Same opacity rule as the keep check above, so a material kept there always has the
          // shader this branch would pick.
          if (colour.a != 1.0f || vertexColour.a != 1.0f)
            shader = Shader.Find ("ZALVATIA/GUI/TransparentSolid");
          else
            shader = Shader.Find ("ZALVATIA/GUI/DiffuseSolid");
          
          if (shader)
          {
            if (UIMaterialManager.ShouldBatch(batchingGroup))
            {
              sharedMaterial = UIMaterialManager.RetainSharedMaterial(shader, batchingGroup, colour, root);
            }
            else
            {
              sharedMaterial = new Material(shader);
            }
          }
        }
        break;
        
        case BorderType.NineSlice:
        if (atlas)
        {
          Material activeMaterial = atlas.GetActiveMaterial(true);
          if (activeMaterial)
          {
            if (UIMaterialManager.ShouldBatch(batchingGroup))
            {
              sharedMaterial = UIMaterialManager.RetainSharedMaterial(activeMaterial, batchingGroup, colour, root);
            }
            else
            {
              sharedMaterial = new Material(activeMaterial);
            }
            
            // With an override, the atlas material is only used for its texture. The override
            // material replaces it and receives that texture back, so the override shader draws
            // the atlas sprite.
            if (sharedMaterial && atlasOverrideMaterial != null)
            {
              if (UIMaterialManager.ShouldBatch(batchingGroup)) {
                // The pooled atlas material just retained is handed back before the override one
                // is retained in its place.
                MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(sharedMaterial, false);
              }
                
              Texture texture = sharedMaterial.mainTexture;
              if (UIMaterialManager.ShouldBatch(batchingGroup))
              {
                sharedMaterial = UIMaterialManager.RetainSharedMaterial(atlasOverrideMaterial, batchingGroup, colour, root);
              }
              else
              {
                sharedMaterial = new Material(atlasOverrideMaterial);
              }
              sharedMaterial.mainTexture = texture;
            }
          }
        }
        break;
        
        case BorderType.Material:
        if (imageMaterial)
        {
          if (UIMaterialManager.ShouldBatch(batchingGroup))
          {
            sharedMaterial = UIMaterialManager.RetainSharedMaterial(imageMaterial, batchingGroup, colour, root);
          }
          else
          {
            sharedMaterial = new Material(imageMaterial);
          }
        }
        break;
      }
    
      if (meshRenderer)
      {
        meshRenderer.sharedMaterial = sharedMaterial;
      }

      if(sharedMaterial != null)
      {
        // Shader keywords are rewritten from a copy: VERTEX_COLOUR_OFF is removed and
        // VERTEX_COLOUR_ON is added, so the shader uses the mesh's vertex colours.
        var keywords = new List<string>(sharedMaterial.shaderKeywords);
        keywords.Remove("VERTEX_COLOUR_OFF");
        keywords.AddUnique("VERTEX_COLOUR_ON");
        sharedMaterial.shaderKeywords = keywords.ToArray();
      }
    }

    SetMaterialColour ();
    SetMaterialValues ();
  }
  
  /// <summary>
  /// Applies the same halved tint as SetMaterialColour, but to the material the renderer currently
  /// holds.
  /// </summary>
  private void OnColorChanged()
  {	
    if (meshRenderer && meshRenderer.sharedMaterial)
    {
      meshRenderer.sharedMaterial.SetColor("_TintColor", colour * 0.5f);
    }
  }

  // MESH
  protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
  {
    // The drawer is created lazily and kept across rebuilds.
    if (borderDrawer == null)
      borderDrawer = new UIBorderDrawer();
    
    // A None type or a hidden element leaves no mesh, filter or renderer behind; the next visible
    // build recreates them.
    if (type == BorderType.None || !GetIsVisibleInHierarchy())
    {
      if (meshFilter)
      {
        if(Application.isPlaying)
          Destroy(meshFilter);
        else
          DestroyImmediate(meshFilter);
        meshFilter = null;
      }
      
      if (meshRenderer)
      {
        if(Application.isPlaying)
          Destroy(meshRenderer);
        else
          DestroyImmediate(meshRenderer);
        meshRenderer = null;
      }
      
      if (sharedMesh)
      {
        if(Application.isPlaying)
          Destroy(sharedMesh);
        else
          DestroyImmediate(sharedMesh);
          
        sharedMesh = null;
      }
      
      return;
    }
    
    if (sharedMesh == null)
    {
      // MarkDynamic tells Unity the mesh is rewritten often, since each rebuild replaces its data.
      sharedMesh = new Mesh();
      sharedMesh.MarkDynamic();
    }
    
    // An existing MeshFilter or MeshRenderer on the GameObject is reused before a new one is
    // added.
    if (meshFilter == null)
    {
      meshFilter = gameObject.GetComponent<MeshFilter>();
      if (!meshFilter) {
        meshFilter = gameObject.AddComponent<MeshFilter>();
      }
    }
    
    if (meshRenderer == null)
    {
      meshRenderer = gameObject.GetComponent<MeshRenderer>();
      if (!meshRenderer) {
        meshRenderer = gameObject.AddComponent<MeshRenderer>();
      }
    }

    if (meshRenderer) {
      meshRenderer.castShadows = castShadows;
      meshRenderer.receiveShadows = receiveShadows;
    }
    
    // The outer rect is centred on the pivot: pivot (0.5,0.5) with a 200x100 render size gives
    // xMin -100, yMin -50.
    float outer_xMin = -RenderTransform.pivot.x * RenderSize.width;
    float outer_yMin = -RenderTransform.pivot.y * RenderSize.height;
    float outer_width = RenderSize.width;
    float outer_height = RenderSize.height;
    

    UIBorderDrawer.DataIN dataIN = new UIBorderDrawer.DataIN();

    UIBorderDrawer.DataOUT dataOUT = new UIBorderDrawer.DataOUT();
    
    dataIN.atlas = atlas;
    dataIN.atlasSprite = atlasSprite;
    dataIN.border = UIUtility.AdjustForDefinition(border);
    // Vertex colour is halved like the material tint, including alpha.
    dataIN.colour = vertexColour * 0.5f;
    dataIN.fill = fill;
    dataIN.generateUV2 = generateUV2;
    
    // The material is created on the first build if no property change has created it yet.
    if (sharedMaterial == null)
    {
      CreateMaterial ();
    }
    dataIN.material = sharedMaterial;
    
    dataIN.outer = new Rect(outer_xMin, outer_yMin, outer_width, outer_height);
    dataIN.type = type;
    
    borderDrawer.BuildMesh (this, clipStatus, dataIN, ref dataOUT);
    
    // Skew is applied to the drawer's vertex list before it is copied into the mesh.
    if (RenderTransform.skew != Vector2.zero)
    {
      SkewVertices (RenderTransform.skew, dataOUT.meshVertices);
    }
    
    // Clearing first lets vertex and triangle counts change between builds without the mesh
    // rejecting indices that do not match.
    sharedMesh.Clear();
    
    // With no vertices the mesh stays empty, and the renderer's material is not reassigned.
    if (dataOUT.meshVertices.Count > 0)
    {
      sharedMesh.vertices = dataOUT.meshVertices.ToArray();
      sharedMesh.colors = dataOUT.meshColours.ToArray();
      sharedMesh.uv = dataOUT.meshUVs.ToArray();
      sharedMesh.triangles = dataOUT.meshTriangles.ToArray();
      // uv2 is only filled when requested, so the drawer's UV2 list is only read in that case.
      if (dataIN.generateUV2) {
        sharedMesh.uv2 = dataOUT.meshUV2s.ToArray ();        
      }
      
      if (meshRenderer)
      {
        meshRenderer.sharedMaterial = sharedMaterial;
      }
    }
    
    if (meshFilter)
    {
      meshFilter.mesh = sharedMesh;
    }
  }


  /// <summary>
  /// Has an effect only for NineSlice borders. It drops the mesh, the material, both components and
  /// the drawer, so the next BuildMesh rebuilds everything from the current atlas.
  /// </summary>
  public void ReleaseAtlasReferences()
  {
    if (Type == BorderType.NineSlice)
    {
      if (sharedMesh)
        {
          Destroy(sharedMesh);
          sharedMesh = null;
        }
        
        if (sharedMaterial)
        {
          // Pooled material goes back to the manager while it is valid. An owned one is destroyed
          // immediately.
          if (UIMaterialManager.ShouldBatch(batchingGroup)) {
            if (MonoSingletonAuto<UIMaterialManager>.ValidInstance()) 
            {
              MonoSingletonAuto<UIMaterialManager>.Instance.ReleaseSharedMaterial(sharedMaterial, true);
            }
          } else {
            DestroyImmediate(sharedMaterial);
          }
          sharedMaterial = null;
        }
        
        if (meshFilter)
        {
          Destroy(meshFilter);
          meshFilter = null;
        }
        
        if (meshRenderer)
        {
          Destroy(meshRenderer);
          meshRenderer = null;
        }
        
        if (borderDrawer != null)
          borderDrawer = null;

        // The components are looked up again on the GameObject, so ones not held in the fields are
        // removed as well.
        if (gameObject.GetComponent<MeshFilter>())
        {
          Destroy(gameObject.GetComponent<MeshFilter>());
        }
        
        if (gameObject.GetComponent<MeshRenderer>())
        {
          Destroy(gameObject.GetComponent<MeshRenderer>());
        }
    }

  }

  #endregion
}
