using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Keeps the session's partitions, root objects that spawned objects are grouped under (hidden
	/// partitions stay inactive; FlushPartitions empties all but the persistent ones), and the object
	/// pools.
	/// </summary>
	public sealed class SceneManager : MonoSingletonAuto<SceneManager>
	{
		private static readonly ObjectPoolManager objectPools = new ObjectPoolManager();

		private readonly Dictionary<PartitionID, GameObject> partitions = new Dictionary<PartitionID, GameObject>();

		public static ObjectPoolManager ObjectPools
		{
			get { return objectPools; }
		}

		/// <summary>
		/// The root object of a partition, made on first use.
		/// </summary>
		public static GameObject GetPartition(PartitionID id)
		{
			SceneManager manager = Instance;
			GameObject partition;
			if (!manager.partitions.TryGetValue(id, out partition) || partition == null)
			{
				partition = new GameObject("Partition: " + id);
				partition.transform.SetParent(manager.transform, false);
				if (System.Array.IndexOf(ProjectGlobals.HidePartitions(), id) >= 0)
				{
					partition.SetActive(false);
				}
				manager.partitions[id] = partition;
			}
			return partition;
		}

		public static void AddToPartition(Transform t, PartitionID id)
		{
			t.SetParent(GetPartition(id).transform, true);
		}

		/// <summary>
		/// Destroys everything under the partitions that are not persistent.
		/// </summary>
		public static void FlushPartitions()
		{
			if (!ValidInstance())
			{
				return;
			}
			PartitionID[] persistent = ProjectGlobals.PersistentPartitions();
			foreach (KeyValuePair<PartitionID, GameObject> pair in Instance.partitions)
			{
				if (pair.Value != null && System.Array.IndexOf(persistent, pair.Key) < 0)
				{
					pair.Value.DestroyAllChildren();
				}
			}
		}
	}
}
