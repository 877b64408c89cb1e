// Stand-in for UnityEngine.Object (Unity engine): identity, names, the engine's null test of a destroyed
// object, Instantiate as a deep copy, Destroy at the end of the frame, and the object searches.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceID;
		// Every live object, weakly held, for Resources.FindObjectsOfTypeAll.
		static ConditionalWeakTable<Object, object> liveObjects = new ConditionalWeakTable<Object, object>();

		int instanceID;
		string objectName = string.Empty;
		internal bool destroyed;

		public HideFlags hideFlags { get; set; }

		public Object()
		{
			// Instance IDs in this stub count up from 1 for every object, whereas the engine gives
			// objects created at run time negative IDs.
			instanceID = ++nextInstanceID;
			liveObjects.Add(this, null);
		}

		public virtual string name {
			get { return objectName; }
			set { objectName = value ?? string.Empty; }
		}

		public int GetInstanceID()
		{
			return instanceID;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) {
				return false;
			}
			return this == o;
		}

		public override int GetHashCode()
		{
			return instanceID;
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull) {
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		// What a copy of this object is: a plain member-wise copy for assets; GameObject and Component
		// copy their whole hierarchy.
		internal virtual Object CloneObject()
		{
			Object copy = (Object)MemberwiseClone();
			copy.instanceID = ++nextInstanceID;
			liveObjects.Add(copy, null);
			return copy;
		}

		internal static IEnumerable<Object> AllLiveObjects()
		{
			foreach (KeyValuePair<Object, object> entry in liveObjects) {
				if (!entry.Key.destroyed) {
					yield return entry.Key;
				}
			}
		}

		internal static void Forget(Object o)
		{
			liveObjects.Remove(o);
		}

		// Instantiate

		public static Object Instantiate(Object original)
		{
			return InstantiateAt(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)InstantiateAt(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)InstantiateAt(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)InstantiateAt(original, parent, worldPositionStays, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)InstantiateAt(original, null, false, position, rotation);
		}

		// The copy is placed before its components wake, as in the engine.
		static Object InstantiateAt(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original)) {
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Object copy = original.CloneObject();
			GameObject go = GameObjectOf(copy);
			if (go == null) {
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Transform source = GameObjectOf(original).transform;
			go.name = source.gameObject.name + "(Clone)";
			go.transform.position = source.position;
			go.transform.rotation = source.rotation;
			if (parent != null) {
				go.transform.SetParent(parent, worldPositionStays || position.HasValue);
			}
			if (position.HasValue) {
				go.transform.position = position.Value;
				go.transform.rotation = rotation.Value;
			}
			go.OnCreated();
			return copy;
		}

		static GameObject GameObjectOf(Object o)
		{
			GameObject go = o as GameObject;
			if (go != null) {
				return go;
			}
			Component c = o as Component;
			return c != null ? c.gameObject : null;
		}

		// Destroy

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) {
				return;
			}
			PlayerLoop.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored in this stub and any object is destroyed at once,
		/// whereas the engine refuses to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj)) {
				return;
			}
			obj.DestroyNow();
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		internal virtual void DestroyNow()
		{
			destroyed = true;
			Forget(this);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = GameObjectOf(target);
			if (go != null) {
				go.transform.root.gameObject.dontDestroyOnLoad = true;
			}
		}

		// Searches: objects in active GameObjects only, as the engine does.

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType(type).FirstOrDefault();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.AllGameObjects()) {
				if (!go.activeInHierarchy) {
					continue;
				}
				if (type.IsInstanceOfType(go)) {
					found.Add(go);
				}
				foreach (Component c in go.components) {
					Behaviour b = c as Behaviour;
					if (type.IsInstanceOfType(c) && (b == null || b.enabled)) {
						found.Add(c);
					}
				}
			}
			Array typed = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) {
				typed.SetValue(found[i], i);
			}
			return (Object[])typed;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
	}
}
