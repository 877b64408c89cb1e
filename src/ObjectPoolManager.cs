using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The object pools of prefabs that carry a PoolObject: Instantiate hands out an idle instance (or
/// makes one) and Destroy gives it back, parked inactive under the pool's warm-up partition. Prefabs
/// without a PoolObject are instantiated and destroyed as usual.
/// </summary>
public sealed class ObjectPoolManager
{
	/// <summary>
	/// The instances of one pooled prefab.
	/// </summary>
	public sealed class ObjectPool
	{
		private readonly GameObject prefab;
		private readonly PoolObject settings;
		private readonly List<GameObject> idle = new List<GameObject>();
		private readonly List<GameObject> busy = new List<GameObject>();
		private Func<GameObject> instantiateDelegate;

		/// <summary>
		/// Where idle instances wait.
		/// </summary>
		public PartitionID WarmUpPartition = PartitionID.Persistent;

		public ObjectPool(GameObject prefab)
		{
			this.prefab = prefab;
			settings = prefab.GetComponent<PoolObject>();
		}

		public GameObject PrefabObject
		{
			get { return prefab; }
		}

		/// <summary>
		/// Makes new instances with del instead of copying the prefab.
		/// </summary>
		public void SetInstantiateDelegate(Func<GameObject> del)
		{
			instantiateDelegate = del;
		}

		public bool IsBusy()
		{
			return BusyCount() > 0;
		}

		public int BusyCount()
		{
			busy.RemoveAll(go => go == null);
			return busy.Count;
		}

		internal bool Owns(GameObject go)
		{
			return busy.Contains(go) || idle.Contains(go);
		}

		/// <summary>
		/// An idle instance, or a new one while under the limit; null when the limit is reached.
		/// </summary>
		internal GameObject Take()
		{
			idle.RemoveAll(go => go == null);
			GameObject go;
			if (idle.Count > 0)
			{
				go = idle[idle.Count - 1];
				idle.RemoveAt(idle.Count - 1);
			}
			else
			{
				int max = settings != null ? settings.maxInstances : 0;
				if (max > 0 && BusyCount() >= max)
				{
					Debug.LogWarning("ObjectPool: " + prefab.name + " has all its " + max + " instances in use");
					return null;
				}
				go = Make();
			}
			busy.Add(go);
			return go;
		}

		private GameObject Make()
		{
			GameObject go = instantiateDelegate != null ? instantiateDelegate() : Helper.InstantiateDisabled(prefab);
			go.SetActive(false);
			go.name = prefab.name;
			foreach (IPoolRecycleable r in go.GetComponentsInChildren<IPoolRecycleable>(true))
			{
				r.PoolObject_Warmup();
			}
			Park(go);
			return go;
		}

		private void Park(GameObject go)
		{
			go.SetActive(false);
			go.transform.SetParent(ZALVATIA.SceneManager.GetPartition(WarmUpPartition).transform, false);
		}

		internal void Give(GameObject go)
		{
			foreach (IPoolRecycleable r in go.GetComponentsInChildren<IPoolRecycleable>(true))
			{
				r.PoolObject_OnDestroy();
			}
			busy.Remove(go);
			Park(go);
			idle.Add(go);
		}

		/// <summary>
		/// Makes idle instances until there are maxWarmUpInstances of them.
		/// </summary>
		internal void WarmUp()
		{
			int count = settings != null ? settings.maxWarmUpInstances : 0;
			idle.RemoveAll(go => go == null);
			while (idle.Count + BusyCount() < count)
			{
				idle.Add(Make());
			}
		}

		/// <summary>
		/// Drops the instance maker handed in with SetInstantiateDelegate.
		/// </summary>
		public void Release()
		{
			instantiateDelegate = null;
		}

		public void DestroyInstances()
		{
			DestroyIdle();
			foreach (GameObject go in busy)
			{
				if (go != null)
				{
					UnityEngine.Object.Destroy(go);
				}
			}
			busy.Clear();
		}

		internal void DestroyIdle()
		{
			foreach (GameObject go in idle)
			{
				if (go != null)
				{
					UnityEngine.Object.Destroy(go);
				}
			}
			idle.Clear();
		}
	}

	private readonly Dictionary<GameObject, ObjectPool> pools = new Dictionary<GameObject, ObjectPool>();

	/// <summary>
	/// The pool of a prefab that carries a PoolObject (made on first ask), else null.
	/// </summary>
	public ObjectPool GetPool(GameObject prefab)
	{
		ObjectPool pool;
		if (prefab == null)
		{
			return null;
		}
		if (!pools.TryGetValue(prefab, out pool) && prefab.GetComponent<PoolObject>() != null)
		{
			pool = new ObjectPool(prefab);
			pools[prefab] = pool;
		}
		return pool;
	}

	public GameObject Instantiate(GameObject prefab)
	{
		return Instantiate(prefab, prefab.transform.position, prefab.transform.rotation, null, false);
	}

	public GameObject Instantiate(GameObject prefab, bool local)
	{
		return Instantiate(prefab, prefab.transform.position, prefab.transform.rotation, null, local);
	}

	public GameObject Instantiate(GameObject prefab, GameObject partition)
	{
		return Instantiate(prefab, prefab.transform.position, prefab.transform.rotation, partition, false);
	}

	public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return Instantiate(prefab, position, rotation, null, false);
	}

	public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, GameObject partition)
	{
		return Instantiate(prefab, position, rotation, partition, false);
	}

	/// <summary>
	/// An instance of prefab under partition (the scene root when null), at position and rotation,
	/// in the partition's space when local. Null when a full pool has no instance to give.
	/// </summary>
	public GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, GameObject partition, bool local)
	{
		ObjectPool pool = GetPool(prefab);
		if (pool == null)
		{
			GameObject plain = UnityEngine.Object.Instantiate(prefab, position, rotation);
			Place(plain, position, rotation, partition, local);
			return plain;
		}
		GameObject go = pool.Take();
		if (go == null)
		{
			return null;
		}
		Place(go, position, rotation, partition, local);
		go.SetActive(true);
		foreach (IPoolRecycleable r in go.GetComponentsInChildren<IPoolRecycleable>(true))
		{
			r.PoolObject_Start();
		}
		return go;
	}

	private static void Place(GameObject go, Vector3 position, Quaternion rotation, GameObject partition, bool local)
	{
		go.transform.SetParent(partition != null ? partition.transform : null, true);
		if (local)
		{
			go.transform.localPosition = position;
			go.transform.localRotation = rotation;
		}
		else
		{
			go.transform.position = position;
			go.transform.rotation = rotation;
		}
	}

	/// <summary>
	/// Gives a pooled instance back to its pool; any other object is destroyed.
	/// </summary>
	public void Destroy(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		foreach (ObjectPool pool in pools.Values)
		{
			if (pool.Owns(go))
			{
				pool.Give(go);
				return;
			}
		}
		UnityEngine.Object.Destroy(go);
	}

	/// <summary>
	/// Makes the warm-up instances of each pooled prefab ahead of use.
	/// </summary>
	public void WarmUpObjectPools(IEnumerable<PoolObject> prefabs)
	{
		foreach (PoolObject p in prefabs)
		{
			ObjectPool pool = p != null ? GetPool(p.gameObject) : null;
			if (pool != null)
			{
				pool.WarmUp();
			}
		}
	}

	/// <summary>
	/// Forgets the prefab's pool, destroying its idle instances (and those in use when
	/// destroyInstances).
	/// </summary>
	public void EmptyPool(GameObject prefab, bool destroyInstances)
	{
		ObjectPool pool;
		if (prefab == null || !pools.TryGetValue(prefab, out pool))
		{
			return;
		}
		if (destroyInstances)
		{
			pool.DestroyInstances();
		}
		else
		{
			pool.DestroyIdle();
		}
		pools.Remove(prefab);
	}

	/// <summary>
	/// Destroys every pool's idle instances and forgets the pools.
	/// </summary>
	public void ReleaseAllPools()
	{
		foreach (ObjectPool pool in pools.Values)
		{
			pool.DestroyIdle();
		}
		pools.Clear();
	}
}
