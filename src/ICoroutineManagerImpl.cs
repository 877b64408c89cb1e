/*
 * Wrapper that, on first request, creates a GameObject named after its owner plus CoroutineProxy
 * under the owner's parent and caches the CoroutineManager on it; the count and trace calls go
 * through that lazy getter.
 */
using UnityEngine;
 
public class ICoroutineManagerImpl
{
	private CoroutineManager coroutineManager;
	private GameObject goManagerOwner;
	
	// private and not intended for use by clients 
	private ICoroutineManagerImpl() {}
	
	public ICoroutineManagerImpl(GameObject go)
	{
		goManagerOwner = go;
	}
	
	public int RunningCoroutines()
	{
		return GetCoroutineManager().RunningCoroutines();
	}
	
	public void TraceRunningCoroutines()
	{
		GetCoroutineManager().TraceRunningCoroutines();
	}
	
	public CoroutineManager GetCoroutineManager()
	{
		if (coroutineManager == null)
		{
			GameObject goCM = new GameObject(goManagerOwner.name + "CoroutineProxy");
			goCM.transform.parent = goManagerOwner.transform.parent;
			
			coroutineManager = Helper.GetOrAddComponent<CoroutineManager>(goCM);
		}
		
		return coroutineManager;
	}
}
