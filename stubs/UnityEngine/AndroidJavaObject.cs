// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass (Unity engine). There is no Java
// machine here: a call that gives a Java object gives a blank AndroidJavaObject standing for it, a
// call that gives a string gives the empty string, and any other call gives its type's default.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal AndroidJavaObject()
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Blank<T>();
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Blank<T>();
		}

		public T Get<T>(string fieldName)
		{
			return Blank<T>();
		}

		public T GetStatic<T>(string fieldName)
		{
			return Blank<T>();
		}

		public void Dispose()
		{
		}

		static T Blank<T>()
		{
			if (typeof(T) == typeof(string)) {
				return (T)(object)string.Empty;
			}
			if (typeof(T) == typeof(AndroidJavaObject)) {
				return (T)(object)new AndroidJavaObject();
			}
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
		}
	}
}
