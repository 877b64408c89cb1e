// The Unity engine's player loop, as a stand-in: the host (the start program or a test) calls
// PlayerLoop.RunFrame to advance one frame. Awake and OnEnable run when a component comes alive, Start
// before its first Update, then Update, coroutines, LateUpdate, end-of-frame coroutines and the
// destroys of the frame. An exception in one call or coroutine is logged and ends only that call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		class Invocation
		{
			public MonoBehaviour target;
			public string methodName;
			public float time;
		}

		class PendingDestroy
		{
			public Object target;
			public float time;
		}

		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Invocation> invocations = new List<Invocation>();
		static List<PendingDestroy> destroys = new List<PendingDestroy>();
		static Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

		// Set by Application.Quit: the host ends its frame loop when it sees it.
		public static bool QuitRequested { get; internal set; }

		// Advances one frame of deltaTime seconds (unscaled).
		public static void RunFrame(float deltaTime)
		{
			Time.Advance(deltaTime);
			Device.NextFrame();
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (!b.started && b.isActiveAndEnabled) {
					b.started = true;
					Call(b, "Start");
				}
			}
			Each("FixedUpdate");
			Each("Update");
			RunInvocations();
			ResumeCoroutines(false);
			Each("LateUpdate");
			ResumeCoroutines(true);
			RunDestroys();
		}

		// Destroys every object and forgets every behaviour, coroutine and timer, resets the clock, the
		// quit request and the device state (input, pending device callbacks, loaded scenes).
		public static void Reset()
		{
			GameObject.DestroyAll(false);
			behaviours.Clear();
			coroutines.Clear();
			invocations.Clear();
			destroys.Clear();
			Time.Reset();
			QuitRequested = false;
			Device.Reset();
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour b in behaviours.ToArray()) {
				if (b.started && b.isActiveAndEnabled) {
					Call(b, message);
				}
			}
		}

		// The method of that name declared on the type or a base class, public or not.
		internal static MethodInfo FindMessage(Type type, string name, object argument)
		{
			string key = type.FullName + ":" + name + ":" + (argument == null ? "" : argument.GetType().FullName);
			MethodInfo found;
			if (methodCache.TryGetValue(key, out found)) {
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name) {
						continue;
					}
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0 || (ps.Length == 1 && (argument == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(argument)))) {
						if (found == null || ps.Length == 1) {
							found = m;
						}
					}
				}
				if (found != null) {
					break;
				}
			}
			methodCache[key] = found;
			return found;
		}

		static void Call(MonoBehaviour b, string message)
		{
			MethodInfo method = FindMessage(b.GetType(), message, null);
			if (method == null || method.GetParameters().Length != 0) {
				return;
			}
			try {
				object result = method.Invoke(b, null);
				IEnumerator routine = result as IEnumerator;
				if (routine != null && b.gameObject.activeInHierarchy) {
					StartCoroutine(b, routine);
				}
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException);
			}
		}

		// Life cycle

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null) {
				return;
			}
			if (!behaviours.Contains(b)) {
				behaviours.Add(b);
			}
			Refresh(b);
		}

		// Brings the behaviour's life cycle in line with its state: Awake once its object is active,
		// OnEnable when it becomes active and enabled, OnDisable when it stops being so.
		static void Refresh(MonoBehaviour b)
		{
			if (b.destroyed || b.gameObject.pending) {
				return;
			}
			if (!b.awoken && b.gameObject.activeInHierarchy) {
				b.awoken = true;
				Call(b, "Awake");
			}
			bool live = b.awoken && b.isActiveAndEnabled;
			if (live && !b.live) {
				b.live = true;
				Call(b, "OnEnable");
			} else if (!live && b.live) {
				b.live = false;
				if (!b.gameObject.activeInHierarchy) {
					StopCoroutines(b, c => true);
				}
				Call(b, "OnDisable");
			}
		}

		// After an object's active state or parent changes.
		internal static void ApplyActivation(GameObject go)
		{
			foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true)) {
				Refresh(b);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb != null) {
				Refresh(mb);
			}
		}

		internal static void ComponentRemoved(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null) {
				return;
			}
			if (b.live) {
				b.live = false;
				Call(b, "OnDisable");
			}
			if (b.awoken) {
				Call(b, "OnDestroy");
			}
			StopCoroutines(b, co => true);
			invocations.RemoveAll(i => i.target == (object)b);
			behaviours.Remove(b);
		}

		// Destroy

		internal static void QueueDestroy(Object target, float delay)
		{
			destroys.Add(new PendingDestroy { target = target, time = Time.time + delay });
		}

		static void RunDestroys()
		{
			foreach (PendingDestroy d in destroys.ToArray()) {
				if (d.time <= Time.time) {
					destroys.Remove(d);
					if (d.target) {
						d.target.DestroyNow();
					}
				}
			}
		}

		// Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = owner };
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.owner == (object)owner && match(co)) {
					co.done = true;
					coroutines.Remove(co);
				}
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray()) {
				if (co.done || !Ready(co, endOfFrame)) {
					continue;
				}
				Step(co);
			}
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			object w = co.waitingOn;
			if (w is WaitForEndOfFrame) {
				return endOfFrame;
			}
			if (endOfFrame || co.yieldFrame == Time.frameCount) {
				return false;
			}
			if (w is WaitForSeconds) {
				return Time.time >= co.resumeTime;
			}
			if (w is Coroutine) {
				// A coroutine that ended in an exception leaves whoever waits on it waiting, as in the engine.
				return ((Coroutine)w).done && !((Coroutine)w).failed;
			}
			if (w is CustomYieldInstruction) {
				return !((CustomYieldInstruction)w).keepWaiting;
			}
			if (w is AsyncOperation) {
				return ((AsyncOperation)w).isDone;
			}
			return true;
		}

		// Runs the coroutine to its next yield (through nested enumerators) and records what it waits on.
		static void Step(Coroutine co)
		{
			co.waitingOn = null;
			while (co.stack.Count > 0) {
				IEnumerator top = co.stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					co.failed = true;
					Finish(co);
					return;
				}
				if (co.done) {
					return;
				}
				if (!more) {
					co.stack.Pop();
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator && !(yielded is CustomYieldInstruction)) {
					co.stack.Push((IEnumerator)yielded);
					continue;
				}
				co.waitingOn = yielded;
				co.yieldFrame = Time.frameCount;
				if (yielded is WaitForSeconds) {
					co.resumeTime = Time.time + ((WaitForSeconds)yielded).seconds;
				}
				return;
			}
			Finish(co);
		}

		static void Finish(Coroutine co)
		{
			co.done = true;
			coroutines.Remove(co);
		}

		// Invoke

		internal static void AddInvoke(MonoBehaviour target, string methodName, float delay)
		{
			invocations.Add(new Invocation { target = target, methodName = methodName, time = Time.time + delay });
		}

		static void RunInvocations()
		{
			foreach (Invocation i in invocations.ToArray()) {
				if (i.time > Time.time || !invocations.Contains(i)) {
					continue;
				}
				invocations.Remove(i);
				if (i.target.isActiveAndEnabled) {
					Call(i.target, i.methodName);
				}
			}
		}
	}
}
