using System;
using System.Runtime.InteropServices;

namespace FlaxEngine.Interop;

/// <summary>
/// A handle to a managed object that native code holds as a pointer. Backed by the runtime's GCHandle.
/// </summary>
public struct ManagedHandle
{
    private GCHandle handle;

    public object Target => handle.Target;

    public static IntPtr ToIntPtr(object value, GCHandleType type) => GCHandle.ToIntPtr(GCHandle.Alloc(value, type));

    public static ManagedHandle FromIntPtr(IntPtr ptr) => new() { handle = GCHandle.FromIntPtr(ptr) };

    public void Free() => handle.Free();
}
