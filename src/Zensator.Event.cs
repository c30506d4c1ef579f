/*
 * JEventHandler keeps one combined delegate per event name in a static dictionary. Registering
 * adds a handler to that chain, unregistering removes it and drops the name once the chain is
 * empty, and executing runs the chain.
 */
using System;
using System.Collections.Generic;

namespace Zensator
{
	/// <summary>
	/// Named events; executing a name with no listener does nothing.
	/// </summary>
	public static class JEventHandler
	{
		static Dictionary<string, Delegate>	_events	= new Dictionary<string, Delegate>();

		public static void RegisterEvent(string name, Action handler)			=> register(name, handler);
		public static void RegisterEvent<T>(string name, Action<T> handler)		=> register(name, handler);
		public static void UnregisterEvent(string name, Action handler)			=> unregister(name, handler);
		public static void UnregisterEvent<T>(string name, Action<T> handler)	=> unregister(name, handler);

		public static void ExecuteEvent(string name)
		{
			if (_events.TryGetValue(name, out var handler))
				(handler as Action)?.Invoke();
		}

		public static void ExecuteEvent<T>(string name, T arg)
		{
			if (_events.TryGetValue(name, out var handler))
				(handler as Action<T>)?.Invoke(arg);
		}

		static void register(string name, Delegate handler)
		{
			_events.TryGetValue(name, out var current);
			// Delegate.Combine throws ArgumentException when the types differ, so one name cannot
			// hold both Action and Action<T> handlers.
			_events[name] = Delegate.Combine(current, handler);
		}

		static void unregister(string name, Delegate handler)
		{
			if (!_events.TryGetValue(name, out var current))
				return;

			// Delegate.Remove takes out only the last matching handler, so a handler registered
			// twice needs two unregisters.
			current = Delegate.Remove(current, handler);
			if (current == null)
				_events.Remove(name);
			else
				_events[name] = current;
		}
	}
}
