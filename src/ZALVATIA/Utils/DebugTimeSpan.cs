using System.Diagnostics;

namespace ZALVATIA.Utils
{
	/// <summary>
	/// Measures the time from its creation and logs it under a label.
	/// </summary>
	public sealed class DebugTimeSpan
	{
		private readonly string label;
		private readonly Stopwatch stopwatch = Stopwatch.StartNew();

		public DebugTimeSpan(string label)
		{
			this.label = label;
		}

		public void Log()
		{
			UnityEngine.Debug.Log(label + stopwatch.Elapsed.TotalMilliseconds.ToString("0.0") + " ms");
		}
	}
}
