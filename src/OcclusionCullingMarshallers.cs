/*
 * Converts occlusion-culling objects to and from pointer-sized handles so source-generated interop
 * can pass them to native code. The two class marshallers map each marshal mode to a nested type
 * through CustomMarshaller attributes. ManagedToNative and NativeToManaged are stateless and have
 * identical bodies, while Bidirectional wraps a stateful handle marshaller for by-ref use. All
 * handle work is passed on to ManagedHandleMarshaller or ManagedHandle, and this code only narrows
 * the returned object to the expected type. The interface marshaller covers every mode with one
 * pair of conversions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using FlaxEngine;

namespace FlaxEngine.Interop;

/// <summary>
/// In-direction modes use ManagedToNative, out-direction modes use NativeToManaged and by-ref modes
/// use Bidirectional, except ElementRef, which uses the outer class and its internal
/// ConvertToManaged, ConvertToUnmanaged and Free.
/// </summary>
[HideInEditor]
[CustomMarshaller(typeof(HardwareOcclusionCulling), MarshalMode.ManagedToUnmanagedIn, typeof(HardwareOcclusionCullingMarshaller.ManagedToNative))]
[CustomMarshaller(typeof(HardwareOcclusionCulling), MarshalMode.UnmanagedToManagedOut, typeof(HardwareOcclusionCullingMarshaller.ManagedToNative))]
[CustomMarshaller(typeof(HardwareOcclusionCulling), MarshalMode.ElementIn, typeof(HardwareOcclusionCullingMarshaller.ManagedToNative))]
[CustomMarshaller(typeof(HardwareOcclusionCulling), MarshalMode.ManagedToUnmanagedOut, typeof(HardwareOcclusionCullingMarshaller.NativeToManaged))]
[CustomMarshaller(typeof(HardwareOcclusionCulling), MarshalMode.UnmanagedToManagedIn, typeof(HardwareOcclusionCullingMarshaller.NativeToManaged))]
[CustomMarshaller(typeof(HardwareOcclusionCulling), MarshalMode.ElementOut, typeof(HardwareOcclusionCullingMarshaller.NativeToManaged))]
[CustomMarshaller(typeof(HardwareOcclusionCulling), MarshalMode.ManagedToUnmanagedRef, typeof(HardwareOcclusionCullingMarshaller.Bidirectional))]
[CustomMarshaller(typeof(HardwareOcclusionCulling), MarshalMode.UnmanagedToManagedRef, typeof(HardwareOcclusionCullingMarshaller.Bidirectional))]
[CustomMarshaller(typeof(HardwareOcclusionCulling), MarshalMode.ElementRef, typeof(HardwareOcclusionCullingMarshaller))]
public static class HardwareOcclusionCullingMarshaller
{
    /// <summary>
    /// Unsafe.As reinterprets the reference without a runtime type check, so the handle must refer
    /// to a HardwareOcclusionCulling; any other type gives a mistyped reference instead of an
    /// InvalidCastException.
    /// </summary>
    internal static HardwareOcclusionCulling ConvertToManaged(IntPtr unmanaged) =>
        Unsafe.As<HardwareOcclusionCulling>(ManagedHandleMarshaller.ConvertToManaged(unmanaged));

    internal static IntPtr ConvertToUnmanaged(HardwareOcclusionCulling managed) =>
        ManagedHandleMarshaller.ConvertToUnmanaged(managed);

    internal static void Free(IntPtr unmanaged) =>
        ManagedHandleMarshaller.Free(unmanaged);

    internal static HardwareOcclusionCulling ToManaged(IntPtr unmanaged) =>
        Unsafe.As<HardwareOcclusionCulling>(ManagedHandleMarshaller.ToManaged(unmanaged));

    internal static IntPtr ToNative(HardwareOcclusionCulling managed) => ManagedHandleMarshaller.ToNative(managed);

    [HideInEditor]
    public static class NativeToManaged
    {
        /// <summary>
        /// Reads through the NativeToManaged variant of the handle marshaller, not the outer one
        /// used by the ElementRef path.
        /// </summary>
        public static HardwareOcclusionCulling ConvertToManaged(IntPtr unmanaged) =>
            Unsafe.As<HardwareOcclusionCulling>(ManagedHandleMarshaller.NativeToManaged.ConvertToManaged(unmanaged));

        /// <summary>
        /// A null object maps to IntPtr.Zero. Otherwise the handle is weak, so it does not keep the
        /// object alive while native code holds the pointer.
        /// </summary>
        public static IntPtr ConvertToUnmanaged(HardwareOcclusionCulling managed) =>
            managed != null ? ManagedHandle.ToIntPtr(managed, GCHandleType.Weak) : IntPtr.Zero;

        /// <summary>
        /// Left empty, so these stateless modes do no cleanup after the call.
        /// </summary>
        public static void Free(IntPtr unmanaged)
        {
        }
    }

    [HideInEditor]
    public static class ManagedToNative
    {
        /// <summary>
        /// The bodies match NativeToManaged exactly; the two classes differ only in the modes the
        /// attributes assign to them.
        /// </summary>
        public static HardwareOcclusionCulling ConvertToManaged(IntPtr unmanaged) =>
            Unsafe.As<HardwareOcclusionCulling>(ManagedHandleMarshaller.NativeToManaged.ConvertToManaged(unmanaged));

        public static IntPtr ConvertToUnmanaged(HardwareOcclusionCulling managed) =>
            managed != null ? ManagedHandle.ToIntPtr(managed, GCHandleType.Weak) : IntPtr.Zero;

        public static void Free(IntPtr unmanaged)
        {
        }
    }

    [HideInEditor]
    public struct Bidirectional
    {
        /// <summary>
        /// The wrapped marshaller keeps the state between calls. Because Bidirectional is a struct,
        /// each by-ref parameter gets its own instance, and each method here just forwards one step
        /// of the generator's call sequence to it.
        /// </summary>
        private ManagedHandleMarshaller.Bidirectional marsh;

        public void FromManaged(HardwareOcclusionCulling managed) => this.marsh.FromManaged(managed);

        public IntPtr ToUnmanaged() => this.marsh.ToUnmanaged();

        public void FromUnmanaged(IntPtr unmanaged) => this.marsh.FromUnmanaged(unmanaged);

        /// <summary>
        /// Same unchecked Unsafe.As narrowing as the static paths: the handle must resolve to a
        /// HardwareOcclusionCulling.
        /// </summary>
        public HardwareOcclusionCulling ToManaged() => Unsafe.As<HardwareOcclusionCulling>(this.marsh.ToManaged());

        public void Free() => this.marsh.Free();
    }
}

/// <summary>
/// Same layout and mode mapping as the hardware marshaller, applied to HZBOcclusionCulling.
/// </summary>
[HideInEditor]
[CustomMarshaller(typeof (HZBOcclusionCulling), MarshalMode.ManagedToUnmanagedIn, typeof (HZBOcclusionCullingMarshaller.ManagedToNative))]
[CustomMarshaller(typeof (HZBOcclusionCulling), MarshalMode.UnmanagedToManagedOut, typeof (HZBOcclusionCullingMarshaller.ManagedToNative))]
[CustomMarshaller(typeof (HZBOcclusionCulling), MarshalMode.ElementIn, typeof (HZBOcclusionCullingMarshaller.ManagedToNative))]
[CustomMarshaller(typeof (HZBOcclusionCulling), MarshalMode.ManagedToUnmanagedOut, typeof (HZBOcclusionCullingMarshaller.NativeToManaged))]
[CustomMarshaller(typeof (HZBOcclusionCulling), MarshalMode.UnmanagedToManagedIn, typeof (HZBOcclusionCullingMarshaller.NativeToManaged))]
[CustomMarshaller(typeof (HZBOcclusionCulling), MarshalMode.ElementOut, typeof (HZBOcclusionCullingMarshaller.NativeToManaged))]
[CustomMarshaller(typeof (HZBOcclusionCulling), MarshalMode.ManagedToUnmanagedRef, typeof (HZBOcclusionCullingMarshaller.Bidirectional))]
[CustomMarshaller(typeof (HZBOcclusionCulling), MarshalMode.UnmanagedToManagedRef, typeof (HZBOcclusionCullingMarshaller.Bidirectional))]
[CustomMarshaller(typeof (HZBOcclusionCulling), MarshalMode.ElementRef, typeof (HZBOcclusionCullingMarshaller))]
public static class HZBOcclusionCullingMarshaller
{
  /// <summary>
  /// Unsafe.As skips the type check, so the handle must resolve to an HZBOcclusionCulling.
  /// </summary>
  internal static HZBOcclusionCulling ConvertToManaged(IntPtr unmanaged) => Unsafe.As<HZBOcclusionCulling>(ManagedHandleMarshaller.ConvertToManaged(unmanaged));

  internal static IntPtr ConvertToUnmanaged(HZBOcclusionCulling managed) => ManagedHandleMarshaller.ConvertToUnmanaged(managed);

  internal static void Free(IntPtr unmanaged) => ManagedHandleMarshaller.Free(unmanaged);

  internal static HZBOcclusionCulling ToManaged(IntPtr unmanaged) => Unsafe.As<HZBOcclusionCulling>(ManagedHandleMarshaller.ToManaged(unmanaged));

  internal static IntPtr ToNative(HZBOcclusionCulling managed) => ManagedHandleMarshaller.ToNative(managed);

  [HideInEditor]
  public static class NativeToManaged
  {
    public static HZBOcclusionCulling ConvertToManaged(IntPtr unmanaged) => Unsafe.As<HZBOcclusionCulling>(ManagedHandleMarshaller.NativeToManaged.ConvertToManaged(unmanaged));

    /// <summary>
    /// Null becomes IntPtr.Zero; any other object gets a weak handle that does not keep it alive.
    /// </summary>
    public static IntPtr ConvertToUnmanaged(HZBOcclusionCulling managed) => managed != null ? ManagedHandle.ToIntPtr(managed, GCHandleType.Weak) : IntPtr.Zero;

    /// <summary>
    /// Intentionally empty: nothing is released for the stateless modes.
    /// </summary>
    public static void Free(IntPtr unmanaged)
    {
    }
  }

  [HideInEditor]
  public static class ManagedToNative
  {
    public static HZBOcclusionCulling ConvertToManaged(IntPtr unmanaged) => Unsafe.As<HZBOcclusionCulling>(ManagedHandleMarshaller.NativeToManaged.ConvertToManaged(unmanaged));

    public static IntPtr ConvertToUnmanaged(HZBOcclusionCulling managed) => managed != null ? ManagedHandle.ToIntPtr(managed, GCHandleType.Weak) : IntPtr.Zero;

    public static void Free(IntPtr unmanaged)
    {
    }
  }

  [HideInEditor]
  public struct Bidirectional
  {
    /// <summary>
    /// Per-parameter state for by-ref passing; every member forwards to this wrapped marshaller.
    /// </summary>
    private ManagedHandleMarshaller.Bidirectional marsh;

    public void FromManaged(HZBOcclusionCulling managed) => this.marsh.FromManaged(managed);

    public IntPtr ToUnmanaged() => this.marsh.ToUnmanaged();

    public void FromUnmanaged(IntPtr unmanaged) => this.marsh.FromUnmanaged(unmanaged);

    public HZBOcclusionCulling ToManaged() => Unsafe.As<HZBOcclusionCulling>(this.marsh.ToManaged());

    public void Free() => this.marsh.Free();
  }
}

/// <summary>
/// MarshalMode.Default makes this one static class handle every mode, so it offers no weak-handle
/// path and no stateful by-ref variant.
/// </summary>
[HideInEditor]
[CustomMarshaller(typeof (IOcclusionCulling), MarshalMode.Default, typeof (IOcclusionCullingMarshaller))]
public static class IOcclusionCullingMarshaller
{
  /// <summary>
  /// Unlike the class marshallers, this uses a checked cast. An object that does not implement
  /// IOcclusionCulling throws InvalidCastException, and a null result stays null.
  /// </summary>
  internal static IOcclusionCulling ConvertToManaged(IntPtr unmanaged) => (IOcclusionCulling) ManagedHandleMarshaller.ConvertToManaged(unmanaged);

  /// <summary>
  /// No null check or weak handle here; the managed object goes straight to
  /// ManagedHandleMarshaller.ConvertToUnmanaged.
  /// </summary>
  internal static IntPtr ConvertToUnmanaged(IOcclusionCulling managed) => ManagedHandleMarshaller.ConvertToUnmanaged(managed);
}
