using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;

public class MetaWeaponPart : MonoBehaviour
{
    private Dictionary<string, Transform> locatorMap = new Dictionary<string, Transform>();

    private string partName = string.Empty;

    /// <summary>
    /// Linked prefabs are woken first so that their children exist before the locator scan below.
    /// </summary>
    private void Awake()
    {
        PrefabLink[] componentsInChildren = GetComponentsInChildren<PrefabLink>(true);
        foreach (PrefabLink prefabLink in componentsInChildren)
        {
            prefabLink.Awake();
        }
        EnumerateLocators("locator");
    }

    /// <summary>
    /// A child named "locator_Barrel" is stored under "Barrel". Only the second
    /// underscore-separated piece is used, and a later child with the same piece replaces an
    /// earlier one.
    /// </summary>
    public void EnumerateLocators(string locatorPrefix)
    {
        Transform[] componentsInChildren = GetComponentsInChildren<Transform>(true);
        foreach (Transform transform in componentsInChildren)
        {
            string[] array = transform.name.Split('_');
            if (array.Length > 1 && array[0].Contains(locatorPrefix))
            {
                locatorMap[array[1]] = transform;
            }
        }
    }

    /// <summary>
    /// Returns the locator on this part whose key equals the other part's name, or null if that
    /// part has no MetaWeaponPart or no such key exists.
    /// </summary>
    private Transform FindLocator(GameObject part)
    {
        MetaWeaponPart component = part.GetComponent<MetaWeaponPart>();
        if (component == null)
        {
            return null;
        }
        string key = component.PartName();
        return (!locatorMap.ContainsKey(key)) ? null : locatorMap[key];
    }

    /// <summary>
    /// Takes the last underscore-separated piece of the object name, or the piece before it when
    /// the last piece is a number. For example, "Gun_Barrel_2" gives "Barrel". The result is cached
    /// after the first call.
    /// </summary>
    private string PartName()
    {
        if (partName == string.Empty)
        {
            string[] array = name.Split('_');
            string text = array[array.Length - 1];
            int result = 0;
            if (int.TryParse(text, out result))
            {
                text = array[array.Length - 2];
            }
            partName = text;
        }
        return partName;
    }

    /// <summary>
    /// Returns the first locator in list order that another instance provides for this child; the
    /// child itself is skipped.
    /// </summary>
    public static Transform FindParent(GameObject child, IList<GameObject> instances)
    {
        foreach (GameObject instance in instances)
        {
            if (!(child == instance))
            {
                MetaWeaponPart component = instance.GetComponent<MetaWeaponPart>();
                if (component != null)
                {
                    Transform transform = component.FindLocator(child);
                    if (transform != null)
                    {
                        return transform;
                    }
                }
            }
        }
        return null;
    }

    public static Transform FindPart(string findName, List<GameObject> instances)
    {
        foreach (GameObject instance in instances)
        {
            MetaWeaponPart component = instance.GetComponent<MetaWeaponPart>();
            if (!(component == null) && component.PartName() == findName)
            {
                return instance.transform;
            }
        }
        return null;
    }
}
