/*
 * Matches Direct3D 9Ex adapter ordinals to DXGI adapters so the renderer can bind to the GPU that
 * owns a shared texture. BuildBindOrdinalOrder is the entry point: it reads the shared handle's
 * LUID, asks EnumerateBindTargets for the ordinal-to-LUID table and returns ordinals in priority
 * order. The table comes from walking DXGI adapters and resolving each one through
 * TryResolveD3D9Ordinal, then adding probed ordinals that no adapter claimed. Nothing is cached:
 * each call creates fresh DXGI factories, and most failures become empty or false results.
 */
using Brireria.Base.Log;
using Vortice.DXGI;
using Dxgi = Vortice.DXGI.DXGI;
using IDirect3D9 = Vortice.Direct3D9.IDirect3D9;
using IDirect3D9Ex = Vortice.Direct3D9.IDirect3D9Ex;
using AdapterIdentifier = Vortice.Direct3D9.AdapterIdentifier;
using Luid = Vortice.Luid;
using SharpGenResult = SharpGen.Runtime.Result;

namespace Brireria.UI.Program.Helper;

/// <summary>
/// D3D9Ex 物理 ordinal(0..N) 与 DXGI 视频适配器 LUID 的双向映射。
/// 渲染 DLL 的 pipeline[1] 必须与共享纹理所在视频卡一致，勿仅依赖 ordinal 0。
/// </summary>
internal static class GpuD3D9AdapterLuidMap
{
    /// <summary>
    /// One row of the table. FromDxgiEnumeration is true when the row came from walking DXGI
    /// adapters and false when it came only from probing D3D9 ordinals; in that case AdapterLuid
    /// may be default and DxgiDescription empty.
    /// </summary>
    internal readonly record struct D3D9BindTarget(
        int D3D9Ordinal,
        Luid AdapterLuid,
        string DxgiDescription,
        string D3D9Description,
        bool FromDxgiEnumeration);

    /// <summary>
    /// Asks DXGI which adapter owns the shared handle; a zero handle or any DXGI failure returns
    /// false with a default LUID.
    /// </summary>
    internal static bool TryGetSharedResourceLuid(IntPtr sharedHandle, out Luid luid)
    {
        luid = default;
        if (sharedHandle == IntPtr.Zero)
        {
            return false;
        }

        try
        {
            using var factory1 = Dxgi.CreateDXGIFactory1<IDXGIFactory1>();
            using var factory2 = factory1.QueryInterface<IDXGIFactory2>();
            luid = factory2.GetSharedResourceAdapterLuid(sharedHandle);
            return true;
        }
        catch
        {
            return false;
        }
    }

    internal static IReadOnlyList<int> BuildBindOrdinalOrder(
        IntPtr sharedHandle,
        IDirect3D9Ex d3d9,
        int lastSuccessfulOrdinal)
    {
        // No rows means neither DXGI nor the ordinal probe found anything, so there is nothing to
        // try.
        IReadOnlyList<D3D9BindTarget> all = EnumerateBindTargets(d3d9, logMap: true);
        if (all.Count == 0)
        {
            return Array.Empty<int>();
        }

        List<int> ordered = new();
        HashSet<int> seen = new();

        // Keeps first-come order: negative ordinals and repeats are dropped, so higher-priority
        // sources keep their earlier position.
        void TryAdd(int ordinal)
        {
            if (ordinal < 0 || !seen.Add(ordinal))
            {
                return;
            }

            ordered.Add(ordinal);
        }

        // Highest priority goes to ordinals on the adapter that owns the shared texture. Example:
        // DXGI adapter 0 maps to ordinal 1 with LUID A and adapter 1 maps to ordinal 0 with LUID
        // B; a handle on B with lastSuccessfulOrdinal 1 gives the order 0,1.
        if (TryGetSharedResourceLuid(sharedHandle, out Luid sharedLuid))
        {
            NLogHelper.LogInfo(LogModuleType.Rendering,
                $"[RenderDiag] gpu.bind.handleLuid luid={FormatLuid(sharedLuid)}");
            foreach (D3D9BindTarget target in all)
            {
                if (target.AdapterLuid == sharedLuid)
                {
                    TryAdd(target.D3D9Ordinal);
                }
            }
        }
        else
        {
            NLogHelper.LogInfo(LogModuleType.Rendering,
                $"[RenderDiag] gpu.bind.handleLuid unavailable handle=0x{sharedHandle.ToInt64():X}");
        }

        // Next comes the ordinal that worked last time, behind any LUID match but ahead of plain
        // enumeration order; a negative value means none.
        if (lastSuccessfulOrdinal >= 0)
        {
            TryAdd(lastSuccessfulOrdinal);
        }

        // Then come the remaining DXGI-resolved ordinals, then the D3D9-only ones, then any probed
        // ordinal still missing, so every probed ordinal appears exactly once.
        foreach (D3D9BindTarget target in all)
        {
            if (target.FromDxgiEnumeration)
            {
                TryAdd(target.D3D9Ordinal);
            }
        }

        foreach (D3D9BindTarget target in all)
        {
            if (!target.FromDxgiEnumeration)
            {
                TryAdd(target.D3D9Ordinal);
            }
        }

        foreach (int ordinal in GetAllD3D9Ordinals(d3d9))
        {
            TryAdd(ordinal);
        }

        NLogHelper.LogInfo(LogModuleType.Rendering,
            $"[RenderDiag] gpu.bind.ordinalOrder count={ordered.Count} ordinals={string.Join(",", ordered)}");
        return ordered;
    }

    /// <summary>
    /// Pass one walks the DXGI adapters and keeps the first row per LUID. Pass two adds probed
    /// ordinals that no adapter resolved to, unless their monitor maps them onto a LUID that
    /// already has a row. logMap only controls logging.
    /// </summary>
    internal static IReadOnlyList<D3D9BindTarget> EnumerateBindTargets(IDirect3D9Ex d3d9, bool logMap)
    {
        List<D3D9BindTarget> list = new();
        Dictionary<Luid, D3D9BindTarget> byLuid = new();
        HashSet<int> mappedOrdinals = new();
        try
        {
            using var factory = Dxgi.CreateDXGIFactory1<IDXGIFactory1>();
            int adapterIndex = 0;
            while (factory.EnumAdapters1((uint)adapterIndex, out IDXGIAdapter1? adapter).Success)
            {
                using (adapter)
                {
                    AdapterDescription desc = adapter.Description;
                    // An adapter that matches no ordinal by any of the three rules is logged and
                    // left out of the table.
                    if (!TryResolveD3D9Ordinal(d3d9, adapter, desc, out int ordinal, out string d3d9Desc))
                    {
                        if (logMap)
                        {
                            NLogHelper.LogInfo(LogModuleType.Rendering,
                                $"[RenderDiag] gpu.adapter.map dxgi[{adapterIndex}] luid={FormatLuid(desc.Luid)} " +
                                $"desc=\"{desc.Description}\" d3d9Ordinal=NONE");
                        }

                        // The index must also advance here, because continue skips the increment
                        // at the bottom of the loop.
                        adapterIndex++;
                        continue;
                    }

                    // Recorded even when the LUID is a duplicate, so pass two never re-adds an
                    // ordinal that DXGI already claimed.
                    mappedOrdinals.Add(ordinal);
                    if (!byLuid.ContainsKey(desc.Luid))
                    {
                        D3D9BindTarget target = new(ordinal, desc.Luid, desc.Description, d3d9Desc, true);
                        byLuid[desc.Luid] = target;
                        list.Add(target);
                    }

                    if (logMap)
                    {
                        NLogHelper.LogInfo(LogModuleType.Rendering,
                            $"[RenderDiag] gpu.adapter.map dxgi[{adapterIndex}] luid={FormatLuid(desc.Luid)} " +
                            $"desc=\"{desc.Description}\" d3d9Ordinal={ordinal} d3d9Desc=\"{d3d9Desc}\"");
                    }
                }

                adapterIndex++;
            }
        }
        catch (Exception ex)
        {
            // If DXGI fails, the rows built so far are kept and the D3D9-only pass still runs.
            NLogHelper.LogError(LogModuleType.Main, "[GpuD3D9AdapterLuidMap] DXGI 枚举失败", ex);
        }

        foreach (int ordinal in GetAllD3D9Ordinals(d3d9))
        {
            if (mappedOrdinals.Contains(ordinal))
            {
                continue;
            }

            string d3d9Desc = GetD3D9Description(d3d9, ordinal);
            Luid luid = default;
            string dxgiDesc = string.Empty;
            bool mapped = TryMapD3D9OrdinalToLuid(d3d9, ordinal, out luid, out dxgiDesc);
            // Skipped only when its monitor maps to a LUID that already has a row; an unmapped
            // ordinal is kept with a default LUID.
            if (!mapped || !byLuid.ContainsKey(luid))
            {
                list.Add(new D3D9BindTarget(ordinal, luid, dxgiDesc, d3d9Desc, false));
                if (logMap)
                {
                    NLogHelper.LogInfo(LogModuleType.Rendering,
                        $"[RenderDiag] gpu.adapter.map d3d9Only ordinal={ordinal} luid={FormatLuid(luid)} " +
                        $"d3d9Desc=\"{d3d9Desc}\"");
                }
            }
        }

        if (logMap)
        {
            NLogHelper.LogInfo(LogModuleType.Main,
                $"[GpuAdapterCatalog] DXGI+D3D9 绑定目标: {list.Count} 个（含 {byLuid.Count} 个唯一 LUID）");
        }

        return list;
    }

    /// <summary>
    /// Tries three matches in order and returns on the first hit: the ordinal whose monitor belongs
    /// to this adapter's LUID, then the ordinal whose monitor equals the adapter's first output,
    /// then the first ordinal with the same vendor and device ID. The first step re-enumerates all
    /// DXGI adapters for every candidate ordinal.
    /// </summary>
    private static bool TryResolveD3D9Ordinal(
        IDirect3D9Ex d3d9,
        IDXGIAdapter1 adapter,
        AdapterDescription desc,
        out int ordinal,
        out string d3d9Description)
    {
        foreach (int candidate in GetAllD3D9Ordinals(d3d9))
        {
            if (TryMapD3D9OrdinalToLuid(d3d9, candidate, out Luid candidateLuid, out string dxgiDesc) &&
                candidateLuid == desc.Luid)
            {
                ordinal = candidate;
                d3d9Description = GetD3D9Description(d3d9, candidate);
                return true;
            }
        }

        IntPtr adapterMonitor = TryGetAdapterMonitorFromOutputs(adapter);
        if (adapterMonitor != IntPtr.Zero)
        {
            foreach (int candidate in GetAllD3D9Ordinals(d3d9))
            {
                try
                {
                    if (d3d9.GetAdapterMonitor(candidate) == adapterMonitor)
                    {
                        ordinal = candidate;
                        d3d9Description = GetD3D9Description(d3d9, candidate);
                        return true;
                    }
                }
                catch
                {
                    // 忽略无效 ordinal
                }
            }
        }

        foreach (int candidate in GetAllD3D9Ordinals(d3d9))
        {
            try
            {
                AdapterIdentifier id = d3d9.GetAdapterIdentifier(candidate);
                // Identical cards share vendor and device IDs, so this fallback gives each of them
                // the lowest matching ordinal.
                if (id.VendorId == desc.VendorId && id.DeviceId == desc.DeviceId)
                {
                    ordinal = candidate;
                    d3d9Description = id.Description;
                    return true;
                }
            }
            catch
            {
                // 忽略
            }
        }

        ordinal = -1;
        d3d9Description = string.Empty;
        return false;
    }

    /// <summary>
    /// Looks only at output 0; an adapter with no outputs returns IntPtr.Zero, which skips the
    /// monitor comparison.
    /// </summary>
    private static IntPtr TryGetAdapterMonitorFromOutputs(IDXGIAdapter1 adapter)
    {
        SharpGenResult result = adapter.EnumOutputs(0, out IDXGIOutput? output);
        if (result.Failure)
        {
            return IntPtr.Zero;
        }

        using (output)
        {
            return output!.Description.Monitor;
        }
    }

    /// <summary>
    /// Links an ordinal to DXGI through its monitor: D3D9 reports the monitor handle for the
    /// ordinal, and the first DXGI output with the same handle supplies its adapter's LUID. An
    /// invalid ordinal, a DXGI failure or no matching output returns false.
    /// </summary>
    private static bool TryMapD3D9OrdinalToLuid(
        IDirect3D9Ex d3d9,
        int ordinal,
        out Luid luid,
        out string dxgiDescription)
    {
        luid = default;
        dxgiDescription = string.Empty;

        IntPtr monitor;
        try
        {
            monitor = d3d9.GetAdapterMonitor(ordinal);
        }
        catch
        {
            return false;
        }

        try
        {
            using var factory = Dxgi.CreateDXGIFactory1<IDXGIFactory1>();
            int adapterIndex = 0;
            while (factory.EnumAdapters1((uint)adapterIndex, out IDXGIAdapter1? adapter).Success)
            {
                using (adapter)
                {
                    AdapterDescription desc = adapter.Description;
                    int outputIndex = 0;
                    while (adapter.EnumOutputs((uint)outputIndex, out IDXGIOutput? output).Success)
                    {
                        using (output)
                        {
                            if (output.Description.Monitor == monitor)
                            {
                                luid = desc.Luid;
                                dxgiDescription = desc.Description;
                                return true;
                            }
                        }

                        outputIndex++;
                    }
                }

                adapterIndex++;
            }
        }
        catch
        {
            return false;
        }

        return false;
    }

    /// <summary>
    /// Probes ordinals 0 to 15 and keeps those whose identifier query does not throw; ordinals
    /// above 15 are never considered.
    /// </summary>
    private static IReadOnlyList<int> GetAllD3D9Ordinals(IDirect3D9Ex d3d9)
    {
        List<int> list = new();
        for (int i = 0; i < 16; i++)
        {
            try
            {
                _ = d3d9.GetAdapterIdentifier(i);
                list.Add(i);
            }
            catch
            {
                // 忽略无效 ordinal
            }
        }

        return list;
    }

    private static string GetD3D9Description(IDirect3D9Ex d3d9, int ordinal)
    {
        try
        {
            return d3d9.GetAdapterIdentifier(ordinal).Description;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Writes the high part, then the low part, as eight hex digits each; for example, HighPart 0
    /// and LowPart 0x1A2B give 00000000:00001A2B.
    /// </summary>
    internal static string FormatLuid(Luid luid)
    {
        return $"{luid.HighPart:X8}:{luid.LowPart:X8}";
    }
}
