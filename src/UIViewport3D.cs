/*
 * Shows a 3D camera's view inside a UI element. In Camera mode, the camera's viewport rect is
 * fitted to the element's screen rect. In RenderTexture mode, or in the editor with preview on,
 * the camera renders into a texture drawn on a quad mesh built here. Property setters raise change
 * notifications, and the handlers registered in Awake create or tear down the texture, material
 * and mesh. LateUpdate places the viewport, optionally derives the FOV from the element width and
 * renders manually. BuildMesh then draws the resulting texture, clipped when partly hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIViewport3D : UIDecorator {
    /// <summary>
    /// LockToElement recentres the camera on x/y and sets its FOV from the element's width every
    /// LateUpdate; Free leaves the camera as configured.
    /// </summary>
    public enum CameraLockType {
        Free,
        LockToElement,
    }
    public enum RenderModeType {
        Camera,
        RenderTexture
    }
    [SerializeField]
    protected Camera viewCamera;
    [SerializeField]
    protected CameraLockType cameraLock;
    [SerializeField]
    protected TransparencySortMode sortMode;
    [SerializeField]
    protected bool fixedAspect;
    [SerializeField]
    protected RenderModeType renderMode;
    [SerializeField]
    protected Shader renderShader;
    [SerializeField]
    protected int renderSize = 1024;
    [SerializeField]
    protected bool editorPreview = true;
    private UIRoot uiRoot;
    private RenderTexture renderTexture;
    private Material imageMaterial;
    private Mesh mesh;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    /// <summary>
    /// Remembers whether the camera object was active, so switching back to Camera mode restores
    /// that state.
    /// </summary>
    private bool viewCameraEnabled = true;
    /// <summary>
    /// Reused buffer for the unclipped quad's four corners.
    /// </summary>
    private Vector3[] meshVertices = new Vector3[4];
    /// <summary>
    /// Two triangles over corners in the order bottom-left, bottom-right, top-left, top-right, as
    /// filled in BuildMesh.
    /// </summary>
    private static int[] meshTriangles = new int[] { 0, 1, 2, 3, 2, 1 };

    protected override void Awake() {
        base.Awake();
        // The flag bit keeps these handlers from being registered again once set. RenderSize and
        // RenderShader share the recreate handler. CameraLock, SortMode and FixedAspect have none
        // because LateUpdate reads them every frame.
        if ((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UIViewport3D) == 0) {
            new ZALVATIA.PropertyChangedSubscriber<UIViewport3D>("EditorPreview").Do(x => x.OnEditorPreview());
            new ZALVATIA.PropertyChangedSubscriber<UIViewport3D>("ViewCamera").Do(x => x.OnViewCamera());
            new ZALVATIA.PropertyChangedSubscriber<UIViewport3D>("RenderMode").Do(x => x.OnRenderMode());
            new ZALVATIA.PropertyChangedSubscriber<UIViewport3D>("RenderSize").Do(x => x.OnRenderRecreate());
            new ZALVATIA.PropertyChangedSubscriber<UIViewport3D>("RenderShader").Do(x => x.OnRenderRecreate());
            propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UIViewport3D;
        }
    }

    private void Start() {
        // Cached for LimitSize in LateUpdate.
        uiRoot = Root.GetComponent<UIRoot>();
        if (viewCamera) {
            viewCameraEnabled = viewCamera.gameObject.activeInHierarchy;
            // In texture mode, the Camera component is disabled so it does not render on its own;
            // LateUpdate calls Render explicitly instead.
            if (renderMode == RenderModeType.RenderTexture) {
                viewCamera.GetComponent<Camera>().enabled = false;
                CreateRenderObjects();
            }
            else if (Application.isPlaying) {
                viewCamera.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Each setter notifies only when the value actually changes, so reassigning the same value
    /// triggers no rebuild.
    /// </summary>
    public Camera ViewCamera {
        get {
            return viewCamera;
        }
        set {
            if (viewCamera != value) {
                viewCamera = value;
                NotifyPropertyChanged("ViewCamera");
            }
        }
    }

    public CameraLockType CameraLock {
        get {
            return cameraLock;
        }
        set {
            if (cameraLock != value) {
                cameraLock = value;
                NotifyPropertyChanged("CameraLock");
            }
        }
    }

    public TransparencySortMode SortMode {
        get {
            return sortMode;
        }
        set {
            if (sortMode != value) {
                sortMode = value;
                NotifyPropertyChanged("SortMode");
            }
        }
    }

    public RenderModeType RenderMode {
        get {
            return renderMode;
        }
        set {
            if (renderMode != value) {
                renderMode = value;
                NotifyPropertyChanged("RenderMode");
            }
        }
    }

    public int RenderSize {
        get {
            return renderSize;
        }
        set {
            if (renderSize != value) {
                renderSize = value;
                NotifyPropertyChanged("RenderSize");
            }
        }
    }

    public Shader RenderShader {
        get {
            // Lazily falls back to a shader found by name and caches it in the field.
            if (renderShader == null) {
                renderShader = Shader.Find("ZALVATIA/GUI/Diffuse");
            }
            return renderShader;
        }
        set {
            if (renderShader != value) {
                renderShader = value;
                NotifyPropertyChanged("RenderShader");
            }
        }
    }

    public bool FixedAspect {
        get {
            return fixedAspect;
        }
        set {
            if (fixedAspect != value) {
                fixedAspect = value;
                NotifyPropertyChanged("FixedAspect");
            }
        }
    }

    public bool EditorPreview {
        get {
            return editorPreview;
        }
        set {
            if (editorPreview != value) {
                editorPreview = value;
                NotifyPropertyChanged("EditorPreview");
            }
        }
    }

    protected override void OnDestroy() {
        // Releases the generated texture, material and mesh before base teardown.
        DestroyRenderObjects();
        base.OnDestroy();
    }

    private void LateUpdate() {
        if (viewCamera && Root) {
            float cameraZ = 1;
            Rect rect = UIUtility.CalculateRenderRect(this);
            Size screenSize = new Size(Screen.width, Screen.height);
            float screenAspect = screenSize.width / screenSize.height;
            float minWidth = Root.MinWidth;
            // Unity's fieldOfView is vertical. Here, x is half the horizontal angle subtended by
            // the element at distance l, and dividing its tangent by the aspect converts it. For a
            // 200x100 rect at l=100: tan x=1, aspect 2, FOV = 2·atan(0.5) ≈ 53.1°.
            if (cameraLock == CameraLockType.LockToElement) {
                Vector3 pos = viewCamera.transform.localPosition;
                pos.x = 0;
                pos.y = 0;
                viewCamera.transform.localPosition = pos;
                float rectAspect = rect.width / rect.height;
                // World z distance from the camera to the element.
                float l = viewCamera.transform.position.z - transform.position.z;
                float x = Mathf.Atan((0.5f * rect.width) / (l));
                float fov = 0;
                if (fixedAspect) {
                    fov = Mathf.Atan(Mathf.Tan(x) / -1.1f) * 2 * Mathf.Rad2Deg;
                }
                else {
                    fov = Mathf.Atan(Mathf.Tan(x) / rectAspect) * 2 * Mathf.Rad2Deg;
                }
                viewCamera.fieldOfView = fov;
            }
            // The viewport is normalised against the root's limited size: x and width as fractions
            // of width, y measured from the bottom edge with a negative height.
            screenSize = uiRoot.LimitSize(Screen.width, Screen.height);
            viewCamera.rect = new Rect(rect.x / screenSize.width, (screenSize.height - rect.y + rect.height) / screenSize.height, rect.width / screenSize.width, -rect.height / screenSize.height);
            viewCamera.transparencySortMode = sortMode;
            // Also renders in edit mode when previewing, even in Camera mode.
            if (renderMode == RenderModeType.RenderTexture || (!Application.isPlaying && editorPreview)) {
                if (viewCamera.gameObject.activeInHierarchy) {
                    // Recreated lazily if torn down by a handler or never built.
                    if (!renderTexture) {
                        CreateRenderObjects();
                    }
                    if (renderTexture) {
                        // The camera's rect, aspect and the active render target are saved and
                        // restored around the render. The texture render fills the whole texture
                        // at the element's aspect, and the Camera-mode settings survive for the
                        // next frame.
                        Rect oldRect = viewCamera.rect;
                        RenderTexture activeRenderTexture = RenderTexture.active;
                        float oldAspect = viewCamera.aspect;
                        rect = UIUtility.CalculateRenderRectNoTransform(this);
                        viewCamera.rect = new Rect(0, 0, 1, 1);
                        // Abs because render rect heights can be negative.
                        viewCamera.aspect = rect.width / Mathf.Abs(rect.height);
                        RenderTexture.active = viewCamera.targetTexture;
                        viewCamera.Render();
                        RenderTexture.active = activeRenderTexture;
                        viewCamera.rect = oldRect;
                        viewCamera.aspect = oldAspect;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Can be called repeatedly, because each object is created only when missing and existing
    /// MeshFilter/MeshRenderer components are reused. It runs only under the same condition
    /// LateUpdate uses for rendering. The texture is square, with a 16-bit depth buffer, and
    /// becomes the camera's target.
    /// </summary>
    private void CreateRenderObjects() {
        if (renderMode == RenderModeType.RenderTexture || (!Application.isPlaying && editorPreview)) {
            if (mesh == null) {
                mesh = new Mesh();
                mesh.MarkDynamic();
            }
            if (meshFilter == null) {
                meshFilter = gameObject.GetComponent<MeshFilter>();
                if (!meshFilter) {
                    meshFilter = gameObject.AddComponent<MeshFilter>();
                }
            }
            if (meshRenderer == null) {
                meshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (!meshRenderer) {
                    meshRenderer = gameObject.AddComponent<MeshRenderer>();
                }
            }
            if (!renderTexture) {
                renderTexture = new RenderTexture(UIUtility.AdjustForDefinition(renderSize), UIUtility.AdjustForDefinition(renderSize), 16);
                renderTexture.Create();
                viewCamera.targetTexture = renderTexture;
            }
            if (!imageMaterial) {
                imageMaterial = new Material(RenderShader);
                if (imageMaterial) {
                    imageMaterial.mainTexture = renderTexture;
                    // The shader keyword list is rewritten to turn vertex colour off; AddUnique
                    // avoids a duplicate entry.
                    List<string> keywords = new List<string>(imageMaterial.shaderKeywords);
                    keywords.Remove("VERTEX_COLOUR_ON");
                    keywords.AddUnique("VERTEX_COLOUR_OFF");
                    imageMaterial.shaderKeywords = keywords.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Unity's deferred Destroy is only allowed in play mode, so edit mode uses DestroyImmediate.
    /// </summary>
    private void DestroyRenderObjects() {
        if (renderTexture) {
            if (viewCamera) {
                // Detach first so the camera does not keep targeting a destroyed texture.
                viewCamera.targetTexture = null;
            }
            if (Application.isPlaying) {
                Destroy(renderTexture);
            }
            else {
                DestroyImmediate(renderTexture);
            }
            renderTexture = null;
        }
        if (imageMaterial) {
            if (Application.isPlaying) {
                Destroy(imageMaterial);
            }
            else {
                DestroyImmediate(imageMaterial);
            }
            imageMaterial = null;
        }
        if (mesh) {
            if (Application.isPlaying) {
                Destroy(mesh);
            }
            else {
                DestroyImmediate(mesh);
            }
            mesh = null;
            // Only references are cleared; the added components stay on the object and are found
            // again by CreateRenderObjects.
            meshRenderer = null;
            meshFilter = null;
        }
    }

    private void OnViewCamera() {
        if (viewCamera) {
            viewCameraEnabled = viewCamera.gameObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// Switching to Camera restores the remembered active state and keeps render objects while
    /// editor preview still needs them. Switching to RenderTexture deactivates the camera object,
    /// builds the objects and requests a mesh rebuild.
    /// </summary>
    private void OnRenderMode() {
        if (viewCamera) {
            if (renderMode == RenderModeType.Camera) {
                viewCamera.gameObject.SetActive(viewCameraEnabled);
                if (!editorPreview) {
                    DestroyRenderObjects();
                }
            }
            else {
                viewCamera.gameObject.SetActive(false);
                CreateRenderObjects();
                Invalidate(InvalidateFlags.Mesh);
            }
        }
    }

    /// <summary>
    /// Size and shader are baked into the texture and material at creation, so both are rebuilt.
    /// </summary>
    private void OnRenderRecreate() {
        DestroyRenderObjects();
        CreateRenderObjects();
        Invalidate(InvalidateFlags.Mesh);
    }

    private void OnEditorPreview() {
        if (!editorPreview) {
            DestroyRenderObjects();
        }
        else {
            Invalidate(InvalidateFlags.Mesh);
            CreateRenderObjects();
        }
    }

    /// <summary>
    /// Runs only once a render texture exists. A fully clipped or hidden element gets an empty
    /// mesh.
    /// </summary>
    protected override void BuildMesh(UIClipper.ClipStatus clipStatus) {
        if (renderTexture) {
            CreateRenderObjects();

            if (clipStatus == UIClipper.ClipStatus.Total || !GetIsVisibleInHierarchy()) {
                mesh.Clear();
                return;
            }
            Vector2[] meshUvs = new Vector2[4];
            meshUvs[0] = new Vector2(0, 0);
            meshUvs[1] = new Vector2(1, 0);
            meshUvs[2] = new Vector2(0, 1);
            meshUvs[3] = new Vector2(1, 1);

            float px0, py0, px1, py1;
            // The quad spans the render size offset by the pivot: pivot (0.5,0.5) and size 200x100
            // give x -100..100, y -50..50.
            px0 = -renderTransform.pivot.x * _renderSize.width;
            py0 = -renderTransform.pivot.y * _renderSize.height;
            px1 = px0 + _renderSize.width;
            py1 = py0 + _renderSize.height;

            mesh.Clear();
            if (clipStatus == UIClipper.ClipStatus.Partial) {
                Vector2[] clipPolygon = UIClipper.ConvertClipPolygonToClipSpace(this, UIManager.GetClipPolygon());
                Vector2[] vertices = new Vector2[4];
                Vector2[] uvs = new Vector2[4];
                Vector3[] meshVertices;
                Vector2[] meshUVs;
                int[] meshTriangles;
                // Corners go around the rectangle, so uvs 2 and 3 are swapped to keep (px1,py1)
                // paired with (1,1). ClipVertices returns new vertex, uv and triangle arrays. If
                // it returns null vertices, the mesh stays empty.
                vertices[0].Set(px0, py0);
                vertices[1].Set(px1, py0);
                vertices[2].Set(px1, py1);
                vertices[3].Set(px0, py1);
                uvs[0] = meshUvs[0];
                uvs[1] = meshUvs[1];
                uvs[2] = meshUvs[3];
                uvs[3] = meshUvs[2];
                Rect worldRect = new Rect(px0, py0, (px1 - px0), (py1 - py0));
                Rect uvRect = new Rect(uvs[0].x, uvs[0].y, uvs[2].x - uvs[0].x, uvs[2].y - uvs[0].y);
                UIClipper.ClipVertices(vertices, uvs, clipPolygon, out meshVertices, out meshUVs, out meshTriangles, false, false);
                if (meshVertices != null) {
                    mesh.vertices = meshVertices;
                    mesh.uv = meshUVs;
                    mesh.triangles = meshTriangles;
                }
            }
            else {
                // The unclipped path negates y and mirrors v before filling the shared vertex
                // buffer.
                py0 = -py0;
                py1 = -py1;
                meshUvs[0].y = 1.0f - meshUvs[0].y;
                meshUvs[1].y = 1.0f - meshUvs[1].y;
                meshUvs[2].y = 1.0f - meshUvs[2].y;
                meshUvs[3].y = 1.0f - meshUvs[3].y;
                meshVertices[0] = new Vector3(px0, py0, 0.0f);
                meshVertices[1] = new Vector3(px1, py0, 0.0f);
                meshVertices[2] = new Vector3(px0, py1, 0.0f);
                meshVertices[3] = new Vector3(px1, py1, 0.0f);
                mesh.vertices = meshVertices;
                mesh.uv = meshUvs;
                mesh.triangles = meshTriangles;
            }
            // Mesh and material are reassigned on every build.
            meshFilter.mesh = mesh;
            meshRenderer.sharedMaterial = imageMaterial;
        }
    }
}
