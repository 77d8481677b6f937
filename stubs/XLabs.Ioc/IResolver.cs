// Stands in for XLabs.Ioc.IResolver (XLabs.Ioc package): the resolving side of the container.
using System;

namespace XLabs.Ioc
{
    public interface IResolver
    {
        T Resolve<T>() where T : class;

        object Resolve(Type type);

        bool IsRegistered<T>() where T : class;
    }
}
