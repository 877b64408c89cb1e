// Stand-in for UnityEngine.PlayerPrefs (Unity engine): typed key/value settings kept in the file
// PlayerPrefs.json under Application.persistentDataPath. Save writes the file (Application.Quit saves
// too, as the engine does); the file is read again whenever persistentDataPath names another folder.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// The file's content: a key holds one value of one type, as in the engine.
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		const string FileName = "PlayerPrefs.json";

		static JsonSerializerOptions options = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
		static Store store;
		static string folder;

		static Store Current {
			get {
				string path = Application.persistentDataPath;
				// Unsaved changes are dropped when persistentDataPath names another folder,
				// because the store is then read afresh from that folder's file. The engine's
				// prefs do not depend on persistentDataPath, so changing it loses nothing there.
				if (store == null || path != folder) {
					folder = path;
					store = Read(Path.Combine(path, FileName));
				}
				return store;
			}
		}

		static Store Read(string file)
		{
			if (!File.Exists(file)) {
				return new Store();
			}
			try {
				return JsonSerializer.Deserialize<Store>(File.ReadAllText(file), options) ?? new Store();
			} catch (JsonException e) {
				Debug.LogWarning("PlayerPrefs: " + file + " is unreadable, starting empty: " + e.Message);
				return new Store();
			}
		}

		public static bool HasKey(string key)
		{
			Store s = Current;
			return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
		}

		public static void SetInt(string key, int value)
		{
			Remove(key);
			Current.ints[key] = value;
		}

		public static void SetFloat(string key, float value)
		{
			Remove(key);
			Current.floats[key] = value;
		}

		public static void SetString(string key, string value)
		{
			Remove(key);
			Current.strings[key] = value ?? string.Empty;
		}

		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return Current.ints.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			float value;
			return Current.floats.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Current.strings.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void Save()
		{
			Store s = Current;
			File.WriteAllText(Path.Combine(folder, FileName), JsonSerializer.Serialize(s, options));
		}

		static void Remove(string key)
		{
			Store s = Current;
			s.ints.Remove(key);
			s.floats.Remove(key);
			s.strings.Remove(key);
		}
	}
}
