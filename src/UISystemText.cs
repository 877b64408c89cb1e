/*
 * Draws a text string by having UISystemFont generate a texture for it, identified by a GPU
 * texture ID, and mapping that texture onto one quad mesh. Each property setter raises
 * NotifyPropertyChanged, and Awake registers subscribers that turn those notifications into
 * invalidations of colour, measure and arrange, or into dedicated handlers. Layout queues the
 * texture twice: MeasureOverride reads back the text size and may compute a fit scale, then
 * ArrangeOverride reads back the texture size and reapplies that scale. BuildMesh turns the sizes
 * into UVs and vertices and clips the quad when needed. OnEnable creates the mesh, material and
 * placeholder texture, OnDisable and OnDestroy release them, and Update polls until the native
 * texture ID is non-zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;

/// <summary>
/// Rendering Process:
/// * Static Constructor set's default font scheme
/// * OnEnable: Create mesh for all instances that are created.
/// * Measure: Queue image generation and retrieves text size.
/// * Arrange: Retrieves texture width and height of queued asset.
/// * Update: Retrieves the gpu id of the texture once it is available.
/// </summary>
public sealed class UISystemText : UIElement
{
    // Text members/events that affect MeasureOverride
    [SerializeField]
    string text = string.Empty;
    /// <summary>
    /// Message key resolved through TextManager.Msg in UpdateTextFromManager; when both the key and
    /// its resolution are non-empty, the result overwrites Text.
    /// </summary>
    [SerializeField]
    string textManagerMessage = string.Empty;
    /// <summary>
    /// Sent to UISystemFont after AdjustFontSize and UIUtility.AdjustForDefinition.
    /// </summary>
    [SerializeField] int fontSize = 16;
    [SerializeField] TextHorizontalAlignmentType textHorizontalAlignment;
    [SerializeField] protected Shader fontShader;
    [SerializeField] bool singleLine;
    [SerializeField] ScaleToFitType scaleToFit;
    [SerializeField] FontSchemeType fontScheme;
    [SerializeField] bool outline;
    [SerializeField] bool bold;
    [SerializeField] bool italic;
    [SerializeField] bool dropShadow;
    [SerializeField] bool castShadows;
    [SerializeField] bool receiveShadows;

    // Colour members/events that don't affect MeasureOverride
    [SerializeField] protected Color fontColour = Color.white;

    /// <summary>
    /// Filled in ArrangeOverride from UISystemFont's texture dimensions and used as the divisor for
    /// the UV extents in BuildMesh; zeroed by CleanupMesh and OnFontSchemeChanged.
    /// </summary>
    [NonSerialized] Size textureSize = new Size(); // Actual texture size (size available)
    [NonSerialized] Mesh mesh; // The mesh that is generated from the font.
    [NonSerialized] IntPtr nativeTexture = IntPtr.Zero;
    [NonSerialized] MeshFilter meshFilter; // The mesh filter on the game object for the font.
    [NonSerialized] MeshRenderer meshRenderer; // The mesh renderer on the game object for the font.
    [NonSerialized] Material material; // The material used.
    [NonSerialized] Texture2D texture; // The texture for the added materials.
    /// <summary>
    /// Key for every UISystemFont call on this instance; zero means the native ID was not yet
    /// available, which Update keeps polling for.
    /// </summary>
    [NonSerialized] int textureID; // GPU ID

    protected bool hasNativeTexture = false;

    /// <summary>
    /// Returned by both layout passes, already multiplied by calculatedScale.
    /// </summary>
    [NonSerialized]Size textSize = new Size(); // Decoded text size. (size of text when rendered)
    /// <summary>
    /// Reset to 1 at the start of each measure; BuildMesh divides textSize by it to get the
    /// unscaled pixel extents back for the UVs.
    /// </summary>
    [NonSerialized] float calculatedScale = 1.0f;
    /// <summary>
    /// Two triangles over corners stored as top-left, top-right, bottom-left, bottom-right; static,
    /// so shared by all instances on the unclipped path.
    /// </summary>
    static int[] meshTriangles = new int[] { 0, 1, 2, 3, 2, 1 };
    /// <summary>
    /// Filled in place on each unclipped build instead of allocating a new array.
    /// </summary>
    [NonSerialized] Vector3[] meshVertices = new Vector3[4];

    /// <summary>
    /// Static, so shared by all instances; stands in for any instance whose scheme is Default.
    /// </summary>
    protected static FontSchemeType defaultFontScheme = FontSchemeType.LightMono;
    /// <summary>
    /// Font name passed to every QueueTexture call.
    /// </summary>
    protected static string defaultFontName = string.Empty;

    /// <summary>
    /// Receives the message key and the resolved text, and returns the string that is assigned to
    /// Text.
    /// </summary>
    public event Func<string, string, string> onFormatTextEvent;

    // Text, bit of logic here as it needs to be validated for markup, but this is not
    // very efficient, so is only done when the value is set.
    public string Text
    {
        get { return text; }
        set
        {
            // Validation rewrites value through ref before the comparison, so both the equality
            // check and the stored text use the validated form.
            UIFont.ValidateString(ref value);
            // Notifying only on change means assigning the same text again triggers no re-layout.
            if (this.text != value)
            {
                this.text = value;
                NotifyPropertyChanged("Text");
            }
        }
    }

    /// <summary>
    /// A change runs UpdateTextFromManager through the subscriber registered in Awake.
    /// </summary>
    public string TextManagerMessage
    {
        get { return textManagerMessage; }
        set
        {
            if (this.textManagerMessage != value)
            {
                this.textManagerMessage = value;
                NotifyPropertyChanged("TextManagerMessage");
            }
        }
    }

    public Shader FontShader
    {
        get { return fontShader; }
        set
        {
            if (fontShader != value)
            {
                fontShader = value;
                NotifyPropertyChanged("FontShader");
            }
        }
    }

    public bool SingleLine
    {
        get { return singleLine; }
        set
        {
            if (singleLine != value)
            {
                singleLine = value;
                NotifyPropertyChanged("SingleLine");
            }
        }
    }

    public ScaleToFitType ScaleToFit
    {
        get { return scaleToFit; }
        set
        {
            if (scaleToFit != value)
            {
                scaleToFit = value;
                NotifyPropertyChanged("ScaleToFit");
            }
        }
    }

    public TextHorizontalAlignmentType TextHorizontalAlignment
    {
        get { return textHorizontalAlignment; }
        set
        {
            if (textHorizontalAlignment != value)
            {
                textHorizontalAlignment = value;
                NotifyPropertyChanged("TextHorizontalAlignment");
            }
        }
    }

    public int FontSize
    {
        get { return fontSize; }
        set
        {
            if (fontSize != value)
            {
                fontSize = value;
                NotifyPropertyChanged("FontSize");
            }
        }
    }

    public Color FontColour
    {
        get { return fontColour; }
        set
        {
            if (fontColour != value)
            {
                fontColour = value;
                NotifyPropertyChanged("FontColour");
            }
        }
    }
    public FontSchemeType FontScheme
    {
        get { return fontScheme; }
        set
        {
            if (fontScheme != value)
            {
                fontScheme = value;
                NotifyPropertyChanged("FontScheme");
            }
        }
    }

    /// <summary>
    /// With fontScheme Default and the initial static default LightMono this returns LightMono; the
    /// layout passes use this value, not the raw field.
    /// </summary>
    public FontSchemeType ResolvedFontScheme
    {
        get { return fontScheme == FontSchemeType.Default ? defaultFontScheme : fontScheme; }
    }

    public bool Outline
    {
        get { return outline; }
        set
        {
            if (outline != value)
            {
                outline = value;
                NotifyPropertyChanged("Outline");
            }
        }
    }

    public bool DropShadow
    {
        get { return dropShadow; }
        set
        {
            if (dropShadow != value)
            {
                dropShadow = value;
                NotifyPropertyChanged("DropShadow");
            }
        }
    }

    public bool Bold
    {
        get { return bold; }
        set
        {
            if (bold != value)
            {
                bold = value;
                NotifyPropertyChanged("Bold");
            }
        }
    }

    public bool Italic
    {
        get { return italic; }
        set
        {
            if (italic != value)
            {
                italic = value;
                NotifyPropertyChanged("Italic");
            }
        }
    }

    public bool CastShadows
    {
        get { return castShadows; }
        set
        {
            if (castShadows != value)
            {
                castShadows = value;
                NotifyPropertyChanged("CastShadows");
            }
        }
    }   

    public bool ReceiveShadows
    {
        get { return receiveShadows; }
        set
        {
            if (receiveShadows != value)
            {
                receiveShadows = value;
                NotifyPropertyChanged("ReceiveShadows");
            }
        }
    }

    /// <summary>
    /// Assigning this does not notify existing instances; they read the new value on their next
    /// measure.
    /// </summary>
    public static FontSchemeType DefaultFontScheme
    {
        get { return defaultFontScheme; }
        set { defaultFontScheme = value; }
    }

    public static string DefaultFontName
    {
        get { return defaultFontName; }
        set { defaultFontName = value; }
    }

    protected override void Awake()
    {
        base.Awake();

        // Registration runs only while the UISystemText bit is clear and sets it at the end; each
        // lambda works on the instance handed to it as x.
        if ((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UISystemText) == 0)
        {
            // These properties change the generated texture, so colour, measure and arrange are
            // all invalidated.
            new PropertyChangedSubscriber<UISystemText>("Text")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange));

            new PropertyChangedSubscriber<UISystemText>("TextManagerMessage")
                .Do(x => x.UpdateTextFromManager());

            new PropertyChangedSubscriber<UISystemText>("SingleLine")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange));

            new PropertyChangedSubscriber<UISystemText>("FontShader")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange));

            new PropertyChangedSubscriber<UISystemText>("ScaleToFit")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange));

            new PropertyChangedSubscriber<UISystemText>("TextHorizontalAlignment")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange));

            new PropertyChangedSubscriber<UISystemText>("FontSize")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange));

            // Colour is applied as material.color in BuildMesh rather than sent to UISystemFont,
            // so no re-measure is requested.
            new PropertyChangedSubscriber<UISystemText>("FontColour")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Arrange));

            // Routed through OnFontSchemeChanged, which also zeroes textureSize before
            // invalidating.
            new PropertyChangedSubscriber<UISystemText>("FontScheme")
                .Do(x => x.OnFontSchemeChanged());

            new PropertyChangedSubscriber<UISystemText>("Outline")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange));

            new PropertyChangedSubscriber<UISystemText>("DropShadow")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange));

            new PropertyChangedSubscriber<UISystemText>("Bold")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange));

            new PropertyChangedSubscriber<UISystemText>("Italic")
                .Do(x => x.Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange));

            // The new value goes to the handler; BuildMesh copies both shadow flags onto the
            // MeshRenderer as well.
            new PropertyChangedSubscriber<UISystemText>("CastShadows")
                .Do(x => x.OnCastShadowsChanged(x.CastShadows));

            new PropertyChangedSubscriber<UISystemText>("ReceiveShadows")
                .Do(x => x.OnReceiveShadowsChanged(x.ReceiveShadows));

            propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UISystemText;
        }

        // InitMesh runs again in OnEnable; its null checks make a second call only refetch the
        // components and re-resolve the message.
        InitMesh();
    }

    /// <summary>
    /// Creates the mesh, material and placeholder texture only when they are missing, so it can run
    /// in both Awake and OnEnable after CleanupMesh.
    /// </summary>
    void InitMesh()
    {
        if (mesh == null)
        {
            mesh = new Mesh();
            // Unity's hint that the mesh vertices will be rewritten often.
            mesh.MarkDynamic();
        }

        meshFilter = gameObject.GetOrAddComponent<MeshFilter>();
        meshRenderer = gameObject.GetOrAddComponent<MeshRenderer>();

        if (material == null)
        {
            // Default shader looked up by name; BuildMesh replaces it with fontShader whenever one
            // is set.
            material = new Material(Shader.Find("SysFont/Unlit Transparent"));

            // Can be 'VERTEX_COLOUR_ON' or 'VERTEX_COLOUR_OFF'.
            var shaderKeywords = new List<string>(material.shaderKeywords);
            // The keyword list is rebuilt so the OFF variant is enabled and the ON variant is not;
            // AddUnique keeps OFF from appearing twice.
            shaderKeywords.Remove("VERTEX_COLOUR_ON");
            shaderKeywords.AddUnique("VERTEX_COLOUR_OFF");
            material.shaderKeywords = shaderKeywords.ToArray();
        }

        if (texture == null)
        {
            FontSchemeType fontScheme = ResolvedFontScheme;
            TextureFormat textureFormat = TextureFormat.Alpha8;
            bool mask = fontScheme == FontSchemeType.DarkMono || fontScheme == FontSchemeType.LightMono ? true : false;

            if (texture == null)
            {
                // A 1x1 Alpha8 texture whose native ID keys the UISystemFont calls; its real
                // dimensions are read back from UISystemFont, not from this object.
                texture = new Texture2D(1, 1, textureFormat, false);
                if (texture)
                {
                    texture.filterMode = FilterMode.Bilinear;
                    texture.wrapMode = TextureWrapMode.Clamp;
                    // Apply(false, true) uploads without mipmaps and drops the CPU-side copy.
                    texture.Apply(false, true);
                    // May still be zero here; Update retries until a non-zero ID appears.
                    textureID = texture.GetNativeTextureID();
                }
            }
        }
        // Resolves a message key set before enabling, so Text is populated from it.
        UpdateTextFromManager();
    }

    /// <summary>
    /// Releases the mesh, material and texture; InitMesh recreates them on the next enable.
    /// </summary>
    void CleanupMesh()
    {
        if(mesh)
        {
            Destroy(mesh);
            mesh = null;
        }

        if(material)
        {
            Destroy(material);
            material = null;
        }

        if(texture)
        {
            // Dequeued before Destroy, while textureID still names a live texture.
            UISystemFont.DequeueTexture(textureID);
            Destroy(texture);
            texture = null;
        }

        textureSize.width = 0;
        textureSize.height = 0;
    }

    /// <summary>
    /// Forces a full re-layout after a scheme change, with textureSize cleared first.
    /// </summary>
    protected void OnFontSchemeChanged()
    {
        textureSize = new Size(0, 0);
        Invalidate(InvalidateFlags.Colour | InvalidateFlags.Measure | InvalidateFlags.Arrange);
    }

    /// <summary>
    /// Polls each frame until the placeholder texture reports a non-zero native ID, then rebuilds
    /// the mesh.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (texture && textureID == 0)
        {
            textureID = texture.GetNativeTextureID();
            if (textureID != 0)
            {
                // Native texture arrived, so make sure we render it.
                InvalidateMesh();
            }
        }
    }

    /// <summary>
    /// Rebuilds what OnDisable destroyed, then invalidates measure so a texture is queued again.
    /// </summary>
    protected override void OnEnable()
    {
        InitMesh();
        Invalidate(InvalidateFlags.Measure);
        base.OnEnable();
    }

    protected override void OnDisable()
    {
        CleanupMesh();
        base.OnDisable();
    }

    protected override void OnDestroy()
    {
        CleanupMesh();
        base.OnDestroy();
    }

    /// <summary>
    /// Clamps the constraint to at most 2048 and truncates it to int, so 3000.7 becomes 2048 and
    /// 300.7 becomes 300.
    /// </summary>
    protected override Size MeasureOverride(Size constraintSize)
    {
        int constraintWidth = (int)Mathf.Min(2048f, constraintSize.width);
        int constraintHeight = (int)Mathf.Min(2048f, constraintSize.height);
        FontSchemeType fontScheme = ResolvedFontScheme;
        // multiLine is true for the two Dark schemes, and mask is true for the two Mono schemes.
        bool multiLine = fontScheme == FontSchemeType.DarkColour || fontScheme == FontSchemeType.DarkMono ? true : false;
        bool mask = fontScheme == FontSchemeType.DarkMono || fontScheme == FontSchemeType.LightMono ? true : false;
        
        // If queuing throws, the text field is replaced with "?" directly, bypassing the setter
        // and its notification, and that is queued instead.
        try
        {
            UISystemFont.QueueTexture(text, defaultFontName, UIUtility.AdjustForDefinition(AdjustFontSize(fontSize)), mask, bold, italic, outline,
                    multiLine, dropShadow, textHorizontalAlignment, !singleLine, constraintWidth, constraintHeight, textureID);
        }
        catch
        {
            // Use fallback texture 
            text = "?";

            UISystemFont.QueueTexture(text, defaultFontName, UIUtility.AdjustForDefinition(AdjustFontSize(fontSize)), mask, bold, italic, outline,
                    multiLine, dropShadow, textHorizontalAlignment, !singleLine, constraintWidth, constraintHeight, textureID);
        }

        // Text dimensions are read back from UISystemFont straight after queuing, keyed by
        // textureID.
        textSize.width = UISystemFont.GetTextWidth(textureID);
        textSize.height = UISystemFont.GetTextHeight(textureID);
        calculatedScale = 1;

        // Fitting only applies to single-line text; otherwise the scale stays 1.
        if (singleLine && scaleToFit != ScaleToFitType.None)
        {
            bool scale = false;
            switch (scaleToFit)
            {
                case ScaleToFitType.Both:
                    scale = true; break;
                case ScaleToFitType.Down:
                    if (textSize.width > constraintWidth || textSize.height > constraintHeight)
                        scale = true;
                    break;
                case ScaleToFitType.Up:
                    // Up scales only when both dimensions are strictly smaller than the
                    // constraint.
                    if (textSize.width < constraintWidth && textSize.height < constraintHeight)
                        scale = true;
                    break;
            }

            if (scale == true)
            {
                // Int divided by float yields a float ratio. Example: constraint 200x40, text
                // 400x20 gives xScale 0.5 and yScale 2; the smaller ratio wins, so the text
                // becomes 200x10 with calculatedScale 0.5, keeping the aspect ratio.
                float xScale = constraintWidth / textSize.width;
                float yScale = constraintHeight / textSize.height;
                if (xScale < yScale)
                {
                    calculatedScale *= xScale;
                    textSize.width *= xScale;
                    textSize.height *= xScale;
                }
                else
                {
                    calculatedScale *= yScale;
                    textSize.width *= yScale;
                    textSize.height *= yScale;
                }
            }
        }

        return textSize;
    }

    /// <summary>
    /// Queues again with the arranged size; the fit scale comes from the preceding measure, so
    /// arrange depends on measure having run first.
    /// </summary>
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        int constraintWidth = (int)Mathf.Min(2048f, arrangeSize.width);
        int constraintHeight = (int)Mathf.Min(2048f, arrangeSize.height);
        IntPtr newNativeTexture = IntPtr.Zero;
        FontSchemeType fontScheme = ResolvedFontScheme;
        bool multiLine = fontScheme == FontSchemeType.DarkColour || fontScheme == FontSchemeType.DarkMono ? true : false;
        TextureFormat textureFormat = TextureFormat.Alpha8;
        bool mask = fontScheme == FontSchemeType.DarkMono || fontScheme == FontSchemeType.LightMono ? true : false;

        if (mask == false)
        {
            textureFormat = TextureFormat.ARGB32;
        }

        try
        {
            UISystemFont.QueueTexture(text, defaultFontName, UIUtility.AdjustForDefinition(AdjustFontSize(fontSize)), mask, bold, italic, outline,
                    multiLine, dropShadow, textHorizontalAlignment, !singleLine, constraintWidth, constraintHeight, textureID);
        }
        catch
        {
            // Use fallback texture 
            text = "?";

            UISystemFont.QueueTexture(text, defaultFontName, UIUtility.AdjustForDefinition(AdjustFontSize(fontSize)), mask, bold, italic, outline,
                    multiLine, dropShadow, textHorizontalAlignment, !singleLine, constraintWidth, constraintHeight, textureID);
        }

        // Texture dimensions for this ID; BuildMesh divides by them to find the fraction of the
        // texture holding text.
        textureSize = new Size()
        {
            width = UISystemFont.GetTextureWidth(textureID),
            height = UISystemFont.GetTextureHeight(textureID)
        };

        // Raw text dimensions times the scale found during measure, so an unchanged layout returns
        // the same size that measure did.
        textSize.width = UISystemFont.GetTextWidth(textureID) * calculatedScale;
        textSize.height = UISystemFont.GetTextHeight(textureID) * calculatedScale;
        
        return textSize;
    }

    /// <summary>
    /// Rebuilds the quad each time; exits early if the mesh was released by CleanupMesh.
    /// </summary>
    protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
    {
        if (mesh == null)
            return;

        // The shader is reselected on every build, so a changed FontShader takes effect on the
        // next mesh rebuild.
        if (fontShader != null)
        {
            material.shader = fontShader;
        }
        else
        {
            material.shader = Shader.Find("SysFont/Unlit Transparent");
        }
        
        if(meshRenderer)
        {
            meshRenderer.castShadows = castShadows;
            meshRenderer.receiveShadows = receiveShadows;
        }

        // Fully clipped or hidden elements end up with an empty mesh, but the renderer shadow
        // flags have already been updated.
        if (clipStatus == UIClipper.ClipStatus.Total || !GetIsVisibleInHierarchy())
        {
            mesh.Clear();
        }
        else
        {
            Vector2[] uvs = new Vector2[4];
            // Example: unscaled text 100x20 (textSize 50x10 at scale 0.5) on a 128x32 texture
            // gives uMax 0.78125 and vMax 0.625, so the text occupies the top-left part of the
            // texture.
            float uMax = (textSize.width / calculatedScale) / textureSize.width;
            float vMax = (textSize.height / calculatedScale) / textureSize.height;
            uvs[0] = new Vector2(0, 1);
            uvs[1] = new Vector2(uMax, 1);
            uvs[2] = new Vector2(0, 1 - vMax);
            uvs[3] = new Vector2(uMax, 1 - vMax);

            // Offsets the quad by the pivot; with pivot.x 0.5 and a width of 200, skewX is -100
            // and width is 100, so the quad spans -100 to 100.
            float skewX = -renderTransform.pivot.x * _renderSize.width;
            float skewY = -renderTransform.pivot.y * _renderSize.height;
            float width = skewX + _renderSize.width;
            float height = skewY + _renderSize.height;

            mesh.Clear();
            // Partially clipped: the quad is cut against the clip polygon, converted into this
            // element's space.
            if (clipStatus == UIClipper.ClipStatus.Partial)
            {
                Vector2[] clipPolygon = UIClipper.ConvertClipPolygonToClipSpace(this, UIManager.GetClipPolygon());
                Vector2[] mPoly = new Vector2[4];
                Vector2[] tPoly = new Vector2[4];
                Vector3[] clippedVertices;
                Vector2[] clippedUVs;
                int[] clippedTriangles;

                mPoly[0].Set(skewX, skewY);
                mPoly[1].Set(width, skewY);
                mPoly[2].Set(width, height);
                mPoly[3].Set(skewX, height);

                // tPoly lists the UVs in the polygon's corner order around the rectangle, while
                // uvs is in the grid order used by meshTriangles.
                tPoly[0] = uvs[0];
                tPoly[1] = uvs[1];
                tPoly[2] = uvs[3];
                tPoly[3] = uvs[2];

                UIClipper.ClipVertices(mPoly, tPoly, clipPolygon, out clippedVertices, out clippedUVs, out clippedTriangles, false, false);

                // If clipping yields no vertices, the mesh stays cleared.
                if (clippedVertices != null)
                {
                    mesh.vertices = clippedVertices;
                    mesh.uv = clippedUVs;
                    mesh.triangles = clippedTriangles;
                }
            }
            else
            {
                // The unclipped path flips both vertex y and v together; for example uvs[2].y
                // 0.375 becomes 0.625 and uvs[0].y 1 becomes 0.
                skewY = -skewY; height = -height;
                    
                uvs[0].y = 1.0f - uvs[0].y;
                uvs[1].y = 1.0f - uvs[1].y;
                uvs[2].y = 1.0f - uvs[2].y;
                uvs[3].y = 1.0f - uvs[3].y;

                // Corner order matches meshTriangles: {0,1,2} and {3,2,1} cover the quad.
                meshVertices[0] = new Vector3(skewX, skewY);
                meshVertices[1] = new Vector3(width, skewY);
                meshVertices[2] = new Vector3(skewX, height);
                meshVertices[3] = new Vector3(width, height);

                mesh.vertices = meshVertices;
                mesh.uv = uvs;
                mesh.triangles = meshTriangles;
            }

            meshFilter.mesh = mesh;

            if(material)
            {
                // The ID is re-read here in case it became available since the last update.
                if (texture) textureID = texture.GetNativeTextureID();
                material.mainTexture = texture;
                material.color = fontColour;
            }

            // Called on every visible build with the current ID.
            UISystemFont.UpdateQueuedTexture(textureID);
            meshRenderer.sharedMaterial = material;
        }
    }

    /// <summary>
    /// An empty key or an empty resolution leaves Text unchanged; a non-empty result is validated
    /// here and again by the Text setter.
    /// </summary>
    void UpdateTextFromManager()
    {
        if (this.textManagerMessage != string.Empty)
        {
            var resolvedtext = TextManager.Msg(textManagerMessage);
            if (resolvedtext != string.Empty)
            {
                UIFont.ValidateString(ref resolvedtext);
                if (onFormatTextEvent != null)
                    this.Text = onFormatTextEvent(textManagerMessage, resolvedtext);
                else
                    this.Text = resolvedtext;
            }
        }
    }

    /// <summary>
    /// Returns the fontSize field; every caller passes that same field, so the result equals the
    /// argument.
    /// </summary>
    private int AdjustFontSize(int pointSize)
    {
        return fontSize;
    }

    /// <summary>
    /// Mono schemes set the mask flag and Dark schemes set the multiLine flag in the layout passes;
    /// Default resolves to the static default scheme.
    /// </summary>
    public enum FontSchemeType
    {
        Default,
        LightMono,
        DarkMono,
        LightColour,
        DarkColour
    }

    /// <summary>
    /// Only used when SingleLine is set; MeasureOverride ignores it otherwise.
    /// </summary>
    public enum ScaleToFitType
    {
        /// <summary>Do not scale to the available width of any height.</summary>    
        None,
        /// <summary>Only scale down the available width if it's too big.</summary>    
        Down,
        /// <summary>Only scale up to the available width if it's small enough.</summary>    
        Up,
        /// <summary>Scale up or down to the available width.</summary>    
        Both
    }

    /// <summary>
    /// Passed unchanged to UISystemFont.QueueTexture in both layout passes.
    /// </summary>
    public enum TextHorizontalAlignmentType
    {
        Left,
        Center,
        Right,
        Justify
    }
}
