using System;

/// <summary>
/// Typed call paths registered ahead of time (so ahead-of-time compiled builds keep them): invokers
/// for delegate signatures, and property setters by component type and property name. Nothing here
/// looks a registered path up, so none is kept.
/// </summary>
public static class DelegateSupport
{
	/// <summary>
	/// The invoker of Action&lt;TTarget, TArg&gt; delegates.
	/// </summary>
	public static void RegisterActionType<TTarget, TArg>(Func<object, object[], Delegate, object> invoker)
	{
	}

	/// <summary>
	/// The invoker of Func&lt;TTarget, TResult&gt; delegates.
	/// </summary>
	public static void RegisterFunctionType<TTarget, TResult>(Func<object, object[], Delegate, object> invoker)
	{
	}

	public static void RegisterSetMethod<T>(string propertyName, Func<object, object[], object> setter)
	{
	}
}
