/// <summary>
/// The self-made (MonoSingletonAuto) form of a resource controller: a manager that runs its own
/// asynchronous requests as coroutines.
/// </summary>
public class ResourceControllerAuto<T> : MonoSingletonAuto<T> where T : ResourceControllerAuto<T>
{
}
