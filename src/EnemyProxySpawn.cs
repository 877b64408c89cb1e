/*
 * Spawns enemies one at a time at positions taken in turn from a spawn group. AttachSpawnGroup
 * must run before the first spawn, because it fetches the first locator. While no enemy is alive
 * and the ActionElement is enabled, the countdown runs down. At zero the proxy copies the
 * locator's deck, pose, crouch state and ragdoll mode onto itself and asks EnemyManager to spawn.
 * On success it moves to the next locator and disables its element.
 */
using UnityEngine;

public class EnemyProxySpawn : EnemyBaseSpawn
{
    SpawnGroupController spawnGroupController;
    SpawnLocator nextSpawnLocator;
    ActionElement myElement;

    /// <summary>
    /// Looks up the ActionElement on first use and reuses the cached reference afterwards.
    /// </summary>
    ActionElement GetActionElement()
    {
        if (myElement == null)
        {
            myElement = this.GetComponent<ActionElement>();
        }
        return myElement;
    }

    protected override void CheckSpawningNewEnemy()
    {
        if (enemy == null)
        {
            if (GetActionElement().ElementEnabled)
            {
                // Clamped at zero so the exact equality test below can match, e.g. 0.01 left minus
                // a 0.016 frame gives 0, not -0.006.
                spawnTime = Mathf.Max(spawnTime - Time.deltaTime, 0);
                if (spawnTime == 0)
                {
                    if (EnemyManager.Instance.CanSpawn(this))
                    {
                        enemyDeck = nextSpawnLocator.enemyDeck;
                        transform.position = nextSpawnLocator.transform.position;
                        transform.rotation = nextSpawnLocator.transform.rotation;
                        crouchState = nextSpawnLocator.crouchState;
                        ragdollMode = nextSpawnLocator.ragdollMode;

                        // A refused spawn keeps the current locator and retries after a random 0.1
                        // to 0.25 second wait.
                        if (!EnemyManager.Instance.SpawnEnemy(this, false))
                        {
                            spawnTime = Random.Range(0.1f, 0.25f);	// despawned so back off for a bit
                        }
                        else
                        {
                            NextEnemy();
                            GetActionElement().ElementEnabled = false;		// once we've spawned an enemy, disable the spawn locator
                            // The count only drops while positive, and hasSpawned is set only on
                            // that path, so a proxy with no respawns left never reports hasSpawned
                            // here.
                            if (respawnCount > 0)
                            {
                                respawnCount--;
                                hasSpawned = true;
                            }

                        }
                    }
                }
            }
        }
    }

    public void AttachSpawnGroup(SpawnGroupController groupController)
    {
        spawnGroupController = groupController;
        NextEnemy();
    }

    /// <summary>
    /// Reads from spawnGroupController, so it fails until AttachSpawnGroup has assigned one.
    /// </summary>
    void NextEnemy()
    {
        nextSpawnLocator = spawnGroupController.NextLocator();
    }
}
