// A plain stand-in for the renderer's objects: the renderer is not rebuilt here. The marshallers
// only pass these objects through handles, so they have no members.
namespace FlaxEngine;

public class GPUBuffer
{
}

public interface IOcclusionCulling
{
}

public class HardwareOcclusionCulling : IOcclusionCulling
{
}

public class HZBOcclusionCulling : IOcclusionCulling
{
}
