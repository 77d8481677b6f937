/*
 * Disposes an object only if it implements IDisposable; null and other objects are ignored.
 */
using System;

namespace NodeV2.Utilities
{
    public static class ObjectExtensions
    {
        public static void TryDispose(this object obj)
        {
            (obj as IDisposable)?.Dispose();
        }
    }
}
