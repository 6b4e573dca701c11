using System;
using System.Runtime.InteropServices;

namespace FlaxEngine.Interop;

/// <summary>
/// Marshals any object as a weak handle pointer. A null object and IntPtr.Zero map to each other.
/// </summary>
[HideInEditor]
public static class ManagedHandleMarshaller
{
    internal static object ConvertToManaged(IntPtr unmanaged) =>
        unmanaged != IntPtr.Zero ? ManagedHandle.FromIntPtr(unmanaged).Target : null;

    /// <summary>
    /// Each handle produced here is released through Free.
    /// </summary>
    internal static IntPtr ConvertToUnmanaged(object managed) =>
        managed != null ? ManagedHandle.ToIntPtr(managed, GCHandleType.Weak) : IntPtr.Zero;

    internal static void Free(IntPtr unmanaged)
    {
        if (unmanaged != IntPtr.Zero)
            ManagedHandle.FromIntPtr(unmanaged).Free();
    }

    internal static object ToManaged(IntPtr unmanaged) => ConvertToManaged(unmanaged);

    internal static IntPtr ToNative(object managed) => ConvertToUnmanaged(managed);

    [HideInEditor]
    public static class NativeToManaged
    {
        public static object ConvertToManaged(IntPtr unmanaged) => ManagedHandleMarshaller.ConvertToManaged(unmanaged);
    }

    [HideInEditor]
    public struct Bidirectional
    {
        object managed;
        IntPtr unmanaged;

        public void FromManaged(object managed)
        {
            this.managed = managed;
        }

        public IntPtr ToUnmanaged()
        {
            unmanaged = ManagedHandleMarshaller.ConvertToUnmanaged(managed);
            return unmanaged;
        }

        public void FromUnmanaged(IntPtr unmanaged)
        {
            this.unmanaged = unmanaged;
        }

        public object ToManaged()
        {
            managed = ManagedHandleMarshaller.ConvertToManaged(unmanaged);
            return managed;
        }

        /// <summary>
        /// Releases nothing: a by-ref value's handle belongs to the native side.
        /// </summary>
        public void Free()
        {
        }
    }
}
