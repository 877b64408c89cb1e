/// <summary>
/// A component of a pooled object that is told when its object is made for the pool, taken from it
/// and given back.
/// </summary>
public interface IPoolRecycleable
{
	void PoolObject_Warmup();
	void PoolObject_Start();
	void PoolObject_OnDestroy();
}
