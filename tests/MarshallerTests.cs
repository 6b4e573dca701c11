/*
 * Checks that the engine's interop marshallers carry skinned-mesh bone data and occlusion-culling
 * objects to native form and back without losing identity or values. Each test converts a managed
 * value to its unmanaged form, converts that back, asserts that the result refers to the very same
 * instance, and then releases the unmanaged side. The calls come in three forms: the nested
 * one-way marshallers, static shortcuts on the outer type, and a stateful Bidirectional marshaller
 * that is driven through a fixed sequence.
 */
using System;
using FlaxEngine;
using FlaxEngine.Interop;
using Xunit;

public class MarshallerTests
{
    [Fact]
    public void SkinnedMeshBonesGoToNativeAndBack()
    {
        // The unsigned and short fields are checked after the round trip, with 64 becoming 64u and
        // -3 staying a negative short.
        var bones = new SkinnedMeshBones { BoneMatrices = new GPUBuffer(), BoneOffset = 64, PrevBonesOffset = -3 };

        var native = SkinnedMeshBonesMarshaller.ManagedToNative.ConvertToUnmanaged(bones);
        // A non-null buffer must produce a nonzero pointer.
        Assert.NotEqual(IntPtr.Zero, native.BoneMatrices);
        Assert.Equal(64u, native.BoneOffset);
        Assert.Equal((short)-3, native.PrevBonesOffset);
        var back = SkinnedMeshBonesMarshaller.NativeToManaged.ConvertToManaged(native);
        // Same, not Equal: the buffer must come back as the original object rather than as a copy.
        Assert.Same(bones.BoneMatrices, back.BoneMatrices);
        Assert.Equal((64u, (short)-3), (back.BoneOffset, back.PrevBonesOffset));
        // The managed value is recovered before Free is called on the native struct.
        SkinnedMeshBonesMarshaller.ManagedToNative.Free(native);

        // The static shortcuts on the outer type are held to the same round-trip contract.
        native = SkinnedMeshBonesMarshaller.ConvertToUnmanaged(bones);
        Assert.Same(bones.BoneMatrices, SkinnedMeshBonesMarshaller.ConvertToManaged(native).BoneMatrices);
        SkinnedMeshBonesMarshaller.Free(native);
    }

    [Fact]
    public void SkinnedMeshBonesByRefComeBack()
    {
        var bones = new SkinnedMeshBones { BoneMatrices = new GPUBuffer(), BoneOffset = 7, PrevBonesOffset = 2 };
        // The Bidirectional marshaller keeps state, so the test calls it in this order:
        // FromManaged, ToUnmanaged, FromUnmanaged, ToManaged, Free.
        var marshaller = new SkinnedMeshBonesMarshaller.Bidirectional();

        marshaller.FromManaged(bones);
        var native = marshaller.ToUnmanaged();
        marshaller.FromUnmanaged(native);
        var back = marshaller.ToManaged();
        marshaller.Free();

        Assert.Same(bones.BoneMatrices, back.BoneMatrices);
        Assert.Equal((7u, (short)2), (back.BoneOffset, back.PrevBonesOffset));
        // The struct returned by ToUnmanaged is still released separately after marshaller.Free.
        SkinnedMeshBonesMarshaller.Free(native);
    }

    [Fact]
    public void HardwareOcclusionCullingComesBackAsTheSameInstance()
    {
        var culling = new HardwareOcclusionCulling();

        var handle = HardwareOcclusionCullingMarshaller.ManagedToNative.ConvertToUnmanaged(culling);
        Assert.Same(culling, HardwareOcclusionCullingMarshaller.NativeToManaged.ConvertToManaged(handle));
        HardwareOcclusionCullingMarshaller.Free(handle);

        handle = HardwareOcclusionCullingMarshaller.ConvertToUnmanaged(culling);
        Assert.Same(culling, HardwareOcclusionCullingMarshaller.ConvertToManaged(handle));
        HardwareOcclusionCullingMarshaller.Free(handle);

        var marshaller = new HardwareOcclusionCullingMarshaller.Bidirectional();
        marshaller.FromManaged(culling);
        // The handle is captured so it can be freed after the marshaller.
        marshaller.FromUnmanaged(handle = marshaller.ToUnmanaged());
        Assert.Same(culling, marshaller.ToManaged());
        marshaller.Free();
        HardwareOcclusionCullingMarshaller.Free(handle);
    }

    [Fact]
    public void HZBOcclusionCullingComesBackAsTheSameInstance()
    {
        var culling = new HZBOcclusionCulling();

        var handle = HZBOcclusionCullingMarshaller.NativeToManaged.ConvertToUnmanaged(culling);
        Assert.Same(culling, HZBOcclusionCullingMarshaller.ManagedToNative.ConvertToManaged(handle));
        HZBOcclusionCullingMarshaller.Free(handle);

        // ToNative and ToManaged are further static entry points that return and accept the same
        // handle.
        handle = HZBOcclusionCullingMarshaller.ToNative(culling);
        Assert.Same(culling, HZBOcclusionCullingMarshaller.ToManaged(handle));
        HZBOcclusionCullingMarshaller.Free(handle);

        var marshaller = new HZBOcclusionCullingMarshaller.Bidirectional();
        marshaller.FromManaged(culling);
        marshaller.FromUnmanaged(handle = marshaller.ToUnmanaged());
        Assert.Same(culling, marshaller.ToManaged());
        marshaller.Free();
        HZBOcclusionCullingMarshaller.Free(handle);
    }

    [Fact]
    public void OcclusionCullingInterfaceComesBackAsTheSameInstance()
    {
        // The variable is typed as the interface, so the interface marshaller is used with a
        // concrete instance behind it.
        IOcclusionCulling culling = new HZBOcclusionCulling();

        var handle = IOcclusionCullingMarshaller.ConvertToUnmanaged(culling);

        Assert.Same(culling, IOcclusionCullingMarshaller.ConvertToManaged(handle));
        // The handle is released with the general ManagedHandleMarshaller, which shows that
        // interface handles are ordinary managed handles.
        ManagedHandleMarshaller.Free(handle);
    }

    [Fact]
    public void NullAndZeroMapToEachOther()
    {
        // BoneMatrices is left unset, so null must map to IntPtr.Zero, while BoneOffset is still
        // carried.
        var native = SkinnedMeshBonesMarshaller.ConvertToUnmanaged(new SkinnedMeshBones { BoneOffset = 5 });
        Assert.Equal(IntPtr.Zero, native.BoneMatrices);
        Assert.Null(SkinnedMeshBonesMarshaller.ConvertToManaged(native).BoneMatrices);
        SkinnedMeshBonesMarshaller.Free(native);

        Assert.Equal(IntPtr.Zero, HardwareOcclusionCullingMarshaller.ManagedToNative.ConvertToUnmanaged(null));
        Assert.Equal(IntPtr.Zero, HZBOcclusionCullingMarshaller.ConvertToUnmanaged(null));
        Assert.Equal(IntPtr.Zero, IOcclusionCullingMarshaller.ConvertToUnmanaged(null));
        Assert.Null(HardwareOcclusionCullingMarshaller.NativeToManaged.ConvertToManaged(IntPtr.Zero));
        Assert.Null(HZBOcclusionCullingMarshaller.ConvertToManaged(IntPtr.Zero));
        Assert.Null(IOcclusionCullingMarshaller.ConvertToManaged(IntPtr.Zero));

        var marshaller = new HZBOcclusionCullingMarshaller.Bidirectional();
        // The Bidirectional path must also map null to zero and back.
        marshaller.FromManaged(null);
        Assert.Equal(IntPtr.Zero, marshaller.ToUnmanaged());
        marshaller.FromUnmanaged(IntPtr.Zero);
        Assert.Null(marshaller.ToManaged());

        // Calling Free on IntPtr.Zero is expected to complete without throwing.
        HardwareOcclusionCullingMarshaller.Free(IntPtr.Zero);
    }

    [Fact]
    public void InterfaceCastOfAnotherTargetThrows()
    {
        // The handle points to a GPUBuffer, which is not an IOcclusionCulling, so converting it
        // through the interface marshaller must throw InvalidCastException.
        var handle = ManagedHandleMarshaller.ConvertToUnmanaged(new GPUBuffer());

        Assert.Throws<InvalidCastException>(() => IOcclusionCullingMarshaller.ConvertToManaged(handle));
        ManagedHandleMarshaller.Free(handle);
    }
}
