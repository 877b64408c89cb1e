using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game's JSON front: reads and writes objects with the JSON library chosen per call (Unity's
/// JsonUtility, or LitJson; FastJson data is handled by LitJson, which maps the same public members).
/// JsonUtility reads objects only, so a list is read through a wrapper object whose field "data"
/// holds it: RequestDataFile2 hands data files on in that form, and ToObject&lt;T&gt; wraps a
/// top-level array itself.
/// </summary>
public static class ZALVATIAJson
{
	public enum JsonLib
	{
		UnityJson,
		LitJson,
		FastJson
	}

	// The object a top-level JSON array is read through.
	[Serializable]
	private class Wrapper<T>
	{
		public T data;
	}

	public static T ToObject<T>(this string json, JsonLib lib)
	{
		if (lib != JsonLib.UnityJson)
		{
			return LitJson.JsonMapper.ToObject<T>(json);
		}
		if (json.TrimStart().StartsWith("["))
		{
			return ToObject<T, Wrapper<T>>("{\"data\":" + json + "}", lib);
		}
		return JsonUtility.FromJson<T>(json);
	}

	/// <summary>
	/// Reads json, an object whose field "data" holds the value (as RequestDataFile2 gives a data
	/// file), through TWrapper, a class with that field, and returns the value.
	/// </summary>
	public static T ToObject<T, TWrapper>(this string json, JsonLib lib)
	{
		object wrapper = lib == JsonLib.UnityJson ? JsonUtility.FromJson<TWrapper>(json) : LitJson.JsonMapper.ToObject<TWrapper>(json);
		FieldInfo field = typeof(TWrapper).GetField("data", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		return wrapper == null ? default(T) : (T)field.GetValue(wrapper);
	}

	public static string ToJson(object obj, JsonLib lib)
	{
		return lib == JsonLib.UnityJson ? JsonUtility.ToJson(obj) : LitJson.JsonMapper.ToJson(obj);
	}

	public static string FromObject(object obj, JsonLib lib)
	{
		return ToJson(obj, lib);
	}
}
