using System;
using System.Collections.Generic;

/// <summary>
/// Typed call paths registered ahead of time (so ahead-of-time compiled builds keep them): invokers
/// for delegate signatures, and property setters by component type and property name that prefab
/// data refers to by string.
/// </summary>
public static class DelegateSupport
{
	private static readonly Dictionary<Type, Func<object, object[], Delegate, object>> invokers = new Dictionary<Type, Func<object, object[], Delegate, object>>();
	private static readonly Dictionary<Type, Dictionary<string, Func<object, object[], object>>> setters = new Dictionary<Type, Dictionary<string, Func<object, object[], object>>>();

	/// <summary>
	/// The invoker of Action&lt;TTarget, TArg&gt; delegates.
	/// </summary>
	public static void RegisterActionType<TTarget, TArg>(Func<object, object[], Delegate, object> invoker)
	{
		invokers[typeof(Action<TTarget, TArg>)] = invoker;
	}

	/// <summary>
	/// The invoker of Func&lt;TTarget, TResult&gt; delegates.
	/// </summary>
	public static void RegisterFunctionType<TTarget, TResult>(Func<object, object[], Delegate, object> invoker)
	{
		invokers[typeof(Func<TTarget, TResult>)] = invoker;
	}

	public static void RegisterSetMethod<T>(string propertyName, Func<object, object[], object> setter)
	{
		Dictionary<string, Func<object, object[], object>> bySetter;
		if (!setters.TryGetValue(typeof(T), out bySetter))
		{
			bySetter = new Dictionary<string, Func<object, object[], object>>();
			setters[typeof(T)] = bySetter;
		}
		bySetter[propertyName] = setter;
	}
}
