using System.Collections.Generic;
using UnityEngine;

public class MetaWeaponRoot : MonoBehaviour
{
	private Dictionary<string, GameObject> weaponPartMap = new Dictionary<string, GameObject>();

	private Dictionary<string, GameObject> weaponPartTransitionMap = new Dictionary<string, GameObject>();

	private List<GameObject> activeWeaponParts = new List<GameObject>();

	private List<GameObject> inactiveWeaponParts = new List<GameObject>();

	private List<Material> activeSkinMaterials = new List<Material>();

	private WeaponProjectile weaponProjectile;

	private void Awake()
	{
		weaponProjectile = GetComponent<WeaponProjectile>();
	}

	public void Show(bool state)
	{
		foreach (GameObject value in weaponPartMap.Values)
		{
			if (value != null)
			{
				value.gameObject.SetActive(state);
			}
		}
	}

	public void FlushWeaponPartMap()
	{
		if (weaponPartMap != null)
		{
			weaponPartMap.Clear();
		}
	}

	/// <summary>
	/// Everything is hidden first, so cached parts missing from this set stay inactive while the
	/// new set is shown.
	/// </summary>
	public void ComposeWeapon(IEnumerable<GameObject> weaponPrefabs)
	{
		List<GameObject> list = new List<GameObject>();
		Show(false);
		EnumerateWeaponParts(weaponPrefabs, list);
		AttachWeaponParts(list);
		ShowWeaponParts(list);
		// Runs after attaching, because the hand and tip locators are looked up by name anywhere
		// under the root.
		BindWeaponLocators(weaponProjectile);
	}

	public void ComposeWeaponAndTransitions(IEnumerable<GameObject> weaponPrefabs, IEnumerable<GameObject> transitionPrefabs)
	{
		List<GameObject> list = new List<GameObject>();
		List<GameObject> list2 = new List<GameObject>();
		EnumerateWeaponParts(weaponPrefabs, list);
		EnumerateTransitions(transitionPrefabs, list2);
		// Parts from the previous composition that are absent from the new one are only queued
		// here; HideInactiveParts destroys them later.
		inactiveWeaponParts.Clear();
		foreach (GameObject activeWeaponPart in activeWeaponParts)
		{
			if (!list.Contains(activeWeaponPart))
			{
				inactiveWeaponParts.Add(activeWeaponPart);
			}
		}
		AttachWeaponParts(list);
		ShowWeaponParts(list);
		BindWeaponLocators(weaponProjectile);
		// Replaced after attaching, so the previous set is still available for the comparison
		// above.
		activeWeaponParts.Clear();
		activeWeaponParts.AddRange(list);
	}

	public void HideInactiveParts()
	{
		foreach (GameObject inactiveWeaponPart in inactiveWeaponParts)
		{
			// Destroyed parts are not removed from weaponPartMap; Unity's null check on the
			// destroyed entry makes EnumerateWeaponParts instantiate the part again.
			UnityEngine.Object.Destroy(inactiveWeaponPart);
		}
		inactiveWeaponParts.Clear();
	}

	/// <summary>
	/// A key such as "Rifle_Barrel" matches meshes whose name contains "Barrel"; a key without an
	/// underscore matches on the whole key.
	/// </summary>
	public void ApplyWeaponSkin(IDictionary<string, Material> materialMap)
	{
		MeshFilter[] componentsInChildren = base.gameObject.GetComponentsInChildren<MeshFilter>(true);
		string propertyName = "_MainTex";
		List<Material> list = new List<Material>();
		foreach (KeyValuePair<string, Material> materialPair in materialMap)
		{
			MeshFilter[] array = componentsInChildren;
			foreach (MeshFilter meshFilter in array)
			{
				string[] array2 = materialPair.Key.Split('_');
				string text = string.Empty;
				text = ((array2.Length != 1) ? array2[1] : array2[0]);
				if (!(meshFilter.sharedMesh != null) || !(meshFilter.sharedMesh.name != null) || !meshFilter.sharedMesh.name.Contains(text))
				{
					continue;
				}
				MeshRenderer component = meshFilter.GetComponent<MeshRenderer>();
				Material[] sharedMaterials = component.sharedMaterials;
				if (sharedMaterials.Length <= 0 || !(sharedMaterials[0] != null))
				{
					continue;
				}
				Material source = sharedMaterials[0];
				// Each match gets its own copy of the skin material, which keeps the mesh's
				// existing _MainTex. This means the skin changes every other property but keeps
				// the original texture.
				Material material = new Material(materialPair.Value);
				material.name += " COPY";
				material.SetTexture(propertyName, source.GetTexture(propertyName));
				sharedMaterials[0] = material;
				component.materials = sharedMaterials;
				list.Add(material);
			}
		}
		// The previous copies are destroyed only after the new ones are assigned, so each renderer
		// always holds a live material.
		foreach (Material activeSkinMaterial in activeSkinMaterials)
		{
			UnityEngine.Object.Destroy(activeSkinMaterial);
		}
		activeSkinMaterials = list;
	}

	private void EnumerateWeaponParts(IEnumerable<GameObject> prefabs, List<GameObject> instances)
	{
		foreach (GameObject prefab in prefabs)
		{
			GameObject value = null;
			// Instances are cached by prefab name, so a repeated prefab reuses one instance and is
			// added to the list once per occurrence.
			weaponPartMap.TryGetValue(prefab.name, out value);
			if (value == null)
			{
				value = UnityEngine.Object.Instantiate(prefab);
				value.name = value.name.Replace("(Clone)", string.Empty);
				value.transform.parent = base.transform;
				value.transform.localPosition = Vector3.zero;
				value.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
				weaponPartMap[prefab.name] = value;
			}
			instances.Add(value);
		}
	}

	private void EnumerateTransitions(IEnumerable<GameObject> prefabs, List<GameObject> instances)
	{
		foreach (GameObject prefab in prefabs)
		{
			GameObject value = null;
			weaponPartTransitionMap.TryGetValue(prefab.name, out value);
			if (value == null)
			{
				value = UnityEngine.Object.Instantiate(prefab);
				value.name = value.name.Replace("(Clone)", string.Empty);
				value.transform.parent = base.transform;
				weaponPartTransitionMap[prefab.name] = value;
			}
			instances.Add(value);
		}
	}

	private void AttachWeaponParts(IList<GameObject> instances)
	{
		foreach (GameObject instance in instances)
		{
			if (!(instance != null))
			{
				continue;
			}
			// Parts with no parent locator stay directly under the root at the origin.
			Transform transform = MetaWeaponPart.FindParent(instance, instances);
			if (transform != null)
			{
				instance.transform.parent = transform;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
		}
	}

	private void ShowWeaponParts(IList<GameObject> instances)
	{
		foreach (GameObject instance in instances)
		{
			instance.gameObject.SetActive(true);
		}
	}

	private void RefreshLocators(string locatorPrefix)
	{
		MetaWeaponPart[] componentsInChildren = base.GetComponentsInChildren<MetaWeaponPart>(true);
		foreach (MetaWeaponPart metaWeaponPart in componentsInChildren)
		{
			metaWeaponPart.EnumerateLocators(locatorPrefix);
		}
	}

	private void BindWeaponLocators(WeaponProjectile weapon)
	{
		Transform transform = Helper.FindInChildren<Transform>(base.gameObject, "locator_RightHandGoal");
		Transform transform2 = Helper.FindInChildren<Transform>(base.gameObject, "locator_LeftHandGoal");
		Transform transform3 = Helper.FindInChildren<Transform>(base.gameObject, "locator_LeftHandGoalFemale");
		Transform weaponTipLocator = Helper.FindInChildren<Transform>(base.gameObject, "locator_WeaponTip");
		// Fallback chain: a missing left-hand goal uses the right-hand goal, and a missing female
		// goal uses the left-hand goal. The tip locator may still be null.
		if (transform2 == null)
		{
			transform2 = transform;
		}
		if (transform3 == null)
		{
			transform3 = transform2;
		}
		weapon.leftHandLocator = transform2;
		weapon.rightHandLocator = transform;
		weapon.leftHandLocator_Female = transform3;
		weapon.weaponTipLocator = weaponTipLocator;
	}
}
