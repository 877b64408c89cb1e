// Part of the Unity engine stand-in: the copy that Instantiate makes of a component's serialized fields
// (public or [SerializeField], not [NonSerialized]), as the engine's serializer would: values, strings,
// arrays and lists, [Serializable] classes deep, the engine's own data classes whole; references to objects inside the copied hierarchy are
// pointed at their copies. Other fields keep what the copy's constructor gave them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class SerializedCopy
	{
		static readonly object Skip = new object();
		const int MaxDepth = 10;
		// The engine's own serializable classes (RectOffset, AnimationCurve ...) keep all their data.
		static readonly MethodInfo MemberwiseCopy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			CopyFields(from, to, map, 0);
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!IsSerialized(f)) {
						continue;
					}
					object value = CopyValue(f.GetValue(from), map, depth);
					if (value != Skip) {
						f.SetValue(to, value);
					}
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) {
				return false;
			}
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null) {
				return null;
			}
			Object obj = value as Object;
			if (obj != null) {
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) {
				return value;
			}
			if (depth >= MaxDepth) {
				return Skip;
			}
			Array array = value as Array;
			if (array != null) {
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) {
					object element = CopyValue(array.GetValue(i), map, depth + 1);
					copy.SetValue(element == Skip ? null : element, i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object element in (IList)value) {
					object e = CopyValue(element, map, depth + 1);
					copy.Add(e == Skip ? null : e);
				}
				return copy;
			}
			if (type.IsValueType) {
				if (type.Namespace == "UnityEngine") {
					return value;
				}
				object boxed = RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(value, boxed, map, depth + 1);
				return boxed;
			}
			if (type.Namespace == "UnityEngine") {
				return MemberwiseCopy.Invoke(value, null);
			}
			if (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !(value is IDictionary)) {
				object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(type, true)
					: RuntimeHelpers.GetUninitializedObject(type);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return Skip;
		}
	}
}
