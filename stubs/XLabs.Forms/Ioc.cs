// Stand-in for the XLabs.Ioc package: a resolver set once for the app, over a simple container.
using System;
using System.Collections.Generic;

namespace XLabs.Ioc
{
    /// <summary>
    /// Resolver forwards lookups to the IResolver given to SetResolver; SimpleContainer keeps one
    /// factory per type; unset or unregistered gives null.
    /// </summary>
    public interface IResolver
    {
        object Resolve(Type type);
    }

    public static class Resolver
    {
        static IResolver _resolver;

        public static bool IsSet => _resolver != null;

        public static void SetResolver(IResolver resolver)
        {
            _resolver = resolver;
        }

        public static T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public static object Resolve(Type type) => _resolver?.Resolve(type);
    }

    public class SimpleContainer : IResolver
    {
        readonly Dictionary<Type, Func<IResolver, object>> _factories = new Dictionary<Type, Func<IResolver, object>>();

        public SimpleContainer Register<T>(Func<IResolver, T> factory) where T : class
        {
            _factories[typeof(T)] = r => factory(r);
            return this;
        }

        public SimpleContainer Register<TInterface, TImplementation>() where TInterface : class where TImplementation : class, TInterface
        {
            _factories[typeof(TInterface)] = r => Activator.CreateInstance(typeof(TImplementation));
            return this;
        }

        public IResolver GetResolver() => this;

        public object Resolve(Type type) => _factories.TryGetValue(type, out var factory) ? factory(this) : null;
    }
}
