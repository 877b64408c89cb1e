// Stand-in for UnityEngine.GameObject (Unity engine): a named node of the scene that holds components,
// with active state, component search, messages and a deep copy of its hierarchy for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		// Every GameObject not yet destroyed, in creation order.
		static List<GameObject> allGameObjects = new List<GameObject>();

		internal List<Component> components = new List<Component>();
		internal bool dontDestroyOnLoad;
		// The loaded scene a root object was moved to (SceneManager.MoveGameObjectToScene); null: the active scene.
		internal string scene;
		// A copy that Instantiate has not finished placing: its components wait to wake.
		internal bool pending;
		bool active = true;
		Transform transformComponent;

		/// <summary>
		/// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
		/// error for any other value.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is stored here, and Component.tag writes through to it, unlike Unity, whose
		/// setter throws when the tag is not defined in the tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, new Type[0]) { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			transformComponent = new Transform();
			transformComponent.gameObject = this;
			this.components.Add(transformComponent);
			allGameObjects.Add(this);
			foreach (Type t in components) {
				AddComponent(t);
			}
		}

		// A copy made by Instantiate: no components yet, not registered until CloneObject fills it.
		GameObject(GameObject original)
		{
			name = original.name;
			layer = original.layer;
			tag = original.tag;
			active = original.active;
		}

		public Transform transform {
			get { return transformComponent; }
		}

		public GameObject gameObject {
			get { return this; }
		}

		public bool activeSelf {
			get { return active; }
		}

		public bool activeInHierarchy {
			get {
				if (!active || destroyed) {
					return false;
				}
				Transform parent = transformComponent.parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		internal static List<GameObject> AllGameObjects()
		{
			return new List<GameObject>(allGameObjects);
		}

		public void SetActive(bool value)
		{
			if (active == value) {
				return;
			}
			active = value;
			PlayerLoop.ApplyActivation(this);
		}

		// Components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach (Type needed in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
					if (needed != null && !needed.IsAbstract && GetComponent(needed) == null) {
						AddComponent(needed);
					}
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			PlayerLoop.ComponentAdded(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c) && !c.destroyed) {
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in components) {
				if (type.IsInstanceOfType(c) && !c.destroyed) {
					found.Add(c);
				}
			}
			return found.ToArray();
		}

		public T[] GetComponents<T>()
		{
			return Typed<T>(GetComponents(typeof(T)));
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			Component[] found = GetComponentsInChildren(type, includeInactive);
			return found.Length > 0 ? found[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		// Depth first, this object first; inactive objects only when asked for.
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !activeInHierarchy) {
				return;
			}
			found.AddRange(GetComponents(type));
			foreach (Transform child in transformComponent.children.ToArray()) {
				child.gameObject.CollectInChildren(type, includeInactive, found);
			}
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return Typed<T>(GetComponentsInChildren(typeof(T), includeInactive));
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transformComponent; t != null; t = t.parent) {
				if (t.gameObject.activeInHierarchy) {
					Component c = t.gameObject.GetComponent(type);
					if (c != null) {
						return c;
					}
				}
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		static T[] Typed<T>(Component[] found)
		{
			T[] typed = new T[found.Length];
			for (int i = 0; i < found.Length; i++) {
				typed[i] = (T)(object)found[i];
			}
			return typed;
		}

		// Messages: a method of that name on each MonoBehaviour, with no argument or one, called by reflection.

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			// The message reaches the MonoBehaviours even when this object is inactive in the
			// hierarchy, unlike Unity, which sends no message to inactive objects.
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		List<Transform> AllTransformsBelow()
		{
			List<Transform> list = new List<Transform>();
			list.Add(transformComponent);
			for (int i = 0; i < list.Count; i++) {
				list.AddRange(list[i].children);
			}
			return list;
		}

		bool Deliver(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in components.ToArray()) {
				if (!(c is MonoBehaviour) || c.destroyed) {
					continue;
				}
				MethodInfo method = PlayerLoop.FindMessage(c.GetType(), methodName, value);
				if (method == null) {
					continue;
				}
				received = true;
				object[] args = method.GetParameters().Length == 0 ? new object[0] : new object[] { value };
				try {
					object result = method.Invoke(c, args);
					if (result is IEnumerator) {
						((MonoBehaviour)c).StartCoroutine((IEnumerator)result);
					}
				} catch (TargetInvocationException e) {
					Debug.LogException(e.InnerException);
				}
			}
			return received;
		}

		// Instantiate: copy this object and everything below it, then point the copies' references
		// to objects inside the copied hierarchy at their copies, as the engine does.

		internal override Object CloneObject()
		{
			return CloneHierarchy(new Dictionary<Object, Object>());
		}

		internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
		{
			GameObject copy = CopyHierarchy(map);
			foreach (KeyValuePair<Object, Object> pair in map) {
				Component original = pair.Key as Component;
				if (original != null && !(original is Transform)) {
					SerializedCopy.CopyFields(original, (Component)pair.Value, map);
				}
			}
			return copy;
		}

		GameObject CopyHierarchy(Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(this);
			copy.pending = true;
			map[this] = copy;
			foreach (Component c in components) {
				if (c.destroyed) {
					continue;
				}
				Component cc;
				if (c is Transform) {
					cc = new Transform();
					copy.transformComponent = (Transform)cc;
				} else {
					cc = (Component)Activator.CreateInstance(c.GetType(), true);
				}
				cc.gameObject = copy;
				Behaviour b = c as Behaviour;
				if (b != null) {
					((Behaviour)cc).enabledFlag = b.enabledFlag;
				}
				copy.components.Add(cc);
				map[c] = cc;
			}
			Transform tc = copy.transformComponent;
			tc.localPosition = transformComponent.localPosition;
			tc.localRotation = transformComponent.localRotation;
			tc.localScale = transformComponent.localScale;
			allGameObjects.Add(copy);
			foreach (Transform child in transformComponent.children) {
				GameObject childCopy = child.gameObject.CopyHierarchy(map);
				childCopy.transformComponent.parentTransform = tc;
				tc.children.Add(childCopy.transformComponent);
			}
			return copy;
		}

		// Called once a copy is in place: its components wake as if they had just been added.
		internal void OnCreated()
		{
			foreach (Transform t in AllTransformsBelow()) {
				t.gameObject.pending = false;
			}
			foreach (Transform t in AllTransformsBelow()) {
				foreach (Component c in t.gameObject.components.ToArray()) {
					PlayerLoop.ComponentAdded(c);
				}
			}
		}

		internal override void DestroyNow()
		{
			if (destroyed) {
				return;
			}
			foreach (Transform child in transformComponent.children.ToArray()) {
				child.gameObject.DestroyNow();
			}
			foreach (Component c in components.ToArray()) {
				PlayerLoop.ComponentRemoved(c);
			}
			transformComponent.SetParent(null, false);
			allGameObjects.Remove(this);
			foreach (Component c in components) {
				c.destroyed = true;
				Forget(c);
			}
			base.DestroyNow();
		}

		// Drops every object (a test starting over, or a scene load that keeps nothing).
		internal static void DestroyAll(bool keepDontDestroyOnLoad)
		{
			foreach (GameObject go in AllGameObjects()) {
				if (go.transform.parent == null && !(keepDontDestroyOnLoad && go.dontDestroyOnLoad)) {
					go.DestroyNow();
				}
			}
		}
	}
}
