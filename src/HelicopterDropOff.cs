using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class HelicopterDropOffEnemy
{
    // The available locations to spawn the enemies.
    public enum SpawnLocation 
    { 
        LeftBack = 0, 
        RightBack, 
        LeftForward,
        RightForward,
        LeftForward2,
        RightForward2
    }

    /// <summary>
    /// Four offsets indexed by SpawnLocation; only the first four enum values have an entry here.
    /// </summary>
    public static Vector3[] dropOffsets = 
    {
        new Vector3( 2.13f, -4.7f, 1.85f),
        new Vector3(-2.13f, -4.7f, 0.5f),
        new Vector3( 2.13f, -4.7f, 2.65f),
        new Vector3(-2.13f, -4.7f, 1.3f)
    };
    
    public GameObject spawnNode;
    public SpawnLocation spawnLocation;
    public Vector3 vOffset = Vector3.zero;

    private HelicopterDropOffEnemy()
    {
        spawnNode = null;
        spawnLocation = SpawnLocation.LeftBack;
    }
}

public sealed class HelicopterDropOff : LogicController
{
    enum heliModes
    {
        Unknown = 0,
        Descend,
        SpawnIdle,
        Exit
    }

    public enum exitDirections
    {
        forward,
        left,
        right
    }

    // How long the helicopter waits while dropping off before it may leave
    public float lifetime = 5.0f;

    public float forceDropOffIdleTime = 0f;

    /// <summary>
    /// Indexed by SpawnLocation, so it needs at least as many entries as the highest location used.
    /// </summary>
    public List<Transform> spawnToTransforms = new List<Transform>();	// used to get offsets from different Character Hull pieces
    public HelicopterDropOffEnemy[] spawnEnemies;					// which enemies get spawned from this Heli
    public exitDirections exitDirection;							// which direction should heli exit from?

    Animator animator;
    GameObject helicopter;
    Hashtable stateHash;
    AnimatorStateInfo nextBaseState;
    public ActionSceneCounter actionScene;

    /// state parameters ///
    
    static int exitID = Animator.StringToHash("Exit");
    static int exitDirID = Animator.StringToHash("ExitDir");

    // animator states
    static int descendState = Animator.StringToHash("Base Layer.Descend");
    static int spawnIdleState = Animator.StringToHash("Base Layer.SpawnIdle");
    static int exitState = Animator.StringToHash("Base Layer.Exit");

    protected override void Start()
    {
        base.Start();
        animator = GetComponentInChildren<Animator>();
        helicopter = Helper.FindInChildren(gameObject, "VEH_PoliceHeli");

        // map animator states to logic modes
        stateHash = new Hashtable();
        // Key 0 maps to Unknown so a state hash of 0 is ignored by Update.
        stateHash[0] = (int)heliModes.Unknown;
        stateHash[descendState] = (int)heliModes.Descend;
        stateHash[spawnIdleState] = (int)heliModes.SpawnIdle;
        stateHash[exitState] = (int)heliModes.Exit;

        RegisterLogicMode(
            (int)heliModes.Descend,
            BeginDescend,
            () => { },
            (int x) => { },
            (int x) => { return true; });

        RegisterLogicMode(
            (int)heliModes.SpawnIdle,
            BeginSpawnIdle,
            UpdateSpawnIdle,
            EndSpawnIdle,
            (int x) => { return true; });

        RegisterLogicMode(
            (int)heliModes.Exit,
            BeginExit,
            () => { },
            (int x) => { },
            (int x) => { return true; });

        // deactivate damage redirectors until he's descended
        HitInfoRedirector[] redirectors = GetComponentsInChildren<HitInfoRedirector>();
        foreach (HitInfoRedirector r in redirectors)
        {
            r.enabled = false;
        }

        // default state
        SetLogicMode((int)heliModes.Descend);

        // heli arrival sound
        Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Arrive", helicopter);

          // set up all the spawn nodes, and their properties
        for (int i = 0; i < spawnEnemies.Length; i++)
        {
            // calculate the "real" world-space position of the target drop-off
            Vector3 offset = spawnToTransforms[(int)spawnEnemies[i].spawnLocation].localPosition;
            spawnEnemies[i].spawnNode.transform.position = this.transform.TransformPoint(offset);
            spawnEnemies[i].spawnNode.transform.rotation = this.transform.rotation;
        }

        // Cache off the action scene for this heli
        actionScene = MissionManager.ActiveCoverPoint.actionScene.GetComponent<ActionSceneCounter>();
    }

    protected override void Update()
    {
        if (animator)
        {
            nextBaseState = animator.GetNextAnimatorStateInfo(0);
        }

        // update mode based on animation state
        int newMode = (int)stateHash[nextBaseState.nameHash];
        if (newMode != 0 && newMode != GetLogicMode())
        {
            SetLogicMode(newMode);
        }

        base.Update();
    }

    void BeginDescend(int prevMode)
    {
    }

    void BeginSpawnIdle(int prevMode)
    {
        // Ensure the spawn location offsets are back to what they're meant to be, in case something has moved
        // the heli since being created.
        for (int i = 0; i < spawnEnemies.Length; i++)
        {
            // take the world-space position of the target drop-off, on the ground
            Vector3 offset = spawnToTransforms[(int)spawnEnemies[i].spawnLocation].position;
            // Drops the node to ground height (y = 0) so troops land on the floor instead of at
            // hull height.
            offset.y = 0;
            spawnEnemies[i].spawnNode.transform.position = offset;
            spawnEnemies[i].spawnNode.transform.rotation = this.transform.rotation;
        }

        // ready to spawn the enemies!
        foreach (HelicopterDropOffEnemy enemy in spawnEnemies)
        {
            enemy.spawnNode.gameObject.SetActive(true);
            CharBaseSpawn proxy = enemy.spawnNode.gameObject.GetComponent<CharBaseSpawn>();
            if (proxy)
            {
                proxy.hasSpawned = false;
                // Caps each drop-off proxy at one respawn and spreads first spawns over 0 to 0.25
                // seconds.
                proxy.respawnCount = Mathf.Min(proxy.respawnCount, 1);
                proxy.respawnTime = 0;
                proxy.spawnTime = Mathf.Min(proxy.spawnTime, UnityEngine.Random.Range(0.0f, 0.25f));
            }
        }
    }

    void UpdateSpawnIdle()
    {
        bool spawnComplete = true;

        lifetime -= Time.deltaTime;

        // When we're in the SpawnIdle state waiting for all the pool guys to finish their thing
        // count up how many have been spawned. When they're all done, start the depart timer if we can.
        int numSpawned = 0;
        foreach (HelicopterDropOffEnemy enemy in spawnEnemies)
        {
            GameObject spawnNode = enemy.spawnNode;
            CharBaseSpawn proxy = spawnNode.GetComponent<CharBaseSpawn>();
            if (proxy && proxy.hasSpawned)
            {
                numSpawned++;
            }
        }

        // Without an action scene counter the drop-off is treated as complete immediately.
        if (actionScene != null)
        {
            if (numSpawned < actionScene.numCompletionsRequired)
                spawnComplete = false;
            else
                spawnComplete = true;
        }

        // Once enough enemies have spawned, at most 2 more seconds are waited before leaving.
        if (spawnComplete && lifetime > 2f)
        {
            lifetime = 2f;
        }

        // The forced idle only counts down after spawning is complete.
        if (spawnComplete) // dont take forced idle into account to expire
        {
            forceDropOffIdleTime -= Time.deltaTime;
        }

        // get ready to fly away if we're good to go
        if (lifetime < 0f && forceDropOffIdleTime <= 0)
        {
            animator.SetBool(exitID, true);
            // The enum's integer value (0 forward, 1 left, 2 right) drives the animator's exit
            // direction.
            animator.SetFloat(exitDirID, (float)exitDirection);
        }
    }

    void EndSpawnIdle(int nextMode)
    {
        // Heli has finished dropping off it's guys, so we can disable all the respawn parameters
        foreach (HelicopterDropOffEnemy enemy in spawnEnemies)
        {
            GameObject spawnNode = enemy.spawnNode;
            CharBaseSpawn proxy = spawnNode.GetComponent<CharBaseSpawn>();
            if (proxy)
            {
                // Stops any further respawns once the heli leaves spawn idle.
                proxy.respawnCount = 0;
            }
        }
    }

    void BeginExit(int prevMode)
    {
        // heli departure sound -- needs to restart because the exit anims can trigger on the "anims done" timer regardless of whether or not counts are met
        Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Arrive", Fabric.EventAction.StopSound, helicopter);
        Fabric.EventManager.Instance.PostEvent("Vehicles/Helicopter_Depart", helicopter);
    }
}
