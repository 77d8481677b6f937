// Stands in for XLabs.Ioc.Resolver (XLabs.Ioc package): the app-wide resolver, set once by the platform head.
using System;

namespace XLabs.Ioc
{
    public static class Resolver
    {
        private static IResolver _instance;

        public static void SetResolver(IResolver resolver)
        {
            if (_instance != null)
            {
                throw new InvalidOperationException("IResolver has already been set");
            }

            _instance = resolver;
        }

        public static void ResetResolver(IResolver newInstance = null)
        {
            _instance = newInstance;
        }

        public static T Resolve<T>() where T : class
        {
            if (_instance == null)
            {
                throw new InvalidOperationException("IResolver has not been set");
            }

            return _instance.Resolve<T>();
        }
    }
}
