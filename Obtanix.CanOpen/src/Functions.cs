/*
 * Disposes any object that implements IDisposable; null and all other objects are ignored.
 */
using System;

namespace Obtanix.CanOpen
{
    internal static class Functions
    {
        public static void Dispose(object obj)
        {
            IDisposable disposable = obj as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }
}
