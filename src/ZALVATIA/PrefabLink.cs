using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Places an instance of a linked prefab under its own object when it wakes (or when Awake is
	/// called by hand on a copy that was made disabled); the instance is PrefabInstance.
	/// </summary>
	public sealed class PrefabLink : MonoBehaviour
	{
		public GameObject[] prefabs = new GameObject[0];

		private GameObject prefabInstance;

		public GameObject PrefabInstance
		{
			get { return prefabInstance; }
		}

		public int layer
		{
			get { return gameObject.layer; }
			set { gameObject.layer = value; }
		}

		/// <summary>
		/// Makes the instance of the first linked prefab, once.
		/// </summary>
		public void Awake()
		{
			if (prefabInstance != null || prefabs == null)
			{
				return;
			}
			foreach (GameObject prefab in prefabs)
			{
				if (prefab == null)
				{
					continue;
				}
				prefabInstance = Instantiate(prefab, transform, false);
				prefabInstance.name = prefab.name;
				break;
			}
		}
	}
}
