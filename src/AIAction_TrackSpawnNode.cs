/*
 * Pins a brain to a named transform under its owner building until it is told to let go.
 * InitialiseAction finds the track transform by trackName and an optional root-offset child by
 * rootOffsetName. It also applies a uniform scale when set and hides the brain unless it is in the
 * front end. While tracking, the action wins with FORCE_ACTIVE_NO_OTHERS, and each active update
 * snaps the brain onto the track. A "releasevehicle" animation event ends tracking, and
 * "wakevehicle" re-enables the object.
 */
using UnityEngine;

public class AIAction_TrackSpawnNode : AIAction
{
    bool bReleaseTracking = false;

    public string rootOffsetName = "rootPosition";

    public string trackName = "Platform_Motion";
    Transform spawnNodeTransform = null;

    Transform rootOffset = null;

    public bool once = false;
    public bool deleteMe = false;

    public float scale = -1f;

    public override void InitialiseAction()
    {
        base.InitialiseAction();

        if (ownerBrain != null && ownerBrain.spawnNode != null)
        {
            GetTrackPositionTransformFromName();
            GetRootOffsetTransformFromName();
        }

        if ( scale > 0 && ownerBrain != null )
        {
            ownerBrain.transform.localScale = new Vector3(scale, scale, scale);
        }

        if( ownerBrain.aliveState != GunSquadGameController.AliveState.FrontEnd )
        {
            ownerBrain.gameObject.SetActive( false );
        }
    }

    void GetTrackPositionTransformFromName()
    {
        if (spawnNodeTransform != null)
        {   // have already done this
            return;
        }

        if (ownerBrain != null && ownerBrain.spawnNode != null)
        {
            // spawnNodeTransform is still null at this point. Only a brain with an owner building
            // gets a root to search; otherwise nothing is found and EvaluateWeight returns -1.
            Transform searchRootTransform = spawnNodeTransform;

            // if this is an enemy spawned by a building, we look there
            if (ownerBrain.ownerBuilding != null)
            {
                searchRootTransform = ownerBrain.ownerBuilding.transform;
                // The building itself stays as the target if no child matches trackName.
                spawnNodeTransform = ownerBrain.ownerBuilding.transform;
            }

            if (searchRootTransform == null)
            {
                return;
            }

            // GetComponentsInChildren includes the root itself, and the first transform whose name
            // matches wins.
            Transform[] _foundTransforms = searchRootTransform.GetComponentsInChildren<Transform>();
            foreach (Transform _trans in _foundTransforms)
            {
                if (_trans.name == trackName)
                {
                    spawnNodeTransform = _trans;
                    break;
                }
            }
        }
    }

    void GetRootOffsetTransformFromName()
    {
        if (rootOffset != null)
        {   // already found
            return;
        }

        if ( ownerBrain != null )
		{
            Transform[] _foundTransforms = ownerBrain.GetComponentsInChildren<Transform>();
            foreach( Transform _trans in _foundTransforms )
            {
                if (_trans.name == rootOffsetName)
                {
                    rootOffset = _trans;
                    break;
                }
            }
        }
    }

    protected override bool RemoveActionOnDeactivate()
    {
        return true;
    }

    protected override int EvaluateWeight()
    {
        if (deleteMe == true)
        {
            return (int)ActionWeights.FORCE_REMOVE;
        }

        if ( bReleaseTracking == true || spawnNodeTransform == null)
        {
            // -1 once tracking is released or when there is no target to follow.
            return -1;
        }

        return (int)ActionWeights.FORCE_ACTIVE_NO_OTHERS;
    }

    public override void BrainActiveUpdate()
    {        
        if ( spawnNodeTransform )
        {
            GetTrackPositionTransformFromName();

            Vector3 localRootOffset = Vector3.zero;
            if ( rootOffset != null )
            {
                localRootOffset = rootOffset.localPosition;
            }      

            // The offset's local position is subtracted as a world-space vector, so that child
            // rather than the object's origin sits on the track point. Position goes to
            // ownerObject, while rotation goes to the brain's own transform.
            ownerBrain.ownerObject.transform.position = spawnNodeTransform.position - localRootOffset;
            ownerBrain.transform.rotation = spawnNodeTransform.rotation;

            if (once == true)
            {
                BounceMe b = ownerBrain.GetComponent<BounceMe>();
                if (b != null)
                {
                    // With once set, BounceMe gets the pinned position, and deleteMe makes the
                    // next evaluation return FORCE_REMOVE.
                    b.SetupPositioning(ownerBrain.transform.position);
                }
                deleteMe = true;
            }
        }
    }

    public override void OnAnimEvent_AIBrainHandler(string messageString)
    {
        switch (messageString)
        {
            case "releasevehicle":
                {
                    bReleaseTracking = true;
                }
                break;

            case "wakevehicle":
                {
                    ownerBrain.gameObject.SetActive(true);
                }
                break;
        }
    }

    public override string ActionName()
    {
        return "AIAction_TrackSpawnNode";
    }

    public override string ActionTokenName()
    {
        return "squadintro";
    }
}
