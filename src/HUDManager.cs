using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the HUD: the HUD groups (prefabs "HUD_" + group name among the game resources' prefab
/// references), whose elements are found by object name, shown and hidden; and the camera that
/// draws the 3D HUD over levels. An element is a direct child of a group, or any object of it with a
/// HUD_ElementBase.
/// </summary>
public class HUDManager : MonoSingletonAuto<HUDManager>
{
	// Values of the orthographic camera that draws the 3D HUD.
	private const float hudCameraNear = 0.3f;
	private const float hudCameraSize = 2.05f;
	private const float hudCameraDepth = 10f;

	private Dictionary<string, GameObject> groups = new Dictionary<string, GameObject>();
	private Dictionary<string, GameObject> elements = new Dictionary<string, GameObject>();
	// Elements that HideActiveHUDs hid, for ShowActiveHUDs to bring back.
	private List<GameObject> hiddenActiveHUDs = new List<GameObject>();
	private Camera hudCamera;

	public static HUDManager instance
	{
		get { return Instance; }
	}

	/// <summary>
	/// The camera of the 3D HUD; null until it is first enabled.
	/// </summary>
	public Camera HUDCamera
	{
		get { return hudCamera; }
	}

	/// <summary>
	/// Makes the group's elements once; later calls for the same group do nothing.
	/// </summary>
	public void CreateHUDGroup(string groupName)
	{
		GameObject group;
		if (groups.TryGetValue(groupName, out group) && group != null)
		{
			return;
		}

		GameObject prefab = MonoSingleton<GameResourceHolder>.ValidInstance(false) ? MonoSingleton<GameResourceHolder>.Instance.GetReferencedPrefab("HUD_" + groupName) : null;
		if (prefab == null)
		{
			Debug.LogWarning("HUDManager: no HUD group " + groupName);
			return;
		}

		group = Instantiate(prefab);
		group.name = groupName;
		group.transform.SetParent(transform, false);
		groups[groupName] = group;

		foreach (Transform child in group.transform)
		{
			elements[child.name] = child.gameObject;
		}
		foreach (HUD_ElementBase element in group.GetComponentsInChildren<HUD_ElementBase>(true))
		{
			elements[element.gameObject.name] = element.gameObject;
		}
	}

	public static GameObject GetHUDElementObject(string name)
	{
		GameObject go;
		if (ValidInstance() && Instance.elements.TryGetValue(name, out go) && go != null)
		{
			return go;
		}
		return null;
	}

	public static HUD_ElementBase GetHUDElement(string name)
	{
		return GetHUDElementComponent<HUD_ElementBase>(name);
	}

	public static T GetHUDElement<T>(string name) where T : HUD_ElementBase
	{
		return GetHUDElementComponent<T>(name);
	}

	public static T GetHUDElementComponent<T>(string name) where T : Component
	{
		GameObject go = GetHUDElementObject(name);
		return (go != null) ? go.GetComponent<T>() : null;
	}

	/// <summary>
	/// Shows or hides an element. With restart, an element that already shows is shown afresh, so
	/// what it does on being enabled runs again.
	/// </summary>
	public static void Show(string name, bool show, bool restart)
	{
		GameObject go = GetHUDElementObject(name);
		if (go == null)
		{
			return;
		}
		Instance.hiddenActiveHUDs.Remove(go);
		if (show && restart && go.activeSelf)
		{
			go.SetActive(false);
		}
		go.SetActive(show);
	}

	public static void Hide(string name)
	{
		Show(name, false, false);
	}

	public static bool isShowing(string name)
	{
		GameObject go = GetHUDElementObject(name);
		return go != null && go.activeSelf;
	}

	public static void SetHUDElementActive(string name, bool active)
	{
		GameObject go = GetHUDElementObject(name);
		if (go != null)
		{
			go.SetActive(active);
		}
	}

	/// <summary>
	/// Hides every element that shows, until ShowActiveHUDs.
	/// </summary>
	public void HideActiveHUDs()
	{
		foreach (GameObject go in elements.Values)
		{
			if (go != null && go.activeSelf)
			{
				go.SetActive(false);
				hiddenActiveHUDs.Add(go);
			}
		}
	}

	/// <summary>
	/// Shows again the elements that HideActiveHUDs hid.
	/// </summary>
	public void ShowActiveHUDs()
	{
		foreach (GameObject go in hiddenActiveHUDs)
		{
			if (go != null)
			{
				go.SetActive(true);
			}
		}
		hiddenActiveHUDs.Clear();
	}

	public void Enable3DHUDCamera()
	{
		if (hudCamera == null)
		{
			GameObject go = new GameObject("HUD3DCamera");
			go.transform.SetParent(transform, false);
			hudCamera = go.AddComponent<Camera>();
			hudCamera.orthographic = true;
			hudCamera.orthographicSize = hudCameraSize;
			hudCamera.nearClipPlane = hudCameraNear;
			hudCamera.clearFlags = CameraClearFlags.Depth;
			hudCamera.depth = hudCameraDepth;
		}
		hudCamera.enabled = true;
	}

	public void Disable3DHUDCamera()
	{
		if (hudCamera != null)
		{
			hudCamera.enabled = false;
		}
	}
}
