/*
 * Disposes a store entry when it implements IDisposable, and always clears the caller's reference
 * through ref.
 */
using System;
using TIAPI.StrongTypes;

namespace Tool.Helpers
{
    public class ObjectHelper
    {
        public static void Dispose(ref IStoreEntry obj)
        {
            if (obj != null && obj is IDisposable)
            {
                (obj as IDisposable).Dispose();
            }
            obj = null;
        }
    }
}
