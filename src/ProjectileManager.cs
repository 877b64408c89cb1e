/*
 * Loads projectile definitions from a server JSON file and, on request, loads the prefabs they
 * name and builds per-ID lookup tables for prefabs, sprite, scale, flight audio, damage type and
 * homing behaviour. LoadData must have delivered its data before LoadProjectiles runs, because the
 * loading coroutine reads projectileDefsMap and the parameterless overload reads projectileDefs.
 * Each load fills a fresh asset blob, waits for it, unloads the previous blob, rebuilds every
 * table, touches the prefabs' materials and then calls back. Separately, enemy projectiles are
 * tracked in a set that CalculateHazardWeight scores by distance and that is emptied when the
 * level-exit event fires.
 */
using UnityEngine;
using System; 
using System.Collections.Generic;
using System.Collections;
using System.Linq;

// Global access

public sealed class ProjectileManager : MonoSingletonAuto<ProjectileManager>
{
    /// <summary>
    /// One entry of ProjectileDefs.JSON. After deserialization its string fields, except
    /// friendlyID, are replaced by what GlobalStringCache.String returns for them, keyed by this
    /// type and a per-field label.
    /// </summary>
    [Serializable]
    public class ProjectileDef : ISerializationCallbackReceiver
    {
        public string friendlyID;
        public string muzzleFlashPrefabPath;
        public string projectilePrefabPath;
        public string projectileDamageType;
        public float spriteScale;
        public string sprite;
        public string impactPrefabPath;
        public string audioFlight;
        public string homingBehaviour;

        public void OnBeforeSerialize()
        {
        }
        
        public void OnAfterDeserialize()
        {
            muzzleFlashPrefabPath = GlobalStringCache.String(muzzleFlashPrefabPath, typeof(ProjectileDef), "muzzleFlashPrefabPath\t");
            projectilePrefabPath = GlobalStringCache.String(projectilePrefabPath, typeof(ProjectileDef), "projectilePrefabPath\t");
            projectileDamageType = GlobalStringCache.String(projectileDamageType, typeof(ProjectileDef), "projectileDamageType\t");
            sprite = GlobalStringCache.String(sprite, typeof(ProjectileDef), "sprite\t\t\t\t");
            impactPrefabPath = GlobalStringCache.String(impactPrefabPath, typeof(ProjectileDef), "impactPrefabPath\t\t");
            audioFlight = GlobalStringCache.String(audioFlight, typeof(ProjectileDef), "audioFlight\t\t\t");
            homingBehaviour = GlobalStringCache.String(homingBehaviour, typeof(ProjectileDef), "homingBehaviour\t\t");
        }
    }

    /// <summary>
    /// Passed as the second type argument to ZALVATIAJson.ToObject when the definitions file is
    /// parsed into a List&lt;ProjectileDef&gt;.
    /// </summary>
    public class ListProjectileDef
    {
        public List<ProjectileDef> data;
    }

    public List<ProjectileDef> projectileDefs;
    /// <summary>
    /// Keyed by friendlyID. It is filled with the indexer, so if two definitions share an ID the
    /// later one replaces the earlier one here, while projectileDefs keeps both.
    /// </summary>
    public Dictionary<string, ProjectileDef> projectileDefsMap;
    /// <summary>
    /// Blob holding the prefabs of the current load. It is replaced by each load and unloaded by
    /// UnloadProjectilesAsync.
    /// </summary>
    private AssetBlob projectileAssets;

    /// <summary>
    /// Every table below is rebuilt by each LoadProjectilesAsync. Only the three GameObject tables
    /// are nulled on unload, and only their getters and GetProjectileDefByID check for null, so the
    /// string and float getters need a load to have completed first.
    /// </summary>
    private Dictionary<String, GameObject> projectileIDtoProjectileObj;
    private Dictionary<String, GameObject> projectileIDtoMuzzleFlashObj;
    private Dictionary<String, GameObject> projectileIDtoImpactObj;
    private Dictionary<String, String> projectileIDtoProjectileDamageType;
    private Dictionary<String, float> projectileIDToScale;
    private Dictionary<String, String> projectileIDtoSprite;
    private Dictionary<String, String> projectileIDtoAudioFlight;
    private Dictionary<String, ProjectileDef> projectileIDtoDef;
    private Dictionary<String, String> projectileIDtoHomingBehavior;

    public List<ProjectileDef> ProjectileDefs { get { return projectileDefs; } }

    /// <summary>
    /// Live projectiles owned by enemies or bosses. AddProjectile fills it and
    /// CalculateHazardWeight reads it.
    /// </summary>
    public HashSet<Projectile> projectileList = new HashSet<Projectile>();
    public bool debugRender = false;
    
    public int EnumerateData()
    {
        return 1;
    }

    public void LoadData()
    {
        // The callback runs only when the file arrives, so projectileDefs and projectileDefsMap
        // stay null until then.
        ServerDataExtensions.RequestDataFile2(MonoSingletonAuto<ServerDataManager>.Instance, "ProjectileDefs.JSON", delegate(string data) {
            this.projectileDefs = ZALVATIAJson.ToObject<List<ProjectileDef>, ListProjectileDef>(data, ZALVATIAJson.JsonLib.UnityJson);
            projectileDefsMap = new Dictionary<string, ProjectileDef>();
            foreach (ProjectileDef def in projectileDefs) {
                projectileDefsMap[def.friendlyID] = def;
            }
        });
    }

    public void LoadProjectiles (Action<bool> del)
    {
        // Requests every definition from the last LoadData; projectileDefs must already be set.
        var projectileIDs = (from x in projectileDefs select x.friendlyID).ToList();
        LoadProjectiles(projectileIDs, del);
    }

    public void LoadProjectiles (List<string> projectileIDs, Action<bool> del)
    {
        // Returns at once; del is invoked when the coroutine reaches its end.
        this.StartCoroutine(LoadProjectilesAsync(projectileIDs, del));
    }

    private IEnumerator LoadProjectilesAsync (List<string> projectileIDs, Action<bool> del)
    {
        var debugTimer = new ZALVATIA.Utils.DebugTimeSpan("Projectiles loading");
        AssetBlob prevProjectiles = projectileAssets;
        var newProjectiles = new AssetBlob();

        var loadProjectileDefs = new List<ProjectileDef>();

        foreach (string id in projectileIDs) 
        {
            ProjectileDef pd = null;
            // IDs with no definition are skipped without error, and the load still completes and
            // calls del.
            if (!projectileDefsMap.TryGetValue(id, out pd)) continue;

            loadProjectileDefs.Add(pd);

            newProjectiles.AddAsset(pd.muzzleFlashPrefabPath);
            newProjectiles.AddAsset(pd.projectilePrefabPath);
            // Muzzle flash and projectile paths are always queued, the impact path only when it is
            // non-empty.
            if (pd.impactPrefabPath != null && pd.impactPrefabPath != String.Empty)
            {
                newProjectiles.AddAsset(pd.impactPrefabPath);
            }
        }

        yield return this.StartCoroutine(newProjectiles.LoadAndYield(false));

        // The old blob is unloaded only after the new one has loaded.
        if (prevProjectiles != null)
        {
            prevProjectiles.Unload();
        }

        projectileAssets = newProjectiles;

        // The tables are replaced wholesale, so IDs from an earlier load that are absent from this
        // list vanish from every lookup.
        projectileIDtoMuzzleFlashObj = new Dictionary<String, GameObject>();
        projectileIDtoProjectileObj = new Dictionary<String, GameObject>();
        projectileIDtoImpactObj = new Dictionary<String, GameObject>();
        projectileIDtoProjectileDamageType = new Dictionary<String, string>();
        projectileIDtoAudioFlight = new Dictionary<String, string>();
        projectileIDToScale = new Dictionary<String, float>();
        projectileIDtoSprite = new Dictionary<String, string>();
        projectileIDtoDef = new Dictionary<String, ProjectileDef>();
        projectileIDtoHomingBehavior = new Dictionary<String, String>();

        foreach (ProjectileDef pd in loadProjectileDefs)
        {
            // Each ContainsKey guard makes the first occurrence win when projectileIDs names an ID
            // twice, instead of letting Add throw.
            if (!projectileIDtoDef.ContainsKey(pd.friendlyID))
            {
                projectileIDtoDef.Add(pd.friendlyID, pd);
            }

            AssetRef pAssetRef = projectileAssets.GetAssetRef(pd.muzzleFlashPrefabPath);   
            GameObject muzzleFlashObj;
            // A missing asset, or one that is not a GameObject, leaves no entry, so the matching
            // getter returns null for that ID.
            if (pAssetRef != null)
            {
                muzzleFlashObj = pAssetRef.Asset as GameObject;

                if (muzzleFlashObj != null && !projectileIDtoMuzzleFlashObj.ContainsKey(pd.friendlyID))
                {
                    projectileIDtoMuzzleFlashObj.Add(pd.friendlyID, muzzleFlashObj);
                }
            }
            
            pAssetRef = projectileAssets.GetAssetRef(pd.projectilePrefabPath);
            if (pAssetRef != null)
            {
                GameObject projectileObj = pAssetRef.Asset as GameObject;
                if (projectileObj != null && !projectileIDtoProjectileObj.ContainsKey(pd.friendlyID))
                {
                    projectileIDtoProjectileObj.Add(pd.friendlyID, projectileObj);
                }
            }

            // Scale is stored only when positive: a spriteScale of 0.5 is kept, while 0 or a
            // negative value leaves GetSpriteScaleByID falling back to 1.0.
            if (!projectileIDToScale.ContainsKey(pd.friendlyID) && pd.spriteScale > 0.0f)
            {
                projectileIDToScale.Add(pd.friendlyID, pd.spriteScale);
            }

            if (!projectileIDtoSprite.ContainsKey(pd.friendlyID) && pd.sprite != null && pd.sprite != String.Empty)
            {
                projectileIDtoSprite.Add(pd.friendlyID, pd.sprite);
            }

            if (pd.impactPrefabPath != null && pd.impactPrefabPath != String.Empty)
            {
                pAssetRef = projectileAssets.GetAssetRef(pd.impactPrefabPath);
                if (pAssetRef != null)
                {
                    GameObject impactObj = pAssetRef.Asset as GameObject;
                    if (impactObj != null && !projectileIDtoImpactObj.ContainsKey(pd.friendlyID))
                    {
                        projectileIDtoImpactObj.Add(pd.friendlyID, impactObj);
                    }
                }
            }
            
            // Damage type and homing behaviour are stored even when null or empty, unlike sprite
            // and flight audio, so their getters can return null.
            if (!projectileIDtoProjectileDamageType.ContainsKey(pd.friendlyID))
            {
                projectileIDtoProjectileDamageType.Add(pd.friendlyID, pd.projectileDamageType);
            }

            if (!projectileIDtoAudioFlight.ContainsKey(pd.friendlyID) && pd.audioFlight != null && pd.audioFlight != String.Empty)
            {
                projectileIDtoAudioFlight.Add(pd.friendlyID, pd.audioFlight);
            }

            if (!projectileIDtoHomingBehavior.ContainsKey(pd.friendlyID))
            {
                projectileIDtoHomingBehavior.Add(pd.friendlyID, pd.homingBehaviour);
            }
        }

        // Runs after the tables are filled, because warm-up reads the prefabs back through the ID
        // getters.
        WarmUpProjectileAssets(loadProjectileDefs);
        

        debugTimer.Log();

        // del always receives false on completion.
        del(false);
    }

    /// <summary>
    /// Only the asset blob and the three prefab tables are cleared. Sprite, scale, audio, damage
    /// type, homing and definition tables keep their values. The coroutine ends without yielding a
    /// frame.
    /// </summary>
    public IEnumerator UnloadProjectilesAsync ()
    {
        if (this.projectileAssets != null)
        {
            this.projectileAssets.Unload();
        }
        this.projectileAssets = null;

        this.projectileIDtoMuzzleFlashObj = null;
        this.projectileIDtoProjectileObj = null;
        this.projectileIDtoImpactObj = null;

           yield break;
    }

    /// <summary>
    /// A non-null id is required, since Dictionary.TryGetValue throws on a null key.
    /// </summary>
    public GameObject GetMuzzleFlashPrefabByID (string id)
    {
        if (this.projectileIDtoMuzzleFlashObj == null) {
            return null;
        }

        GameObject found;
        if (this.projectileIDtoMuzzleFlashObj.TryGetValue(id, out found))
        {
            return found;
        }

        return null;
    }
    
    /// <summary>
    /// Returns String.Empty for an unknown ID, but returns a stored null if the definition had no
    /// damage type.
    /// </summary>
    public string GetProjectileDamageTypeByID (string id)
    {
        string found = String.Empty;
        if (projectileIDtoProjectileDamageType.TryGetValue(id, out found))
        {
            return found;
        }
        
        return String.Empty;
    }

    public string GetProjectileHomingBehaviourByID(string id)
    {
        string found = String.Empty;
        if (projectileIDtoHomingBehavior.TryGetValue(id, out found))
        {
            return found;
        }

        return String.Empty;
    }

    public string GetAudioFlightByID (string id)
    {
        string found = String.Empty;
        if (projectileIDtoAudioFlight.TryGetValue(id, out found))
        {
            return found;
        }
        
        return String.Empty;
    }

    public string GetSpriteByID (string id)
    {
        string found = String.Empty;
        if (projectileIDtoSprite.TryGetValue(id, out found))
        {
            return found;
        }
        
        return String.Empty;
    }

    /// <summary>
    /// An unknown ID, or one whose scale was not positive, yields 1.0.
    /// </summary>
    public float GetSpriteScaleByID (string id)
    {
        float found = 1.0f;
        if (projectileIDToScale.TryGetValue(id, out found))
        {
            return found;
        }

        return 1.0f;
    }

    public GameObject GetProjectilePrefabByID (string id)
    {
        // Rejects null or empty IDs before the lookup, so a null key never reaches TryGetValue.
        if (string.IsNullOrEmpty(id)) { return null; }
        if (this.projectileIDtoProjectileObj == null) {
            return null;
        }

        GameObject found;
        if (this.projectileIDtoProjectileObj.TryGetValue(id, out found))
        {
            return found;
        }

        return null;
    }
    
    public GameObject GetProjectileImpactPrefabByID (string id)
    {
        if (string.IsNullOrEmpty(id)) { return null; }
        if (this.projectileIDtoImpactObj == null) {
            return null;
        }

        GameObject found;
        if (this.projectileIDtoImpactObj.TryGetValue(id, out found))
        {
            return found;
        }
        
        return null;
    }

    public ProjectileDef GetProjectileDefByID (string id)
    {
        if (string.IsNullOrEmpty(id)) { return null; }
        if (this.projectileIDtoDef == null) {
            return null;
        }
        
        ProjectileDef found;
        if (this.projectileIDtoDef.TryGetValue(id, out found))
        {
            return found;
        }
        
        return null;
    }

    /// <summary>
    /// Subscribes to level exit on Awake so the tracked projectile set is cleared between levels.
    /// </summary>
    public void Awake ()
    {
        var OnExitDelegate = new ZALVATIA.EventSet.EventDelegate(delegate(MonoBehaviour obj, EventArgs args) {
            OnStartLevelExit(); 
        });
        EventManager.AddListener("OnStartLevelExit", OnExitDelegate);
    }

    public void AddProjectile(Projectile proj)
    {
        // Projectiles of other owner types are ignored, so they never count toward hazard weight.
        if(proj.ownerType == Weapon.OwnerType.Enemy ||
           proj.ownerType == Weapon.OwnerType.EnemyBoss)
        {
            if(!projectileList.Contains(proj))
                projectileList.Add(proj);
        }
    }

    public void RemoveProjectile(Projectile proj)
    {
        projectileList.Remove(proj);
    }

    /// <summary>
    /// Sums a linear falloff over squared XZ distance for each tracked projectile inside
    /// MinDistanceSq. For example, with MinDistanceSq 16, a projectile 2 units away gives d = 4 and
    /// adds 1 − 4/16 = 0.75. One exactly 4 units away adds nothing, and one on the point adds 1. A
    /// MinDistanceSq of zero or less always gives 0.
    /// </summary>
    public float CalculateHazardWeight(Vector3 vPointOfInterest, float MinDistanceSq)
    {
        float hazardWeight = 0;
        foreach(Projectile p in projectileList)
        {
            float d = ZALVATIA.Math.sqrMagnitudeXZ(p.transform.position - vPointOfInterest);
            if(d < MinDistanceSq)
                hazardWeight += (1.0f - d / MinDistanceSq);   
        }
        return hazardWeight;
    }

    private void OnStartLevelExit()
    {
        projectileList.Clear();
    }

    #region Asset precalculation
    /// <summary>
    /// Collects each loaded projectile's warm-up VFX, muzzle flash and impact prefabs and passes
    /// them to GameAssetManager.TouchMaterials, keeping one object per name.
    /// </summary>
    private void WarmUpProjectileAssets(List<ProjectileDef> defs)
    {
        // objs is not cleared between definitions, so it accumulates. The name check below still
        // keeps each name only once.
        List<GameObject> objs = new List<GameObject>(16);
        Dictionary<string, GameObject> uniqueItems = new Dictionary<string, GameObject>(64);

        foreach (var def in defs)
        {
            GameObject prefab = GetProjectilePrefabByID(def.friendlyID);
            if (prefab == null) continue;

            // includeInactive finds a Projectile component even on a disabled child of the prefab.
            var projectile = prefab.GetComponentInChildren<Projectile>(includeInactive: true);
            if (projectile == null) continue;

            projectile.EnumerateWarmUpVFX(objs);
            objs.Add(GetMuzzleFlashPrefabByID(def.friendlyID));
            // Either getter may return null; such entries are skipped in the loop below.
            objs.Add(GetProjectileImpactPrefabByID(def.friendlyID));

            foreach (var obj in objs)
            {
                if (obj == null) continue;

                // Deduplicates by object name, so distinct objects that share a name are
                // represented by the first one seen.
                if (uniqueItems.ContainsKey(obj.name)) continue;
                uniqueItems[obj.name] = obj;
            }
        }

        MonoSingletonAuto<GameAssetManager>.Instance.TouchMaterials(uniqueItems.Values.ToList());
    }
    #endregion
}
