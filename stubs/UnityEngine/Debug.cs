// Stand-in for UnityEngine.Debug (Unity engine): the log goes to standard output and to the log
// handler of Application; drawing is inert.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Write(LogType.Log, message);
		}

		public static void LogWarning(object message)
		{
			Write(LogType.Warning, message);
		}

		public static void LogError(object message)
		{
			Write(LogType.Error, message);
		}

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		// Pauses the editor; a player has no editor.
		public static void Break() { }

		// Prints the message and hands it to the handler that Application.RegisterLogCallback set.
		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
			Exception e = message as Exception;
			if (e != null) {
				Application.CallLogHandler(e.GetType().Name + ": " + e.Message, e.StackTrace ?? string.Empty, type);
			} else {
				Application.CallLogHandler(text, string.Empty, type);
			}
		}
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}
}
