// Stand-in for the TinyIoC container: registrations, singletons/multi-instance and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TinyMessenger;

namespace TinyIoC
{
	/// <summary>Constructor arguments supplied by parameter name for one resolve.</summary>
	public sealed class NamedParameterOverloads : Dictionary<string, object>
	{
	}

	public sealed class RegisterOptions
	{
		internal readonly Type ImplementationType;
		internal object Instance;
		internal bool MultiInstance;

		internal RegisterOptions(Type implementationType, object instance)
		{
			ImplementationType = implementationType;
			Instance = instance;
		}

		/// <summary>Each resolve builds a new instance instead of sharing one.</summary>
		public RegisterOptions AsMultiInstance()
		{
			MultiInstance = true;
			return this;
		}
	}

	public sealed class TinyIoCContainer
	{
		public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

		readonly Dictionary<Type, RegisterOptions> registrations = new Dictionary<Type, RegisterOptions>();

		TinyIoCContainer()
		{
			// The hub is there without being registered by the app; it takes the app's error handler if one is registered.
			Register<ITinyMessengerHub, TinyMessengerHub>();
		}

		/// <summary>Registers an implementation built on first resolve and shared afterwards.</summary>
		public RegisterOptions Register<TInterface, TImplementation>()
			where TInterface : class
			where TImplementation : class, TInterface
		{
			return Add(typeof(TInterface), new RegisterOptions(typeof(TImplementation), null));
		}

		public void Register<T>(T instance) where T : class
		{
			Register(typeof(T), instance);
		}

		public void Register(Type registerType, object instance)
		{
			Add(registerType, new RegisterOptions(instance.GetType(), instance));
		}

		public T Resolve<T>() where T : class
		{
			return (T)Resolve(typeof(T), null);
		}

		public T Resolve<T>(NamedParameterOverloads parameters) where T : class
		{
			return (T)Resolve(typeof(T), parameters);
		}

		RegisterOptions Add(Type registerType, RegisterOptions options)
		{
			lock (registrations)
				registrations[registerType] = options;
			return options;
		}

		RegisterOptions Find(Type type)
		{
			lock (registrations)
				return registrations.TryGetValue(type, out var options) ? options : null;
		}

		object Resolve(Type type, NamedParameterOverloads parameters)
		{
			var options = Find(type);
			if (options == null)
				return Construct(type, parameters);
			if (options.MultiInstance)
				return Construct(options.ImplementationType, parameters);
			lock (options)
				return options.Instance ?? (options.Instance = Construct(options.ImplementationType, parameters));
		}

		bool CanResolve(Type type)
		{
			return Find(type) != null || IsConstructible(type) && type.GetConstructors().Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
		}

		static bool IsConstructible(Type type)
		{
			return type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type);
		}

		/// <summary>Builds the type through its public constructor with the most parameters that can all be supplied.</summary>
		object Construct(Type type, NamedParameterOverloads parameters)
		{
			if (IsConstructible(type))
			{
				foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
				{
					var ps = ctor.GetParameters();
					if (!ps.All(p => parameters != null && parameters.ContainsKey(p.Name) || CanResolve(p.ParameterType)))
						continue;
					var args = ps.Select(p => parameters != null && parameters.TryGetValue(p.Name, out var value) ? value : Resolve(p.ParameterType, null)).ToArray();
					return ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, args, null);
				}
			}
			throw new InvalidOperationException(string.Format("TinyIoC: unable to resolve {0}: it is not registered, or none of its constructors has parameters that can all be resolved.", type.FullName));
		}
	}
}
