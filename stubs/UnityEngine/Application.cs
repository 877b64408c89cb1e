// Stand-in for UnityEngine.Application (Unity engine) on an Android phone: the data folders, the
// platform, network reachability, the log handler, OpenURL (logged) and Quit, which sends
// OnApplicationQuit, saves PlayerPrefs and sets PlayerLoop.QuitRequested for the host.
// persistentDataPath is the folder named by the environment variable GAME_DATA_PATH (default: the
// folder GameData under the user's local application data), created when missing.
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		internal const string DataPathVariable = "GAME_DATA_PATH";

		static LogCallback logHandler;

		public static bool isPlaying {
			get { return true; }
		}

		public static bool isEditor {
			get { return false; }
		}

		public static RuntimePlatform platform {
			get { return RuntimePlatform.Android; }
		}

		// Frames per second the game asks for; -1 is the platform's default. The host may read it.
		public static int targetFrameRate { get; set; } = -1;

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable(DataPathVariable);
				if (string.IsNullOrEmpty(path)) {
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GameData");
				}
				path = Path.GetFullPath(path);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		// The folder of the program, where a device has its application package.
		public static string dataPath {
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar); }
		}

		// On Android the streaming assets lie inside the application package.
		public static string streamingAssetsPath {
			get { return "jar:file://" + dataPath + "!/assets"; }
		}

		public static NetworkReachability internetReachability {
			get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}

		// Sets the one handler that receives every log message (null removes it).
		public static void RegisterLogCallback(LogCallback handler)
		{
			logHandler = handler;
		}

		internal static void CallLogHandler(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logHandler;
			if (handler != null) {
				handler(condition, stackTrace, type);
			}
		}

		// A device would hand the URL to its browser; here it is logged.
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		// Sends OnApplicationQuit to the live behaviours, saves PlayerPrefs and asks the host to stop.
		public static void Quit()
		{
			if (PlayerLoop.QuitRequested) {
				return;
			}
			PlayerLoop.QuitRequested = true;
			foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) {
				MethodInfo method = PlayerLoop.FindMessage(b.GetType(), "OnApplicationQuit", null);
				if (method == null || method.GetParameters().Length != 0) {
					continue;
				}
				try {
					method.Invoke(b, null);
				} catch (TargetInvocationException e) {
					Debug.LogException(e.InnerException);
				}
			}
			PlayerPrefs.Save();
		}

		internal static void Reset()
		{
			logHandler = null;
			targetFrameRate = -1;
			backgroundLoadingPriority = ThreadPriority.BelowNormal;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor,
		OSXPlayer,
		WindowsPlayer,
		OSXWebPlayer,
		OSXDashboardPlayer,
		WindowsWebPlayer,
		WindowsEditor,
		IPhonePlayer,
		XBOX360,
		PS3,
		Android,
		LinuxPlayer,
		WP8Player,
		PSP2,
		PS4,
		XboxOne,
		SamsungTVPlayer,
		MetroPlayerX86,
		MetroPlayerX64,
		MetroPlayerARM
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum ThreadPriority
	{
		BelowNormal = 1,
		High = 4
	}
}
