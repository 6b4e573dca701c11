namespace FlaxEngine;

/// <summary>
/// A skinned mesh's bone data, as SkinnedMeshBonesMarshaller passes it to native code.
/// </summary>
public struct SkinnedMeshBones
{
    public GPUBuffer BoneMatrices;
    public uint BoneOffset;
    public short PrevBonesOffset;
}
