/*
 * Converts SkinnedMeshBones to and from a blittable struct for native interop, and is registered
 * as the custom marshaller for every direction and element mode. The GPUBuffer reference crosses
 * as a pointer to a weak ManagedHandle, while both offsets are copied unchanged. ToNative
 * allocates that handle and ToManaged resolves it. The outer Free and ManagedToNative.Free release
 * the handle; NativeToManaged.Free and Bidirectional.Free release nothing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace FlaxEngine.Interop;

[HideInEditor]
[CustomMarshaller(typeof(SkinnedMeshBones), MarshalMode.ManagedToUnmanagedIn, typeof(ManagedToNative))]
[CustomMarshaller(typeof(SkinnedMeshBones), MarshalMode.ManagedToUnmanagedOut, typeof(NativeToManaged))]
[CustomMarshaller(typeof(SkinnedMeshBones), MarshalMode.ManagedToUnmanagedRef, typeof(Bidirectional))]
[CustomMarshaller(typeof(SkinnedMeshBones), MarshalMode.UnmanagedToManagedIn, typeof(NativeToManaged))]
[CustomMarshaller(typeof(SkinnedMeshBones), MarshalMode.UnmanagedToManagedOut, typeof(ManagedToNative))]
[CustomMarshaller(typeof(SkinnedMeshBones), MarshalMode.UnmanagedToManagedRef, typeof(Bidirectional))]
[CustomMarshaller(typeof(SkinnedMeshBones), MarshalMode.ElementIn, typeof(ManagedToNative))]
[CustomMarshaller(typeof(SkinnedMeshBones), MarshalMode.ElementOut, typeof(NativeToManaged))]
[CustomMarshaller(typeof(SkinnedMeshBones), MarshalMode.ElementRef, typeof(SkinnedMeshBonesMarshaller))]
public static class SkinnedMeshBonesMarshaller
{
    internal static SkinnedMeshBones ConvertToManaged(SkinnedMeshBonesInternal unmanaged)
        => ToManaged(unmanaged);

    internal static SkinnedMeshBonesInternal ConvertToUnmanaged(SkinnedMeshBones managed)
        => ToNative(managed);

    internal static void Free(SkinnedMeshBonesInternal unmanaged)
    {
        // A zero pointer stands for a null buffer, so there is no handle to free. After this call
        // the pointer must not be resolved again.
        if (unmanaged.BoneMatrices != IntPtr.Zero)
            ManagedHandle.FromIntPtr(unmanaged.BoneMatrices).Free();
    }

    /// <summary>
    /// Unsafe.As skips the type check, so the handle must hold a GPUBuffer.
    /// </summary>
    internal static SkinnedMeshBones ToManaged(SkinnedMeshBonesInternal unmanaged) => new()
    {
        BoneMatrices = (unmanaged.BoneMatrices != IntPtr.Zero )
            ? Unsafe.As<GPUBuffer>(ManagedHandle.FromIntPtr(unmanaged.BoneMatrices).Target!)
            : null,
        BoneOffset = unmanaged.BoneOffset,
        PrevBonesOffset = unmanaged.PrevBonesOffset,
    };

    /// <summary>
    /// A weak handle does not keep the buffer alive, so the caller's own reference must outlive
    /// native use of the pointer.
    /// </summary>
    internal static SkinnedMeshBonesInternal ToNative(SkinnedMeshBones managed) => new()
    {
        BoneMatrices = (managed.BoneMatrices != null)
            ? ManagedHandle.ToIntPtr(managed.BoneMatrices, GCHandleType.Weak)
            : IntPtr.Zero,
        BoneOffset = managed.BoneOffset,
        PrevBonesOffset = managed.PrevBonesOffset,
    };

    [HideInEditor]
    public static class NativeToManaged
    {
        public static SkinnedMeshBones ConvertToManaged(SkinnedMeshBonesInternal unmanaged)
            => ToManaged(unmanaged);

        public static SkinnedMeshBonesInternal ConvertToUnmanaged(SkinnedMeshBones managed)
            => ToNative(managed);

        /// <summary>
        /// Empty, so a handle arriving through this path is left allocated.
        /// </summary>
        public static void Free(SkinnedMeshBonesInternal unmanaged)
        {
        }
    }

    [HideInEditor]
    public static class ManagedToNative
    {
        public static SkinnedMeshBones ConvertToManaged(SkinnedMeshBonesInternal unmanaged)
            => ToManaged(unmanaged);

        public static SkinnedMeshBonesInternal ConvertToUnmanaged(SkinnedMeshBones managed)
            => ToNative(managed);

        public static void Free(SkinnedMeshBonesInternal unmanaged)
            => SkinnedMeshBonesMarshaller.Free(unmanaged);
    }

    [HideInEditor]
    public struct Bidirectional
    {
        SkinnedMeshBones managed;
        SkinnedMeshBonesInternal unmanaged;

        public void FromManaged(SkinnedMeshBones managed)
        {
            this.managed = managed;
        }

        public SkinnedMeshBonesInternal ToUnmanaged()
        {
            unmanaged = SkinnedMeshBonesMarshaller.ToNative(managed);
            return unmanaged;
        }

        public void FromUnmanaged(SkinnedMeshBonesInternal unmanaged)
        {
            this.unmanaged = unmanaged;
        }

        public SkinnedMeshBones ToManaged()
        {
            managed = SkinnedMeshBonesMarshaller.ToManaged(unmanaged);
            return managed;
        }

        public void Free()
        {
            // Routed to the empty NativeToManaged.Free, so the handle in unmanaged is not
            // released.
            SkinnedMeshBonesMarshaller.NativeToManaged.Free(unmanaged);
        }
    }

    /// <summary>
    /// Passed by value to native code, so field order and types must match the native layout.
    /// </summary>
    [HideInEditor]
    public struct SkinnedMeshBonesInternal
    {
        /// <summary>
        /// ManagedHandle pointer to the GPUBuffer, or zero when the buffer is null.
        /// </summary>
        public IntPtr BoneMatrices;
        public uint BoneOffset;
        public short PrevBonesOffset;
    }
}
