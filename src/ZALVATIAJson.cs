using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game's JSON front: reads and writes objects with the JSON library chosen per call (Unity's
/// JsonUtility, or LitJson; FastJson data is handled by LitJson, which maps the same public members).
/// Top-level arrays are wrapped in an object first, since JsonUtility reads objects only.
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
			return ToObject<T, Wrapper<T>>(json, lib);
		}
		return JsonUtility.FromJson<T>(json);
	}

	/// <summary>
	/// Reads through TWrapper, a class whose field "data" holds the list: either an object with
	/// that field (as RequestDataFile2 hands over) or a bare JSON array, which is wrapped first.
	/// </summary>
	public static T ToObject<T, TWrapper>(this string json, JsonLib lib)
	{
		string wrapped = json.TrimStart().StartsWith("[") ? "{\"data\":" + json + "}" : json;
		object wrapper = lib == JsonLib.UnityJson ? JsonUtility.FromJson<TWrapper>(wrapped) : LitJson.JsonMapper.ToObject<TWrapper>(wrapped);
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
