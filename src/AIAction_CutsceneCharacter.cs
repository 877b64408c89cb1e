/*
 * Drives a character through a timeline-based cutscene as an AI action. When a subclass's
 * ActivateMe turns true, EvaluateWeight shows or hides squad members from the activePlayers
 * bitmask and then runs InitialiseCutsceneCharacter once. That call switches the camera, hides the
 * active building, spawns one shared timeline, attaches the weapon to a prop bone and moves the
 * character to its slot. Each update then maps the timeline's local time onto the animator's
 * normalised time, with the animator itself frozen. OnRemove destroys the timeline's object and
 * restores the gameplay camera.
 */
using System.Collections.Generic;
using UnityEngine;

public class AIAction_CutsceneCharacter : AIAction {

    /// <summary>
    /// Starts at float.Epsilon rather than zero because MatchAnimToTimeline clamps progress to the
    /// same lower bound.
    /// </summary>
    protected float normalisedProgress = float.Epsilon;
    protected bool hasBegunCutscene = false;

    protected bool debugActive = false;

    /// <summary>
    /// When true, SetAnim disables the character's weapon for the cutscene.
    /// </summary>
    public bool weaponsOff = true;
    public int cutsceneIndex = 0;

    protected Vector3 vCutscenePos = Vector3.zero;
    protected Quaternion qCutsceneRot = Quaternion.identity;

    /// <summary>
    /// Bitmask of visible squad slots, with bit i for slot i; the default 15 sets bits 0 to 3.
    /// </summary>
    public int activePlayers = 15;

    public float activateDelay;
    protected float activateTimer;

    public static int animVar_CutsceneTrigger = Animator.StringToHash("TriggerCutscene");
    public static int animVar_CutsceneIndex = Animator.StringToHash("CutsceneIndex");
    public static int animID_Cutscene = Animator.StringToHash("Cutscene");
    public static int animID_Idle = Animator.StringToHash("Idle");

    public static float normalisedStartTime = 0.0f;
    /// <summary>
    /// Static, so every cutscene character shares the one timeline that the first caller of
    /// InstantiateTimelineController creates.
    /// </summary>
    public static ZALVATIA.TimelineController timelineController;
    protected int index;

    private Transform prop;

    protected Transform  tAttackBegin = null;
    protected GridLocation gridLocationAttackBegin;

    private static Dictionary<string, int> afd;

    public override void InitialiseAction() {
        base.InitialiseAction();
        hasBegunCutscene = false;
    }

    /// <summary>
    /// The base version never activates, so only a subclass that overrides this can start the
    /// cutscene.
    /// </summary>
    protected virtual bool ActivateMe() {
        return false; 
    }


    /// <summary>
    /// Returns FORCE_ACTIVE while ActivateMe holds and sets up the cutscene only on the first such
    /// call. It returns FORCE_REMOVE once ActivateMe turns false after the cutscene has begun, and
    /// 0 if it never began.
    /// </summary>
    protected override int EvaluateWeight() {
        if (ActivateMe()) {
           if (!hasBegunCutscene) {

                // Checks the four low bits of activePlayers and enables the squad member for each
                // set bit.
                for (int i = 0; i < 4; i++) {
                    if ((activePlayers & (1 << i)) == 0) {
                        ownerBrain.AssetInstance().Show(false);
                    } else {
                        MonoSingletonAuto<SquadController>.Instance.EnableSquadMember(i, true);
                        ownerBrain.AssetInstance().Show(true);  
                    }
                }

                InitialiseCutsceneCharacter(cutsceneIndex);
            }
            return (int)ActionWeights.FORCE_ACTIVE; 
        } else if (hasBegunCutscene) {
            return (int)ActionWeights.FORCE_REMOVE;
        }
        return 0; 
    }


    /// <summary>
    /// The incoming pbs is replaced by the first squad spawner with more than cutsceneIndex
    /// controllers. It is used as given only when SquadSpawners is null.
    /// </summary>
    public void InstantiateTimelineController(PlayerBaseSpawn pbs, int cutsceneIndex) {
        if (timelineController != null) {
            return;
        }
        List<PlayerBaseSpawn> sp = MonoSingletonAuto<SquadController>.Instance.SquadSpawners;

        if (sp != null) {
            // Take the first playerbasespawn which has this cutscene index
            pbs = null;
            foreach (PlayerBaseSpawn tpbs in sp) {
                if (tpbs.cutsceneControllers != null && tpbs.cutsceneControllers.Count > cutsceneIndex) {
                    pbs = tpbs;
                    break;
                }
            }

        }
        if (pbs != null && pbs.cutsceneControllers != null && pbs.cutsceneControllers.Count > cutsceneIndex) {
            timelineController = Object.Instantiate(pbs.cutsceneControllers[cutsceneIndex]);
            if (timelineController != null) {

                // Starts the timeline's "Default" range, and MatchAnimToTimeline later reads that
                // range's start and end times.
                timelineController.PlayRange("Default");

                timelineController.transform.parent = pbs.transform;
                // Places the timeline at the building pose stored by PositionCutscene, which must
                // therefore run first.
                timelineController.transform.position = vCutscenePos;
                timelineController.transform.rotation = qCutsceneRot;
            }
        }
    }

    public void InitialiseCutsceneCharacter(int cutsceneIndex) {
        PlayerBaseSpawn pbs = (ownerBrain.spawnNode as PlayerBaseSpawn);

        CameraManager.SetMode(CameraManager.CameraMode.Proxy);

        PositionCutscene();

        Vector3 tPosition = vCutscenePos;
        Quaternion tQRotation = qCutsceneRot;
        if (pbs) {
            // Turns the spawner's reservation id into a zero-based slot. For example, id 1 gives
            // index 0, bit 0 of activePlayers, prop name "PROP0" and marker "Character01".
            index = (int)(pbs.initialReservationId) - 1;

            if ((activePlayers & (1 << index)) == 0) {
                ownerBrain.AssetInstance().Show(false);
            } else {
                ownerBrain.AssetInstance().Show(true);
            }

            InstantiateTimelineController(pbs, cutsceneIndex);

            if (timelineController != null) {
                string tName = "PROP" + index.ToString();
                Transform[] transforms = timelineController.gameObject.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in transforms) {
                    // Takes the first child whose name contains the prop name, not one that
                    // matches it exactly.
                    if (t.name.Contains(tName)) {
                        ownerBrain.ownerChar.AttachWeaponToPropBone(t, null);
                        break;
                    }
                }

                string cName = string.Format("Character{0:00}", index + 1);
                Transform rPos = timelineController.FindInChildren<Transform>(cName);
                // If no matching marker exists, the character stays at the building pose.
                if (rPos != null) {
                    tPosition = rPos.position;
                    tQRotation = rPos.rotation;
                }
            }
        } 

        ownerBrain.transform.position = tPosition;
        ownerBrain.transform.rotation = tQRotation;

        SetAnim();

        // Set last, so EvaluateWeight does not repeat the setup.
        hasBegunCutscene = true;
    }

    protected virtual void SetAnim() {
        if (ownerBrain == null || ownerBrain.ownerAnim == null) {
            return;
        }
        ownerBrain.ownerChar.EnableWeapon(!weaponsOff);
        float tCutscene = cutsceneIndex;
        Animator tAnim = ownerBrain.ownerAnim;
        tAnim.SetFloat(animVar_CutsceneIndex, tCutscene);
        // Jumps straight to the cutscene state at the current progress. The near-zero speed then
        // stops the animator from advancing by itself, so the timeline alone drives the pose.
        tAnim.CrossFade(animID_Cutscene, float.Epsilon, -1, normalisedProgress);
        tAnim.speed = float.Epsilon;
    }

    protected virtual void UpdateAnim() {
        if (ownerBrain == null || ownerBrain.ownerAnim == null) {
            return;
        }

        Animator tAnim = ownerBrain.ownerAnim;
        // Speed is forced near zero on both sides of Play so the sampled frame does not move on
        // before the next timeline update.
        tAnim.speed = float.Epsilon;
        tAnim.Play(animID_Cutscene, -1, normalisedProgress);
        tAnim.speed = float.Epsilon;
    }

    protected virtual void PositionCutscene() {
        // Hides the active building and records its pose as the origin for the cutscene.
        BuildingController building = MonoSingletonAuto<GunSquadGameController>.Instance.GetActiveBuilding(false);
        if (building != null) {
            building.HideBuilding();
            vCutscenePos = building.transform.position;
            qCutsceneRot = building.transform.rotation;
        }

    }

    protected void MatchAnimToTimeline() {
        if (timelineController != null) {
            if (timelineController.ActiveRange != null) {
                float tStart = timelineController.ActiveRange.startTime;
                float tEnd = timelineController.ActiveRange.endTime;
                float tCurrent = timelineController.GetTimeModifierComponent().LocalTime;
                // Maps timeline time onto the range. For example, start 2, end 12 and current 7
                // give (7-2)/(12-2) = 0.5. The clamp to [Epsilon, 0.999] keeps the sample inside
                // the clip.
                normalisedProgress = (tCurrent - tStart) / (tEnd - tStart);
                normalisedProgress = Mathf.Clamp(normalisedProgress, float.Epsilon, 0.999f);
            } else { 
                // With no active range, the animation is held at its end pose.
                normalisedProgress = 1.0f;   
            }
            UpdateAnim();
        }
    }

    public override void OnRemove() {
        base.OnRemove();
        if (timelineController != null) {
            // Destroys only the GameObject; the static field is not cleared here.
            Object.Destroy(timelineController.gameObject);
        }

        if (ProjectGlobals.testShooty) {
            CameraManager.SetMode(CameraManager.CameraMode.Shooter);
        } else {
            CameraManager.SetMode(CameraManager.CameraMode.FollowRoute);
        }
    }

    public override void BrainAwakeUpdate() {
        // Runs in both the update and the late update, so the pose follows the timeline in each.
        MatchAnimToTimeline();
    }

    public override void BrainAwakeLateUpdate() {
        MatchAnimToTimeline();
    }

    public override string ActionName() { return "AIAction_CutsceneCharacter"; }
    public override string ActionTokenName() { return "cutscenecharacter"; }
    public override string ActionStatus() {
        return (base.ActionStatus() + string.Format("Index {0}\nNorm{1}", index, normalisedProgress));
    }

    public override void OnAnimEvent_AIBrainHandler(string messageString) {
        switch (messageString) {
            case "activate":

                // On an "activate" animation event, the current grid cell's transform and
                // row/column are stored as the place where the attack begins.
                GridCell gc = MonoSingletonAuto<GunSquadGameController>.Instance.CurrentGridCell();
                tAttackBegin = gc.transform;
                gridLocationAttackBegin = new GridLocation(gc.Row, gc.Column);

                break;   
        }
    }
}
