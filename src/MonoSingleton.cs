using UnityEngine;

/// <summary>
/// Base of a singleton component placed in a scene (or in a prefab handed to SingletonGlobals).
/// Instance finds it on first use, so subclasses with an Awake of their own are found too.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
	private static T instance;

	public static T Instance
	{
		get
		{
			T found = Find();
			if (found == null)
			{
				Debug.LogError("MonoSingleton: no instance of " + typeof(T).Name);
			}
			return found;
		}
	}

	/// <summary>
	/// True when an instance exists; reportMissing logs an error when it does not.
	/// </summary>
	public static bool ValidInstance(bool reportMissing = false)
	{
		if (Find() != null)
		{
			return true;
		}
		if (reportMissing)
		{
			Debug.LogError("MonoSingleton: no valid instance of " + typeof(T).Name);
		}
		return false;
	}

	private static T Find()
	{
		if (instance == null)
		{
			instance = SingletonGlobals.FindSingleton<T>();
			if (instance == null)
			{
				instance = (T)FindObjectOfType(typeof(T));
			}
		}
		return instance;
	}

	protected void Awake()
	{
		if (instance == null)
		{
			instance = (T)this;
		}
	}

	public virtual void OnDestroy()
	{
		if (ReferenceEquals(instance, this))
		{
			instance = null;
		}
	}
}
