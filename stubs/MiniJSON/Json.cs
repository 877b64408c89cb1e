// Stand-in for MiniJSON (a small JSON parser): parses JSON text into plain objects, handing the
// parsing to the framework's System.Text.Json. Objects become Dictionary<string, object>, arrays
// List<object>, strings string, true/false bool, null null; integers become long and other numbers
// double (or int and float when the two flags are false). Text that is not valid JSON gives null.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json, bool integersAsLong, bool floatsAsDouble)
		{
			if (json == null) {
				return null;
			}
			try {
				using (JsonDocument document = JsonDocument.Parse(json)) {
					return Convert(document.RootElement, integersAsLong, floatsAsDouble);
				}
			} catch (JsonException) {
				return null;
			}
		}

		static object Convert(JsonElement element, bool integersAsLong, bool floatsAsDouble)
		{
			switch (element.ValueKind) {
			case JsonValueKind.Object:
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject()) {
					dictionary[property.Name] = Convert(property.Value, integersAsLong, floatsAsDouble);
				}
				return dictionary;
			case JsonValueKind.Array:
				List<object> list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray()) {
					list.Add(Convert(item, integersAsLong, floatsAsDouble));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				long integer;
				if (element.TryGetInt64(out integer)) {
					return integersAsLong ? (object)integer : (object)(int)integer;
				}
				double number = double.Parse(element.GetRawText(), NumberStyles.Float, CultureInfo.InvariantCulture);
				return floatsAsDouble ? (object)number : (object)(float)number;
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}
	}
}
