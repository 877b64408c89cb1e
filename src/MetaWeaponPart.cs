/*
 * Each weapon part locates its attachment points and works out which other part it plugs into. At
 * Awake, child transforms named "<prefix>_<Key>..." are indexed by Key. A part's own name, minus
 * any trailing number, becomes the key that other parts look up. The static helpers search a list
 * of part instances so that MetaWeaponRoot can parent each part to a matching locator on another
 * part.
 */
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;

public class MetaWeaponPart : MonoBehaviour
{
    private Dictionary<string, Transform> locatorMap = new Dictionary<string, Transform>();

    private string partName = string.Empty;

    private void Awake()
    {
        // Every PrefabLink under this part, including inactive ones, gets its Awake called before
        // the locator scan. The scan then sees the hierarchy as it stands after those calls.
        PrefabLink[] prefabLinks = GetComponentsInChildren<PrefabLink>(true);
        foreach (PrefabLink prefabLink in prefabLinks)
        {
            prefabLink.Awake();
        }
        EnumerateLocators("locator");
    }

    public void EnumerateLocators(string locatorPrefix)
    {
        // The search includes this object and inactive children. A child "locator_Barrel_01"
        // matches prefix "locator" and is stored under "Barrel". A later child with the same key
        // replaces the earlier one. The map is never cleared, so scanning again with another
        // prefix adds to it.
        Transform[] childTransforms = GetComponentsInChildren<Transform>(true);
        foreach (Transform child in childTransforms)
        {
            string[] nameParts = child.name.Split('_');
            if (nameParts.Length > 1 && nameParts[0].Contains(locatorPrefix))
            {
                locatorMap[nameParts[1]] = child;
            }
        }
    }

    /// <summary>
    /// A part whose object lacks a MetaWeaponPart has no part name, so it can never be matched to a
    /// locator.
    /// </summary>
    private Transform FindLocator(GameObject part)
    {
        MetaWeaponPart otherPart = part.GetComponent<MetaWeaponPart>();
        if (otherPart == null)
        {
            return null;
        }
        string key = otherPart.PartName();
        return (!locatorMap.ContainsKey(key)) ? null : locatorMap[key];
    }

    private string PartName()
    {
        // An empty string means "not computed yet", so the name is worked out once and then
        // cached. Renaming the object afterwards has no effect.
        if (partName == string.Empty)
        {
            string[] nameParts = name.Split('_');
            string namePart = nameParts[nameParts.Length - 1];
            int number = 0;
            // A trailing numeric segment is dropped. "Rifle_Barrel_02" yields "Barrel" and
            // "Rifle_Barrel" also yields "Barrel".
            if (int.TryParse(namePart, out number))
            {
                namePart = nameParts[nameParts.Length - 2];
            }
            partName = namePart;
        }
        return partName;
    }

    /// <summary>
    /// The child itself is skipped, and the first other instance with a locator keyed by the
    /// child's part name wins. List order therefore decides ties.
    /// </summary>
    public static Transform FindParent(GameObject child, IList<GameObject> instances)
    {
        foreach (GameObject instance in instances)
        {
            if (!(child == instance))
            {
                MetaWeaponPart part = instance.GetComponent<MetaWeaponPart>();
                if (part != null)
                {
                    Transform locator = part.FindLocator(child);
                    if (locator != null)
                    {
                        return locator;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the transform of the first instance whose cached part name equals findName exactly.
    /// </summary>
    public static Transform FindPart(string findName, List<GameObject> instances)
    {
        foreach (GameObject instance in instances)
        {
            MetaWeaponPart part = instance.GetComponent<MetaWeaponPart>();
            if (!(part == null) && part.PartName() == findName)
            {
                return instance.transform;
            }
        }
        return null;
    }
}
