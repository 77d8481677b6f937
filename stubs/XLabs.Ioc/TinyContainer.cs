// Stands in for XLabs.Ioc.TinyIOC.TinyContainer and its resolver (XLabs.Ioc.TinyIOC package):
// the XLabs container interfaces over a TinyIoC container.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using TinyIoC;

namespace XLabs.Ioc.TinyIOC
{
    public class TinyContainer : IDependencyContainer
    {
        private readonly TinyIoCContainer _container;
        private readonly IResolver _resolver;

        public TinyContainer(TinyIoCContainer container)
        {
            _container = container;
            _resolver = new TinyResolver(container);
        }

        public IResolver GetResolver()
        {
            return _resolver;
        }

        public IDependencyContainer Register<T>(T instance) where T : class
        {
            _container.Register(typeof(T), () => instance);
            return this;
        }

        /// <summary>An interface or abstract key gets one shared instance; a class key a new one each time.</summary>
        public IDependencyContainer Register<T, TImpl>() where T : class where TImpl : class, T
        {
            var shared = typeof(T).GetTypeInfo().IsInterface || typeof(T).GetTypeInfo().IsAbstract;
            _container.Register(typeof(T), shared ? _container.Singleton(typeof(TImpl)) : () => _container.Resolve(typeof(TImpl)));
            return this;
        }

        public IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class
        {
            _container.Register(typeof(T), () => func(_resolver));
            return this;
        }

        public IDependencyContainer RegisterSingle<T, TImpl>() where T : class where TImpl : class, T
        {
            _container.Register(typeof(T), _container.Singleton(typeof(TImpl)));
            return this;
        }

        private class TinyResolver : IResolver
        {
            private readonly TinyIoCContainer _container;

            public TinyResolver(TinyIoCContainer container)
            {
                _container = container;
            }

            public T Resolve<T>() where T : class
            {
                return (T)Resolve(typeof(T));
            }

            /// <summary>Null for a type that cannot be resolved; a failing constructor's own exception.</summary>
            public object Resolve(Type type)
            {
                if (!_container.CanResolve(type))
                {
                    return null;
                }

                try
                {
                    return _container.Resolve(type);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }

            public bool IsRegistered<T>() where T : class
            {
                return _container.CanResolve(typeof(T));
            }
        }
    }
}
