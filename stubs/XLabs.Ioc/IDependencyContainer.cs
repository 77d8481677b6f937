// Stands in for XLabs.Ioc.IDependencyContainer (XLabs.Ioc package): the registration side of the container.
using System;

namespace XLabs.Ioc
{
    public interface IDependencyContainer
    {
        IResolver GetResolver();

        IDependencyContainer Register<T>(T instance) where T : class;

        IDependencyContainer Register<T, TImpl>() where T : class where TImpl : class, T;

        IDependencyContainer Register<T>(Func<IResolver, T> func) where T : class;

        IDependencyContainer RegisterSingle<T, TImpl>() where T : class where TImpl : class, T;
    }
}
