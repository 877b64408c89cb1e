// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity engine): a part of a GameObject,
// with the component searches and messages of its GameObject, and the enabled state of a behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject owner;

		public GameObject gameObject {
			get { return owner; }
			internal set { owner = value; }
		}

		public Transform transform {
			get { return owner != null ? owner.transform : null; }
		}

		public override string name {
			get { return owner != null ? owner.name : base.name; }
			set {
				if (owner != null) {
					owner.name = value;
				} else {
					base.name = value;
				}
			}
		}

		public string tag {
			get { return owner.tag; }
			set { owner.tag = value; }
		}

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return owner.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return owner.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { owner.SendMessage(methodName, value, options); }

		// Instantiate of a component copies its whole GameObject and gives back the copy's component.
		internal override Object CloneObject()
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			owner.CloneHierarchy(map);
			return map[this];
		}

		internal override void DestroyNow()
		{
			// Destroying a Transform does nothing here and logs nothing, unlike Unity, which
			// refuses it with an error that says to destroy the GameObject instead.
			if (destroyed || this is Transform) {
				return;
			}
			PlayerLoop.ComponentRemoved(this);
			owner.components.Remove(this);
			base.DestroyNow();
		}
	}

	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled {
			get { return enabledFlag; }
			set {
				if (enabledFlag == value) {
					return;
				}
				enabledFlag = value;
				PlayerLoop.EnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled {
			get { return enabledFlag && !destroyed && gameObject != null && gameObject.activeInHierarchy; }
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}
}
