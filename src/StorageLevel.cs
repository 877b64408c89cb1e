/*
 * Base for storage gauges that ease a current fill level toward a target level once per frame.
 * Subclasses call base.Update to advance the level, then read RawStorageLevel or the wobbling
 * DisplayStorageLevel to drive their visuals.
 */
using UnityEngine;

public abstract class StorageLevel : MonoBehaviour
{
    public float targetStorageLevel;
    private bool dynamicRefresh;
    private float displayTimer;
    private float currentStorageLevel;

    public virtual void SetNormalisedLevel(float lvl)
    {
        targetStorageLevel = lvl;
    }

    public void SetDynamicUpdate(bool state)
    {
        dynamicRefresh = state;
    }

    protected virtual void Update()
    {
        // While the map editor is active and dynamic refresh is on, the target is pulled every
        // frame from the editor's island cards for this gauge's commodity.
        if (dynamicRefresh
            && MonoSingletonAuto<MapEditorManager>.ValidInstance()
            && MonoSingletonAuto<MapEditorManager>.Instance.MapEditorEnabled())
        {
            IslandCards islandCards = MonoSingletonAuto<MapEditorManager>.Instance.EditorIslandCards(false);
            if (islandCards != null)
            {
                float value = islandCards.NormalisedCommodityResourceQuantity(Commodity());
                targetStorageLevel = value;
            }   
        }
        // Eases exponentially at a rate of 1.75 per second: from 0 toward a target of 1 with
        // deltaTime 0.1, current rises by 0.175.
        currentStorageLevel += ((targetStorageLevel - currentStorageLevel) * 1.75f * Time.deltaTime);
    }

    protected float RawStorageLevel()
    {
        return currentStorageLevel;
    }

    protected float DisplayStorageLevel()
    {
        // The timer advances on each call, so calling this more than once per frame speeds up the
        // wobble.
        displayTimer += Time.deltaTime;

        float dispLvl = currentStorageLevel;

        float oscAmp = 0.05f;
        // Below 0.10 the amplitude is a quarter of the level, e.g. 0.04 gives 0.01, so a
        // non-negative level never wobbles below zero.
        if (dispLvl < 0.10f)
            oscAmp = dispLvl / 4.0f;

        // Capping at 0.95 before adding the wobble keeps the peak at 1.0.
        if (dispLvl > 0.95f)
            dispLvl = 0.95f;

        return dispLvl + Mathf.Sin(displayTimer * 1.5f) * oscAmp;
    }

    protected virtual string Commodity()
    {
        return string.Empty;
    }
}
