/*
 * Shows two stacked bar charts, attack and HP, split by damage element, and animates them toward
 * new values. Bind looks up the child elements and creates one Stat per element for each chart.
 * Setup stores the maximums and zeroes every Stat. Populate turns the per-element values into
 * targets scaled against those maximums and restarts the animation. Update must then run every
 * frame to lerp each bar toward its target, and when the animation ends it plays the MAXON or
 * MAXOFF range on the timeline controller. Calls must run in that order: Bind once, Setup before
 * each showing, Populate whenever values change, Update each frame.
 */
using System.Collections.Generic;
using Fabric;
using UnityEngine;


/// <summary>
/// A stat panel is a long horizontal bar showing the composition of stats for some object
/// </summary>
public class XUIStatPanel
{

    private UIElement                                   uiElementATKBars;
    private UIElement                                   uiElementHPBars;

    private UIButton                                    uiButtonToolTip;
    private string                                      toolTipText;

    /// <summary>
    /// Each chart has one Stat for each of the five damage elements, keyed by element, and Bind
    /// fills them. Populate, Update and Setup only walk these entries, so an element missing here
    /// is never drawn.
    /// </summary>
    private readonly Dictionary<DamageHandlerBase.DamageElement, Stat> atkTypeToStat = new Dictionary<DamageHandlerBase.DamageElement, Stat>();
    private readonly Dictionary<DamageHandlerBase.DamageElement, Stat> hpTypeToStat = new Dictionary<DamageHandlerBase.DamageElement, Stat>();
    /// <summary>
    /// A negative value means no animation is running, and Update does nothing. Populate sets it to
    /// 0 to start one. At a scaler of 3 it reaches 1 after about a third of a second of frame time,
    /// and the animation then finishes.
    /// </summary>
    private float                                       animTimer        = -1f;
    private float                                       animTimeScaler   = 3f;

    ZALVATIA.TimelineController maxTimelineController;

    private float maxATK = default(float);
    private float maxHP  = default(float);

    /// <summary>
    /// If we're a party of 0 atk, but have HP, max stat timeline shouldn't be fired if this is true
    /// </summary>
    private bool              onlyMaxOnAllValues = false;


    /// <summary>
    /// Stats render widths must be specified in non-scaled world units
    /// </summary>
    public void Bind(UIElement uiStatPanel)
    {
        // The child names must match the prefab, because every later lookup and the Stat entries
        // depend on these elements.
        uiElementATKBars            = uiStatPanel.FindInChildren<UIElement>("Grid: ATK Bars");
        uiElementHPBars             = uiStatPanel.FindInChildren<UIElement>("Grid: HP Bars");

        uiButtonToolTip             = uiStatPanel.FindInChildren<UIButton>("Button: ToolTip");
        uiButtonToolTip.ResetAllEvents();
        uiButtonToolTip.onReleaseEvent += OnClickToolTip;

        maxTimelineController = uiStatPanel.FindInChildren<ZALVATIA.TimelineController>("MSC_MAX_Text");

        // Assignment through the indexer replaces any existing entry, so calling Bind again
        // rebinds to the new borders instead of adding duplicates.
        atkTypeToStat[DamageHandlerBase.DamageElement.BLUE]     = new Stat(uiElementATKBars.FindInChildren<UIBorder>("Border: ATK Blue"));
        atkTypeToStat[DamageHandlerBase.DamageElement.GREEN]    = new Stat(uiElementATKBars.FindInChildren<UIBorder>("Border: ATK Green"));
        atkTypeToStat[DamageHandlerBase.DamageElement.PURPLE]   = new Stat(uiElementATKBars.FindInChildren<UIBorder>("Border: ATK Purple"));
        atkTypeToStat[DamageHandlerBase.DamageElement.RED]      = new Stat(uiElementATKBars.FindInChildren<UIBorder>("Border: ATK Red"));
        atkTypeToStat[DamageHandlerBase.DamageElement.YELLOW]   = new Stat(uiElementATKBars.FindInChildren<UIBorder>("Border: ATK Yellow"));

        hpTypeToStat[DamageHandlerBase.DamageElement.BLUE]      = new Stat(uiElementHPBars.FindInChildren<UIBorder>("Border: HP Blue"));
        hpTypeToStat[DamageHandlerBase.DamageElement.GREEN]     = new Stat(uiElementHPBars.FindInChildren<UIBorder>("Border: HP Green"));
        hpTypeToStat[DamageHandlerBase.DamageElement.PURPLE]    = new Stat(uiElementHPBars.FindInChildren<UIBorder>("Border: HP Purple"));
        hpTypeToStat[DamageHandlerBase.DamageElement.RED]       = new Stat(uiElementHPBars.FindInChildren<UIBorder>("Border: HP Red"));
        hpTypeToStat[DamageHandlerBase.DamageElement.YELLOW]    = new Stat(uiElementHPBars.FindInChildren<UIBorder>("Border: HP Yellow"));

    }


    
    /// <summary>
    /// Should be called before populating the panel each time it will be shown
    /// </summary>
    public void Setup(float maximumATK, float maximumHP, bool onlyMaxOnAllValues, string toolTipText)
    {
        maxATK                                      = maximumATK;
        maxHP                                       = maximumHP;
        this.onlyMaxOnAllValues                     = onlyMaxOnAllValues;
        this.toolTipText                            = toolTipText;

        // Stops any running animation so that Update does not lerp stale targets before Populate
        // runs.
        animTimer                                   = -1f;

        foreach (KeyValuePair<DamageHandlerBase.DamageElement, Stat> kVP in atkTypeToStat)
        {
            Stat currStat                           = kVP.Value;
            // Zeroing current makes the next Populate animate each bar up from empty, because
            // Populate copies current into start.
            currStat.current = 0f;
            currStat.start = 0f;
            currStat.end = 0f;
        }
        foreach (KeyValuePair<DamageHandlerBase.DamageElement, Stat> kVP in hpTypeToStat)
        {
            Stat currStat                           = kVP.Value;
            currStat.current = 0f;
            currStat.start = 0f;
            currStat.end = 0f;
        }

        maxTimelineController.PlayRange("MAXOFF", false);
    }
    

    /// <summary>
    /// Sets each bar's start to its currently shown value and its end to the new target, then
    /// restarts the animation. If Populate is called during an animation, the bars continue from
    /// where they are rather than jumping.
    /// </summary>
    public void Populate (   Dictionary<DamageHandlerBase.DamageElement, float>   currentATK,
                                    Dictionary<DamageHandlerBase.DamageElement, float>   currentHP)
    {
        // The max indicator is switched off for the length of the animation, and Update decides at
        // the end whether to turn it on.
        maxTimelineController.PlayRange("MAXOFF", false);

        float runningATKCounter = 0f;
        float runningHPCounter = 0f;


        foreach (KeyValuePair<DamageHandlerBase.DamageElement, Stat> kVP in atkTypeToStat)
        {
            Stat currStat                           = kVP.Value;
            currStat.start                          = currStat.current;
            // An element missing from the input dictionary gets a target of 0, so its bar shrinks
            // away.
            currStat.end                            = 0f;

            float endATK;
            if (currentATK.TryGetValue(kVP.Key, out endATK))
            {
                currStat.end                        = endATK;
                runningATKCounter                  += endATK;
            }
        }

        foreach (KeyValuePair<DamageHandlerBase.DamageElement, Stat> kVP in hpTypeToStat)
        {
            Stat currStat                           = kVP.Value;
            currStat.start                          = currStat.current;
            currStat.end                            = 0f;

            float endHP;
            if (currentHP.TryGetValue(kVP.Key, out endHP))
            {
                currStat.end                        = endHP;
                runningHPCounter                   += endHP;
            }
        }

        // Scale the stats to fit the max
        if (runningATKCounter > maxATK)
        {
            // A total above the maximum is scaled so that the elements sum exactly to it. For
            // example, with maxATK 100 and two elements at 60, the scalar is 100/120 and each
            // target becomes 50.
            float atkScalar                         = maxATK / runningATKCounter;

            foreach (KeyValuePair<DamageHandlerBase.DamageElement, Stat> kVP in atkTypeToStat)
            {
                kVP.Value.end                      *= atkScalar;
            }

            // The counter is set to the maximum so that the approximate-equality check below sees
            // a full bar and leaves the targets unshrunk.
            runningATKCounter                       = maxATK;
        }
        if (runningHPCounter > maxHP)
        {
            float hpScalar                          = maxHP / runningHPCounter;

            foreach (KeyValuePair<DamageHandlerBase.DamageElement, Stat> kVP in hpTypeToStat)
            {
                kVP.Value.end                      *= hpScalar;
            }

            runningHPCounter                        = maxHP;
        }

        // A total below the maximum is cut to 90 percent. For example, with maxATK 100 and two
        // elements at 40, the targets become 36 each, for a total of 72, so the full width is only
        // ever reached when the total matches the maximum.
        float atkShrinkScalar = Mathf.Approximately(runningATKCounter, maxATK) ? 1f : 0.9f;
        float hpShrinkScalar = Mathf.Approximately(runningHPCounter, maxHP) ? 1f : 0.9f;

        foreach (KeyValuePair<DamageHandlerBase.DamageElement, Stat> kVP in atkTypeToStat)
        {
            Stat currStat = kVP.Value;
            currStat.end *= atkShrinkScalar;
        }

        foreach (KeyValuePair<DamageHandlerBase.DamageElement, Stat> kVP in hpTypeToStat)
        {
            Stat currStat = kVP.Value;
            currStat.end *= hpShrinkScalar;
        }

        animTimer                                   = 0f;
    }

    /// <summary>
    /// Must be called every frame. Widths are cumulative: each bar spans from the left edge to the
    /// running sum of its own value and all earlier elements, so the bars nest.
    /// </summary>
    public void Update()
    {
        if (animTimer >= 0f)
        {
            animTimer += Time.deltaTime * animTimeScaler;

            float currentATK                        = 0f;
            float currentHP                         = 0f;


            // The element widths are specified in non-scaled world units, so must adjust for the target resolution
            float fullWidthATK                      = uiElementATKBars.CalculateRenderRect().width;
            fullWidthATK                           /= UIManager.DefinitionScalar;

            int zIndex = atkTypeToStat.Count;
            foreach (KeyValuePair<DamageHandlerBase.DamageElement, Stat> kVP in atkTypeToStat)
            {
                Stat currStat                       = kVP.Value;
                // Mathf.Lerp clamps t to the range 0 to 1. When animTimer overshoots 1 on the last
                // frame, current lands exactly on end.
                currStat.current                    = Mathf.Lerp(currStat.start, currStat.end, animTimer);

                // Uses the running total plus this element's value. For example, with a full width
                // of 200, maxATK 100, an earlier element at 30 and this one at 20, the width is
                // 200 × 50 / 100 = 100.
                currStat.ui.Width                   = fullWidthATK * (currentATK + currStat.current) / maxATK;
                
                // The first element in enumeration order gets the highest ZIndex, equal to the
                // element count, and each later one gets one less.
                currStat.ui.ZIndex                  = zIndex;
                
                currentATK                         += currStat.current;
                --zIndex;
            }

            // The element widths are specified in non-scaled world units, so must adjust for the target resolution
            float fullWidthHP = uiElementHPBars.CalculateRenderRect().width;
            fullWidthHP /= UIManager.DefinitionScalar;

            zIndex = hpTypeToStat.Count;
            foreach (KeyValuePair<DamageHandlerBase.DamageElement, Stat> kVP in hpTypeToStat)
            {
                Stat currStat                       = kVP.Value;
                currStat.current                    = Mathf.Lerp(currStat.start, currStat.end, animTimer);

                currStat.ui.Width = fullWidthHP * (currentHP + currStat.current) / maxHP;

                currStat.ui.ZIndex = zIndex;

                currentHP                          += currStat.current;
                --zIndex;
            }


            // Completion is checked after the widths are written, so the final frame draws the
            // exact end values before the max indicator is decided.
            if (animTimer >= 1.0f)
            {
                animTimer = -1f;

                bool playMax = false;
                if(onlyMaxOnAllValues)
                {
                    // currentATK and currentHP are the animated totals, which equal the maximum
                    // only when Populate did not shrink them by 0.9.
                    playMax = Mathf.Approximately(currentATK, maxATK) && Mathf.Approximately(currentHP, maxHP);
                }
                else
                {
                    playMax = Mathf.Approximately(currentATK, maxATK) || Mathf.Approximately(currentHP, maxHP);
                }
                
                maxTimelineController.PlayRange(playMax ? "MAXON" : "MAXOFF", false);
            }
        }
    }

    /// <summary>
    /// Holds one bar's border and its animation state. start and end are the lerp endpoints set by
    /// Populate, and current is the value last drawn by Update.
    /// </summary>
    private sealed class Stat
    {
        public UIBorder     ui;
        public float        current;
        public float        start;
        public float        end;


        public Stat(UIBorder ui)
        {
            this.ui                 = ui;
            this.current            = 0f;
            this.start              = 0f;
            this.end                = 0f;
        }
    }


    private void OnClickToolTip(UIControl uiControl)
    {
        // No tooltip appears when Setup was given null or empty text.
        if (!string.IsNullOrEmpty(toolTipText))
        {
            ModalToolTipDialog.ShowTip(uiButtonToolTip, toolTipText, ModalToolTipDialog.HorizontalLayout.Centre);
        }
    }
}
