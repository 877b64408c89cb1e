/*
 * Drives the map editor's island-segment unlock flow as a small mode machine with inactive, unlock
 * and reveal modes. A hero level-up switches to unlock mode at once, or stores it for the next
 * OnEnable when the menu mode is changing. Unlock mode starts a purchase coroutine and drops
 * straight back to inactive; the coroutine spends the land-unlock commodity on locked segments,
 * queues each bought one in segmentsToUnlock, then enters reveal mode. Reveal mode saves the
 * camera, locks the UI and plays a collapse timeline for each queued segment in turn, restoring
 * everything afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Xml.Serialization;
using ZALVATIA;

public class MapEditor : LogicController
{
    public enum Mode
    {
        Inactive = 0,

        UnlockIslandSegment = 1,

        RevealIslandSegment = 2,
    }


    /// <summary>
    /// Mode to enter on the next OnEnable, set when a level-up arrives while the menu mode is
    /// changing; OnEnable resets it to Inactive after use so it fires once.
    /// </summary>
    Mode onEnableMode = Mode.Inactive;

    /// <summary>
    /// True while BuyLandSegmentsAsync is running, so IsRevealIslandSegmentActive reports the
    /// reveal as active before reveal mode has started.
    /// </summary>
    bool buyingIslandSegments = false;
    /// <summary>
    /// Queue of bought segment indices waiting to be revealed; index 0 is the segment whose
    /// timeline is playing, and it stays in the list until SegmentFinish has run for it.
    /// </summary>
    List<int> segmentsToUnlock = new List<int>();
    /// <summary>
    /// Copy of the island cover's collapse timeline for the current segment, created in
    /// SegmentStart and destroyed in SegmentFinish; null between segments.
    /// </summary>
    GameObject collapseTimelineObj = null;
	/// <summary>
	/// Camera pose and field of view saved by RevealIslandSegmentBegin and put back by
	/// RevealIslandSegmentEnd.
	/// </summary>
	Vector3 originalCamPos = Vector3.zero;
    Quaternion originalCamRot = Quaternion.identity;
    float originalCamFov = 0f;
    /// <summary>
    /// Pier pose saved in SegmentStart before SegmentUpdate drags the pier along with the
    /// animation, restored in SegmentFinish.
    /// </summary>
    Vector3 originalPierPos = Vector3.zero;
    Quaternion originalPierRot = Quaternion.identity;

    // --------------------------------------------
    // Event Handling
    static EventSet.EventDelegate delegateOnLevelUp = null;

    // --------------------------------------------
    void Awake()
    {
        // The delegate is static, so only the first instance to wake registers the listener, and
        // the handler calls that instance's OnHeroLevelUp; OnDestroy removes it and nulls the
        // field so a later Awake can register again.
        if (delegateOnLevelUp == null)
        {
            delegateOnLevelUp = delegate(MonoBehaviour obj, EventArgs args) 
            {
                LevelUpEventArgs levelUpArgs = args as LevelUpEventArgs;
                OnHeroLevelUp(levelUpArgs);
            };
            EventManager.AddListener("OnLevelUp", delegateOnLevelUp);
        }

        
        // Ties each Mode value to its handlers; Inactive gets only an update handler.
        RegisterLogicMode((int)Mode.Inactive, null, InactiveUpdate, null, null);        
        RegisterLogicMode((int)Mode.UnlockIslandSegment, UnlockIslandSegmentBegin, UnlockIslandSegmentUpdate, UnlockIslandSegmentEnd, null);        
        RegisterLogicMode((int)Mode.RevealIslandSegment, RevealIslandSegmentBegin, RevealIslandSegmentUpdate, RevealIslandSegmentEnd, null);        
    }

    // --------------------------------------------
    void OnEnable()
    {
        MapEditorManager.OnEditorEnable(this);

        // Set Camera back to a safe height.
        Camera cam = MonoSingleton<UIGame>.Instance.Camera3D;
        if (cam)
        {
            cam.transform.position = new Vector3(6.73f, 130f, -230f);
            cam.transform.eulerAngles = new Vector3(45f, 0, 0);
        }

        // Enable the editor towers when the editor is active.
        MonoSingletonAuto<LevelBuilder>.Instance.useCardsForBuildings = true;

        // Find all the towers...
        GameObject root = MonoSingletonAuto<IslandManager>.Instance.QuadrantRoot();
        // Passing true also collects components on inactive objects, so disabled towers are told
        // the editor is on as well.
        MonoBehaviour[] foundObjects = root.GetComponentsInChildren<MonoBehaviour>(true);
        Type type = typeof(IMapEditor);
        foreach (MonoBehaviour bh in foundObjects)
        {
            if (bh != null && type.IsAssignableFrom(bh.GetType()))
            {
                IMapEditor me = bh as IMapEditor;
                me.OnMapEditorEnable();
            }
        }

        // Pending segments from an earlier session are dropped and the stage message hidden before
        // the deferred mode is entered.
        segmentsToUnlock.Clear();
        HideLargeMessage();

        // Example: a level-up during a menu change leaves UnlockIslandSegment stored here, so
        // enabling the editor starts the purchase flow exactly once.
        SetLogicMode((int)onEnableMode);                                                
        onEnableMode = Mode.Inactive;
    }

    // --------------------------------------------
    void OnDisable()
    {
        MapEditorManager.OnEditorDisable();
        
        SetLogicMode((int)Mode.Inactive);
    }    

    // --------------------------------------------
    void OnDestroy() 
    {
        if (delegateOnLevelUp != null)
        {
            EventManager.RemoveListener("OnLevelUp", delegateOnLevelUp);
            delegateOnLevelUp = null;
        }

        MapEditorManager.OnEditorDestroy();
    }

    // --------------------------------------------
    void OnHeroLevelUp(LevelUpEventArgs args)
    {
        // When the menu mode is changing the switch is postponed until OnEnable; otherwise unlock
        // mode starts immediately.
        if (args.MenuModeChanging)
        {
            onEnableMode = Mode.UnlockIslandSegment;
        }
        else
        {
            SetLogicMode((int)Mode.UnlockIslandSegment);
        }
    }

    // --------------------------------------------
    public bool IsRevealIslandSegmentActive()
    {
        if (GetLogicMode() == (int)Mode.RevealIslandSegment)
        {
            return true;
        }
        else if (buyingIslandSegments)
        {
            return true;
        }
        return false;
    }

    // --------------------------------------------
    // UnlockIslandSegment Mode
    void UnlockIslandSegmentBegin(int prevMode)
    {
        // Leveled up
        MetaCard card;
        int cardID;
        int newTier;
        int amountLeveledToValue;
        // A level-up with amountLeveledToValue above zero returns to inactive without buying
        // anything.
        if (ModalTopStripDialog.GetLevelUpInfo(out card, out cardID, out newTier, out amountLeveledToValue))
        {
            if (amountLeveledToValue > 0)
            {
                SetLogicMode((int)Mode.Inactive);
                return;
            }
        }

        // Do we have any rewards to unlock
        int buyCommodity = MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityLandUnlock");
        // Without any land-unlock commodity nothing is bought; in both cases the mode returns to
        // Inactive right away, because buying carries on in the coroutine.
        if (buyCommodity > 0)
        {
            // The coroutine runs on the MenuController, so its lifetime follows that object rather
            // than this component.
            MonoSingleton<MenuController>.Instance.StartCoroutine(BuyLandSegmentsAsync());
        }

        SetLogicMode((int)Mode.Inactive);
    }

    // --------------------------------------------
    IEnumerator BuyLandSegmentsAsync()
    {
        buyingIslandSegments = true;
        bool[] lockedSegments = new bool[6];

        int[] unlockOrder = new int[] { 3, 4, 2, 5, 1, 0 };
        // A segment counts as locked when the profile holds no card with its id.
        for (int i = 0; i < 6; ++i)
        {
            string id = string.Format("attributeLandSeg{0}_0", i);
            MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(id);
            lockedSegments[i] = (card == null);
        }
        lockedSegments[3] = false;  // ensure we skip this one

        // Example: with cards only for segments 0 and 4, segments 1, 2, 3 and 5 are locked; 3 is
        // cleared above, so walking unlockOrder gives the purchase list [2, 5, 1].
        List<int> purchaseSegments = new List<int>();
        for (int i = 0; i < unlockOrder.Length; ++i)
        {
            int index = unlockOrder[i];
            if (lockedSegments[index])
            {
                purchaseSegments.Add(index);
            }
        }

        while (purchaseSegments.Count > 0)
        {
            // The commodity is read again on each pass, so buying stops as soon as it is spent,
            // even with segments left in the list.
            int islandUnlockCommodity = MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityLandUnlock");
            if (islandUnlockCommodity <= 0)
            {
                // All done
                break;
            }

            int segment = purchaseSegments[0];
            // The segment is taken off the list before the request, so a failed purchase is not
            // retried in this run.
            purchaseSegments.RemoveAt(0);
            string id = string.Format("attributeLandSeg{0}_0", segment);
            List<PurchaseItem> items = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItemsByCardID(id);
            // Without purchase items the whole loop ends, leaving any later segments unbought.
            if (items == null)
            {
                // This is a bit bad.
                break;
            }

            bool responseComplete = false;
            bool responseError = false;

            UIHelper.ShowServerWaitDialog(-1f);
            MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(items[0].id,
                delegate(bool error)
                {
                    responseComplete = true;
                    responseError = error;
                }
            );
            // Polls once per frame until the server callback sets responseComplete; an error goes
            // to ServerErrorHandler, and the wait dialog is dismissed in both cases.
            while (responseComplete == false)
            {
                yield return null;
            }

            if (!responseError)
            {
                segmentsToUnlock.AddUnique(segment);
            }
            else
            {
                ServerErrorHandler.ProcessServerError();
            }
            UIHelper.DismissServerWaitDialog();
        }

        // Reveal starts only if the editor is still enabled and at least one purchase succeeded;
        // otherwise bought segments stay queued until the next OnEnable clears the list.
        if (MonoSingletonAuto<MapEditorManager>.Instance.MapEditorEnabled() && segmentsToUnlock.Count > 0)
        {
            SetLogicMode((int)Mode.RevealIslandSegment);
        }
        
        buyingIslandSegments = false;
    }

    // --------------------------------------------
    void UnlockIslandSegmentUpdate()
    {

    }

    // --------------------------------------------
    void UnlockIslandSegmentEnd(int nextMode)
    {

    }

    // --------------------------------------------
    private TimelineEventCallbackData.ReturnType TimelineEventCallback(TimelineEventCallbackData cbData)
    {
        // Playback always continues; unknown event names spawn nothing.
        switch (cbData.TimelineEvent.name)
        {
            case "LootDrop1": LoopDrop(3); break;
            case "LootDrop2": LoopDrop(1); break;
            case "LootDrop3": LoopDrop(0); break;
            case "LootDrop4": LoopDrop(2); break;
            case "LootDrop5": LoopDrop(4); break;
            default: break;
        }

        return TimelineEventCallbackData.ReturnType.Continue;
    }

    // --------------------------------------------
    void LoopDrop(int rewardID)
    {
        // Spawns rewards at the current position of the vehicle inside the timeline copy, for the
        // segment at the head of the queue; any missing piece makes it return without spawning.
        TimelineController tc = (collapseTimelineObj != null) ? collapseTimelineObj.GetComponentInChildren<TimelineController>() : null;
        if (tc == null)
        {
            return;
        }

        Transform vehicleRoot = Helper.FindInChildren<Transform>(tc, "PF_VEH_TPH_01_Active");
        if (vehicleRoot == null)
        {
            return;
        }

        if (segmentsToUnlock.Count == 0)
        {
            // Hmm missing some expected data.
            return;
        }


        int unlockedSegment = segmentsToUnlock[0];

        MonoSingletonAuto<LevelBuilder>.Instance.CreatePierRewards(false, unlockedSegment, rewardID, vehicleRoot.transform.position);
    }

    // --------------------------------------------
    bool SegmentStart(int segment)
    {
        // The timeline copy is turned 180 degrees about Y relative to the pier pose; SegmentUpdate
        // applies the same turn to the transforms it reads back.
        Quaternion rotation = Quaternion.Euler(0, 180f, 0);

        // Ensure segment is enabled.
        MonoSingletonAuto<LevelBuilder>.Instance.RebuildSegment(segment, MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(true));

        // Get the collape timeline from the IslandCover.
        IslandCover ic = MonoSingletonAuto<LevelBuilder>.Instance.IslandCover();
        if (ic != null)
        {
            ic.EnableSegment(segment, true);
        }

        // Get the pier position.
        Vector3 pierPos;
        Quaternion pierRot;
        if (!MonoSingletonAuto<LevelBuilder>.Instance.GetPierPosRot(segment, false, out pierPos, out pierRot))
        {
            return false;
        }

        // Play the collapse timeline.
        TimelineController tc = (ic != null) ? ic.CollapseTimeline() : null;
        if (tc == null)
        {
            return false;
        }

        pierRot *= rotation;

        // Instantiate.
        collapseTimelineObj = GameObject.Instantiate(tc.gameObject, pierPos, pierRot);
        if (collapseTimelineObj == null)
        {
            return false;
        }

        TimelineController newTC = collapseTimelineObj.GetComponentInChildren<TimelineController>();
        if (newTC == null)
        {
            return false;
        }

        // Reward experience during the timeline.
        newTC.EventCallback = TimelineEventCallback;

        // Find the pier object to move.
        GameObject pier = MonoSingletonAuto<LevelBuilder>.Instance.GetPierObjectByID(segment);
        if (pier != null)
        {
            originalPierPos = pier.transform.position;
            originalPierRot = pier.transform.rotation;
        }

        // Display message.
        ShowLargeMessage(TextManager.Msg("LANDINGZONEUNLOCK_Msg1"), string.Empty, string.Empty, TextManager.Msg("LANDINGZONEUNLOCK_Msg2"));
        return true;
    }

    // --------------------------------------------
    bool SegmentUpdate(int segment)
    {
        // Placement of the pier rewards.
        Vector3 pierRewardOffset = new Vector3(-0.12f, -0.34F, -7.0f);
        Quaternion rotation = Quaternion.Euler(0, 180f, 0);

        // Stays true until the copy's time reaches endTime; a missing copy counts as finished,
        // which also covers a SegmentStart that failed partway through the queue.
        bool running = true;
        TimelineController tc = (collapseTimelineObj != null) ? collapseTimelineObj.GetComponentInChildren<TimelineController>() : null;
        if (tc != null)
        {
            IslandCover ic = MonoSingletonAuto<LevelBuilder>.Instance.IslandCover();
            if (ic != null)
            {
                Transform newSegmentTransform = Helper.FindInChildren<Transform>(tc, "Blocker");
                IslandCoverPivot blockerPivot = ic.GetSegmentPivot(segment);
                if (newSegmentTransform != null && blockerPivot != null)
                {
                    Vector3 newPos = newSegmentTransform.position;
                    Quaternion newRot = newSegmentTransform.rotation;
                    newRot *= rotation;

                    // Hard code the position and rotation of the blocker in the island to match the animation.
                    blockerPivot.transform.position = newPos;
                    blockerPivot.transform.rotation = newRot;
                }

                Transform newPierPos = Helper.FindInChildren<Transform>(tc, "Pier");
                GameObject pier = MonoSingletonAuto<LevelBuilder>.Instance.GetPierObjectByID(segment);
                if (newPierPos != null && pier != null)
                {
                    Vector3 pos = newPierPos.position;
                    Quaternion rot = newPierPos.rotation;
                    rot *= rotation;
                    // The offset is rotated into the pier's frame: with rot turned 180 degrees
                    // about Y, (-0.12, -0.34, -7) becomes (0.12, -0.34, 7) added to the animated
                    // Pier point.
                    pos = pos + (rot * pierRewardOffset);

                    // Hard code the position and rotation of the pier to match the animation.
                    pier.transform.position = pos;
                    pier.transform.rotation = rot;

                }
            }
            if (tc.Time >= tc.endTime)
            {
                running = false;
            }
        }
        else
        {
            running = false;
        }

        return running;
    }

    // --------------------------------------------
    bool SegmentFinish(int segment)
    {
        // Remove the collapse timeline.
        IslandCover ic = MonoSingletonAuto<LevelBuilder>.Instance.IslandCover();
        // Runs once per segment, when its timeline ends or reveal mode ends; always returns true.
        if (ic != null)
        {
            // Ensure segment is disabled.
            ic.EnableSegment(segment, false);
        }

        GameObject pier = MonoSingletonAuto<LevelBuilder>.Instance.GetPierObjectByID(segment);
        if (pier != null)
        {
            pier.transform.position = originalPierPos;
            pier.transform.rotation = originalPierRot;
        }

        if (collapseTimelineObj != null)
        {
            // Clearing the field straight away makes SegmentUpdate and LoopDrop treat the segment
            // as finished, since Unity defers Destroy to the end of the frame.
            Destroy(collapseTimelineObj);
            collapseTimelineObj = null;
        }

        return true;
    }

    // --------------------------------------------
    // RevealIslandSegment Mode
    void RevealIslandSegmentBegin(int prevMode)
    {
        MonoSingletonAuto<LevelBuilder>.Instance.SetHelicopterFlyByActive(false);

        // The camera pose is saved before the camera is switched to proxy mode, so the end handler
        // can restore the view from before the reveal.
        MonoSingleton<UIGame>.Instance.LockUI();
        Camera cam = MonoSingleton<UIGame>.Instance.Camera3D;
        if (cam != null)
        {
            originalCamPos = cam.transform.position;
            originalCamRot = cam.transform.rotation;
            originalCamFov = cam.fieldOfView;
        }

        CameraManager.SetMode(CameraManager.CameraMode.Proxy);

        if (segmentsToUnlock.Count == 0)
        {
            SetLogicMode((int)Mode.Inactive);
            return;
        }

        int segment = segmentsToUnlock[0];
        // On failure the segment stays at the head of the queue, so the end handler's
        // SegmentFinish disables its cover segment and removes any timeline copy.
        if (!SegmentStart(segment))
        {
            SetLogicMode((int)Mode.Inactive);
        }
    }

    // --------------------------------------------
    void RevealIslandSegmentUpdate()
    {
        if (segmentsToUnlock.Count == 0)
        {
            SetLogicMode((int)Mode.Inactive);
            return;
        }

        int segment = segmentsToUnlock[0];
        // When the head segment's timeline ends, it is finished and dequeued, and the next one
        // starts in the same frame; that start's result is not checked, so a failed start shows up
        // on the next update as a finished segment and is skipped. Example: queue [2, 5] plays
        // segment 2, then 5, then goes inactive.
        if (!SegmentUpdate(segment))
        {
            // Remove this one.
            SegmentFinish(segment);
            segmentsToUnlock.RemoveAt(0);

            if (segmentsToUnlock.Count > 0)
            {
                segment = segmentsToUnlock[0];
                SegmentStart(segment);
            }
            else
            {
                SetLogicMode((int)Mode.Inactive);
            }
        }
    }

    // --------------------------------------------
    void RevealIslandSegmentEnd(int nextMode)
    {
        // Handles both a normal finish and an interruption; only the head segment can have a live
        // timeline, so finishing it alone is enough, and it stays in the list until OnEnable
        // clears it.
        HideLargeMessage();

        if (segmentsToUnlock.Count > 0)
        {
            // Remove this one.
            int segment = segmentsToUnlock[0];
            SegmentFinish(segment);
        }

        // Undoes the steps of RevealIslandSegmentBegin in turn: flyby, UI lock, then camera pose
        // and field of view.
        MonoSingletonAuto<LevelBuilder>.Instance.SetHelicopterFlyByActive(true);

        MonoSingleton<UIGame>.Instance.UnlockUI();

		Camera cam = MonoSingleton<UIGame>.Instance.Camera3D;
		if (cam != null)
		{
			cam.transform.position = originalCamPos;
            cam.transform.rotation = originalCamRot;
            cam.fieldOfView = originalCamFov;
		}
        
        if (!MonoSingletonAuto<MapEditorManager>.Instance.MapEditorEnabled())
        {
            CameraManager.SetMode(CameraManager.CameraMode.None);
        }
        CameraManager.SetMode(CameraManager.CameraMode.Editor);
    }

    // --------------------------------------------
    public void ShowLargeMessage(string line1a, string line1b, string line2a, string line2b)
    {
        // Needs both the stage grid and its timeline child; each of the four text blocks is
        // optional and keeps its text if it is not found.
        UIGrid grid = Helper.FindInChildren<UIGrid>(this, "Grid:Stage");
        if (grid == null)
        {
            return;
        }

        TimelineController tc = Helper.FindInChildren<TimelineController>(this, "Timeline:Stage");
        if (tc == null)
        {
            return;
        }

        UITextBlock text = Helper.FindInChildren<UITextBlock>(this, "TextBlock:Stage");
        UITextBlock valueText = Helper.FindInChildren<UITextBlock>(this, "TextBlock:StageValue");
        UITextBlock stageText = Helper.FindInChildren<UITextBlock>(this, "TextBlock:StageInfo");
        UITextBlock stageText1 = Helper.FindInChildren<UITextBlock>(this, "TextBlock:StageInfo1");

        if (text != null)
        {
            text.Text = line1a;
        }
        if (valueText != null)
        {
            valueText.Text = line1b;
        }
        if (stageText != null)
        {
            stageText.Text = line2a;
        }
        if (stageText1 != null)
        {
            stageText1.Text = line2b;
        }
            

        grid.Visibility = UIElement.VisibilityType.Visible;
        Helper.SetLayer(grid.gameObject, 13, true);

        tc.PlayRange("Stage", false);
    }

    // --------------------------------------------
    public void HideLargeMessage()
    {
        // Only hides the grid; the text blocks and the stage timeline are left as they are.
        UIGrid grid = Helper.FindInChildren<UIGrid>(this, "Grid:Stage");
        if (grid == null)
        {
            return;
        }

        grid.Visibility = UIElement.VisibilityType.Hidden;
    }

    // --------------------------------------------
    // Inactive Mode
    void InactiveUpdate()
    {
    }
}
