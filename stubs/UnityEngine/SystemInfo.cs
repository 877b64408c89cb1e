// Stand-in for UnityEngine.SystemInfo (Unity engine): the device's description. The operating system
// is this machine's; the unique identifier is made once per data folder (persistentDataPath) and
// kept in it, as a device keeps its own.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		const string IdFileName = "DeviceId.txt";

		public static string deviceModel {
			get { return "Unity stand-in device"; }
		}

		public static string operatingSystem {
			get { return RuntimeInformation.OSDescription; }
		}

		public static string deviceUniqueIdentifier {
			get {
				string file = Path.Combine(Application.persistentDataPath, IdFileName);
				if (File.Exists(file)) {
					string id = File.ReadAllText(file).Trim();
					if (id.Length > 0) {
						return id;
					}
				}
				string made = Guid.NewGuid().ToString("N");
				File.WriteAllText(file, made);
				return made;
			}
		}
	}
}
