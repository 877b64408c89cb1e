/*
 * Collects the ActionElement components under this object in Awake, sorts them by GameObject name,
 * and keeps the nested ActionScenes as an ordered list plus a name lookup. Enabling a scene
 * activates its object and its first child scene. Each child completion notification completes
 * this scene once every collected element is complete; otherwise it moves to the next child scene
 * if the current one is complete. Completion can deactivate the object at once or after a
 * countdown run in Update.
 */
using UnityEngine;
using System.Collections.Generic;
using ZALVATIA;

public class ActionScene : ActionElement, IPoolRecycleable
{
    public bool disableOnCompletion = true;
    public float disableOnCompletionDelay = 1.5f;

    [System.NonSerialized]
    public List<ActionElement> childElements = new List<ActionElement>();
    protected List<ActionScene> childScenes = new List<ActionScene>();
    private Dictionary<string, ActionScene> childSceneDictionary = new Dictionary<string, ActionScene>();
    public string pvpDeckName = string.Empty;

    private float disableOnCompletionTimer = 0;
    /// <summary>
    /// Index into childScenes of the running scene; only ActivateNextChildScene moves it forward.
    /// </summary>
    private int activeChildScene = 0;

    protected override void Awake()
    {
        base.Awake();

        // Must run first, because EnumerateScenes reads childElements.
        EnumerateElements();
        EnumerateScenes();
    }

    public virtual void EnableScene()
    {
        gameObject.SetActive(true);
        EnableChildScene(0);
    }

    void Update()
    {
        // A positive timer means a deactivation countdown is pending; zero or less means idle.
        if (disableOnCompletionTimer > 0)
        {
            disableOnCompletionTimer -= Time.deltaTime;
            if (disableOnCompletionTimer <= 0)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public void ResetActionSceneCompleteStatus()
    {
        complete = false;
    }

    public virtual void OnChildElementComplete()
    {
        if (!AllElementsComplete())
        {
            ActivateNextChildScene();
        }
        else
        {
            OnComplete();
        }
    }
    public virtual void OnChildElementComplete(bool canRecycle)
    {
        if (!AllElementsComplete())
        {
            ActivateNextChildScene();
        }
        else
        {
            OnComplete();
        }
    }

    public virtual void OnBossElementComplete()
    {
        OnComplete();
    }

    protected override void OnComplete()
    {
        base.OnComplete();
        if (disableOnCompletion)
        {
            // With a delay of zero or less the object is deactivated here and the timer stays
            // non-positive, so Update does nothing. With 1.5, Update deactivates it about 1.5
            // seconds later.
            if (disableOnCompletionDelay <= 0)
            {
                gameObject.SetActive(false);
            }
            disableOnCompletionTimer = disableOnCompletionDelay;
        }
    }

    public ActionScene GetActionScene(string name)
    {
        ActionScene actionScene = null;
        // Returns null when no child scene has this name.
        childSceneDictionary.TryGetValue(name, out actionScene);

        return actionScene;
    }

    #region Child Element Management
    public int EnumerateElements(List<ActionElement> list)
    {
        int count = 0;
        Hierarchy.HierarchyDelegate traverse = delegate(GameObject obj)
        {
            var element = obj.GetComponent<ActionElement>();
            if (element != null && element != this)
            {
                count++;
                if (list != null)
                {
                    list.Add(element);
                }

                System.Type type = element.GetType();
                // Exact type match: subclasses of ActionScene return true instead. The nested
                // scene is still counted and added before returning false.
                if (type == typeof(ActionScene))
                {
                    // Ignore child scenes
                    return false;
                }
            }
            return true;
        };
        Hierarchy.TraverseApplyFunctor(gameObject, traverse);

        return count;
    }

    public void EnumerateElements()
    {
        // A first pass with a null list only counts, presizing the list. The second pass appends
        // without clearing.
        childElements.Capacity = EnumerateElements(null);
        EnumerateElements(childElements);
    }

    protected bool AllElementsComplete()
    {
        int count = 0;
        foreach (var element in childElements)
        {
            if (element.Complete)
            {
                count++;
            }
        }

        // An empty list counts as all complete.
        return count == childElements.Count;
    }

    public void EnumerateScenes(List<ActionScene> list)
    {
        foreach (var child in childElements)
        {
            ActionScene scene = child as ActionScene;
            if (scene != null)
            {
                list.Add(scene);
            }
        }

        // Name order sets the play order, e.g. "Scene01" before "Scene02".
        list.Sort(delegate(ActionScene x, ActionScene y) {
            return x.gameObject.name.CompareTo(y.gameObject.name);
        });
    }

    private void EnumerateScenes()
    {
        childElements.Sort(delegate (ActionElement x, ActionElement y) {
            return x.gameObject.name.CompareTo(y.gameObject.name);
        });

        childScenes.Capacity = childElements.Count;
        EnumerateScenes(childScenes);
        foreach (var item in childScenes)
        {
            // With duplicate names, the later scene in sorted order replaces the earlier one.
            childSceneDictionary[item.gameObject.name] = item;
        }
    }

    protected void ActivateNextChildScene()
    {
        if (childScenes.Count > 0)
        {
            // With 3 scenes and index 2 complete, the index becomes 3 and EnableChildScene(3) does
            // nothing because it is out of range.
            if (activeChildScene < childScenes.Count && childScenes[activeChildScene].Complete)
            {
                if (activeChildScene < childScenes.Count)
                {
                    activeChildScene++;
                    EnableChildScene(activeChildScene);
                }
            }
        }
    }

    protected void EnableChildScene(int sceneIndex)
    {
        if (childScenes.Count > 0)
        {
            if (sceneIndex < childScenes.Count)
            {
                childScenes[sceneIndex].EnableScene();
            }
        }
    }
    #endregion Child Element Management

    void IPoolRecycleable.PoolObject_Warmup() { }

    public void PoolObject_Start()
    {

    }

    public void PoolObject_OnDestroy()
    {
        // Reactivates an inactive object when disableOnCompletion is set, so pooled scenes are
        // returned active.
        if (disableOnCompletion && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }
}
