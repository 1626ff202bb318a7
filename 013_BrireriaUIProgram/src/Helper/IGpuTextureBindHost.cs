/*
 * Host side of a Direct3D 9Ex shared-texture bind: it supplies the device window, accepts the
 * committed texture and surface, and is told about failures.
 */
using Vortice.Direct3D9;

namespace Brireria.UI.Program.Helper;

internal interface IGpuTextureBindHost
{
    nint ResolveDeviceWindowHandle();

    void CommitSharedTextureBind(
        IDirect3DDevice9Ex device,
        IDirect3DTexture9 texture,
        IDirect3DSurface9 surface,
        int ordinal,
        string adapterName);

    int LastSuccessfulAdapterOrdinal { get; set; }

    void NotifyBindFailed();
}
