// Stand-in for Prime31's Utils (plugin helpers): logObject writes an object to the log.
using System.Collections;
using System.Text;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(object obj)
		{
			Debug.Log(Describe(obj));
		}

		static string Describe(object obj)
		{
			if (obj == null) {
				return "null";
			}
			if (obj is string) {
				return (string)obj;
			}
			IDictionary dictionary = obj as IDictionary;
			if (dictionary != null) {
				StringBuilder sb = new StringBuilder("{");
				foreach (DictionaryEntry entry in dictionary) {
					sb.Append(sb.Length > 1 ? ", " : " ").Append(entry.Key).Append(": ").Append(Describe(entry.Value));
				}
				return sb.Append(" }").ToString();
			}
			IEnumerable list = obj as IEnumerable;
			if (list != null) {
				StringBuilder sb = new StringBuilder("[");
				foreach (object item in list) {
					sb.Append(sb.Length > 1 ? ", " : " ").Append(Describe(item));
				}
				return sb.Append(" ]").ToString();
			}
			return obj.ToString();
		}
	}
}
