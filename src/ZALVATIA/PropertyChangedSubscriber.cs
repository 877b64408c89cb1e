using System;
using System.Collections.Generic;

namespace ZALVATIA
{
	/// <summary>
	/// Subscribes an action to changes of one named property of every object of type T:
	/// new PropertyChangedSubscriber&lt;UIBorder&gt;("Colour").Do(x => ...). The object's
	/// NotifyPropertyChanged hands the change to Notify, which runs the actions subscribed for the
	/// object's type and its base types.
	/// </summary>
	public sealed class PropertyChangedSubscriber<T> where T : class
	{
		// Subscriber type -> property name -> actions, shared by every T (kept in the object form).
		private static readonly Dictionary<Type, Dictionary<string, List<Action<object>>>> subscriptions = new Dictionary<Type, Dictionary<string, List<Action<object>>>>();

		private readonly string propertyName;

		public PropertyChangedSubscriber(string propertyName)
		{
			this.propertyName = propertyName;
		}

		public void Do(Action<T> action)
		{
			Dictionary<Type, Dictionary<string, List<Action<object>>>> all = PropertyChangedSubscriber<object>.subscriptions;
			Dictionary<string, List<Action<object>>> byName;
			if (!all.TryGetValue(typeof(T), out byName))
			{
				byName = new Dictionary<string, List<Action<object>>>();
				all[typeof(T)] = byName;
			}
			List<Action<object>> actions;
			if (!byName.TryGetValue(propertyName, out actions))
			{
				actions = new List<Action<object>>();
				byName[propertyName] = actions;
			}
			actions.Add(o => action((T)o));
		}

		/// <summary>
		/// Runs the actions subscribed to propertyName for target's type and base types.
		/// </summary>
		public static void Notify(object target, string propertyName)
		{
			Dictionary<Type, Dictionary<string, List<Action<object>>>> all = PropertyChangedSubscriber<object>.subscriptions;
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				Dictionary<string, List<Action<object>>> byName;
				List<Action<object>> actions;
				if (all.TryGetValue(t, out byName) && byName.TryGetValue(propertyName, out actions))
				{
					foreach (Action<object> action in actions.ToArray())
					{
						action(target);
					}
				}
			}
		}
	}
}
