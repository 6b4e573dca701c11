using System;
using FlaxEngine;
using FlaxEngine.Interop;

// What generated interop code does: convert to the native value, hand it over, convert back, free.
var bones = new SkinnedMeshBones { BoneMatrices = new GPUBuffer(), BoneOffset = 64, PrevBonesOffset = 3 };
var native = SkinnedMeshBonesMarshaller.ManagedToNative.ConvertToUnmanaged(bones);
var back = SkinnedMeshBonesMarshaller.NativeToManaged.ConvertToManaged(native);
Console.WriteLine($"SkinnedMeshBones -> BoneMatrices 0x{native.BoneMatrices:x}, BoneOffset {native.BoneOffset}, PrevBonesOffset {native.PrevBonesOffset}");
Console.WriteLine($"  back: same buffer {ReferenceEquals(back.BoneMatrices, bones.BoneMatrices)}, offsets {back.BoneOffset}, {back.PrevBonesOffset}");
SkinnedMeshBonesMarshaller.ManagedToNative.Free(native);

var culling = new HZBOcclusionCulling();
var handle = HZBOcclusionCullingMarshaller.ManagedToNative.ConvertToUnmanaged(culling);
var same = ReferenceEquals(HZBOcclusionCullingMarshaller.NativeToManaged.ConvertToManaged(handle), culling);
Console.WriteLine($"HZBOcclusionCulling -> handle 0x{handle:x}; back: same object {same}");
// The marshaller's Free leaves an inbound handle to the native side; here nothing native holds it.
ManagedHandle.FromIntPtr(handle).Free();
