// Stand-in for UnityEngine.JsonUtility (Unity engine): JSON to and from the public fields of plain
// classes, as the engine's serializer does (properties and [NonSerialized] fields are left out, unknown
// keys are ignored, missing keys keep the field's initial value; ISerializationCallbackReceiver is told
// before writing and after reading). Built on System.Text.Json.
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions options = CreateOptions();

		static JsonSerializerOptions CreateOptions()
		{
			DefaultJsonTypeInfoResolver resolver = new DefaultJsonTypeInfoResolver();
			resolver.Modifiers.Add(FieldsOnly);
			return new JsonSerializerOptions {
				IncludeFields = true,
				TypeInfoResolver = resolver,
				ReadCommentHandling = JsonCommentHandling.Skip,
				AllowTrailingCommas = true
			};
		}

		static void FieldsOnly(JsonTypeInfo info)
		{
			if (info.Kind != JsonTypeInfoKind.Object) {
				return;
			}
			if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(info.Type)) {
				info.OnSerializing = o => ((ISerializationCallbackReceiver)o).OnBeforeSerialize();
				info.OnDeserialized = o => ((ISerializationCallbackReceiver)o).OnAfterDeserialize();
			}
			for (int i = info.Properties.Count - 1; i >= 0; i--) {
				FieldInfo field = info.Properties[i].AttributeProvider as FieldInfo;
				if (field == null || field.IsNotSerialized || field.IsInitOnly) {
					info.Properties.RemoveAt(i);
				}
			}
		}

		public static T FromJson<T>(string json)
		{
			return (T)FromJson(json, typeof(T));
		}

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) {
				return null;
			}
			try {
				return JsonSerializer.Deserialize(json, type, options);
			} catch (JsonException e) {
				throw new ArgumentException("JSON parse error: " + e.Message, e);
			}
		}

		public static string ToJson(object obj)
		{
			return obj == null ? string.Empty : JsonSerializer.Serialize(obj, obj.GetType(), options);
		}
	}
}
