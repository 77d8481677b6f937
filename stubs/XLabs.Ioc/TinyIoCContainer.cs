// Stands in for TinyIoC.TinyIoCContainer (the TinyIoC container inside the XLabs.Ioc.TinyIOC package):
// keeps the registrations and builds unregistered classes by constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

        /// <summary>A later registration for the same type replaces the earlier one.</summary>
        internal void Register(Type type, Func<object> factory)
        {
            lock (_factories)
            {
                _factories[type] = factory;
            }
        }

        internal Func<object> Singleton(Type implementation)
        {
            var instance = new Lazy<object>(() => Resolve(implementation));
            return () => instance.Value;
        }

        internal bool CanResolve(Type type)
        {
            return CanResolve(type, new HashSet<Type>());
        }

        /// <summary>Registered types from their factory; other classes new on every call.</summary>
        internal object Resolve(Type type)
        {
            Func<object> factory;
            lock (_factories)
            {
                _factories.TryGetValue(type, out factory);
            }

            if (factory != null)
            {
                return factory();
            }

            // The constructor with the most parameters that can all be resolved is used.
            var constructor = Constructors(type).First(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        private bool CanResolve(Type type, HashSet<Type> visiting)
        {
            lock (_factories)
            {
                if (_factories.ContainsKey(type))
                {
                    return true;
                }
            }

            if (!visiting.Add(type))
            {
                return false;
            }

            var result = Constructors(type).Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType, visiting)));
            visiting.Remove(type);
            return result;
        }

        private static IEnumerable<ConstructorInfo> Constructors(Type type)
        {
            var info = type.GetTypeInfo();
            if (!info.IsClass || info.IsAbstract || type == typeof(string) || info.ContainsGenericParameters
                || typeof(Delegate).IsAssignableFrom(type))
            {
                return Enumerable.Empty<ConstructorInfo>();
            }

            return info.DeclaredConstructors.Where(c => c.IsPublic && !c.IsStatic).OrderByDescending(c => c.GetParameters().Length);
        }
    }
}
