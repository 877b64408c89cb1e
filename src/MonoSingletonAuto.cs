using UnityEngine;

/// <summary>
/// Base of a manager singleton that makes itself: the first use of Instance, or Create, puts it on a
/// GameObject of its own that lives for the whole session, then calls OnCreate.
/// </summary>
public class MonoSingletonAuto<T> : MonoBehaviour where T : MonoSingletonAuto<T>
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (!ValidInstance())
			{
				Create();
			}
			return instance;
		}
	}

	/// <summary>
	/// True when the manager exists; never creates it.
	/// </summary>
	public static bool ValidInstance()
	{
		if (instance == null)
		{
			instance = SingletonGlobals.FindSingleton<T>();
			if (instance == null)
			{
				instance = (T)FindObjectOfType(typeof(T));
			}
		}
		return instance != null;
	}

	/// <summary>
	/// Makes the manager unless it exists already.
	/// </summary>
	public static void Create()
	{
		if (ValidInstance())
		{
			return;
		}
		GameObject go = new GameObject(typeof(T).Name);
		DontDestroyOnLoad(go);
		T created = go.AddComponent<T>();
		instance = created;
		created.OnCreate();
	}

	/// <summary>
	/// Called once, right after the manager has been made by Create.
	/// </summary>
	public virtual void OnCreate()
	{
	}
}
