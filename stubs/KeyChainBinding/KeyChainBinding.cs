// Stand-in for the KeyChainBinding plugin (the device key chain, which keeps data across installs):
// the entry (a name and its data) is kept in the file "keychain" in Application.persistentDataPath, the
// name on the first line and the data after it.
using System.IO;
using UnityEngine;

public static class KeyChainBinding
{
	static string FilePath {
		get { return Path.Combine(Application.persistentDataPath, "keychain"); }
	}

	// The stored name and data, or null for both when nothing is stored.
	public static void GetKeyChainData(out string name, out string data)
	{
		name = null;
		data = null;
		if (!File.Exists(FilePath)) {
			return;
		}
		string text = File.ReadAllText(FilePath);
		int split = text.IndexOf('\n');
		if (split < 0) {
			return;
		}
		name = text.Substring(0, split);
		data = text.Substring(split + 1);
	}

	public static void SetKeyChainData(string name, string data)
	{
		File.WriteAllText(FilePath, name + "\n" + data);
	}

	public static void DeleteKeyChainData()
	{
		File.Delete(FilePath);
	}
}
