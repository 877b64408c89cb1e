// Stand-in for the Unity engine's profiler (UnityEngine.Profiler of Unity 5 and
// UnityEngine.Profiling.Profiler): there is no profiler to record samples; the stand-in's objects
// hold no native memory.
namespace UnityEngine
{
	public static class Profiler
	{
		// Bytes of native memory the object takes: none here.
		public static int GetRuntimeMemorySize(Object o)
		{
			return 0;
		}
	}
}

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static void BeginSample(string name)
		{
		}

		public static void EndSample()
		{
		}
	}
}
