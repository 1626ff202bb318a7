/*
 * Caches, once per process, the D3D9 adapter bind targets found through a Direct3D9Ex instance,
 * then turns them into an ordered, duplicate-free list of adapter ordinals to try when opening a
 * shared texture handle. InitializeOnce has to run before BuildOrdinalOrder gives anything back:
 * until it does, the order is empty. After that, every caller shares one target list.
 */
using System;
using System.Collections.Generic;
using Brireria.Base.Log;

namespace Brireria.UI.Program.Helper;

/// <summary>GPU v2 · Adapter 发现与绑定顺序（V2-3）。</summary>
internal static class GpuAdapterCatalogV2
{
    /// <summary>
    /// Guards the one-time setup. Once _initialized is true, later calls return at once, even if
    /// they pass a different instance.
    /// </summary>
    private static readonly object InitLock = new();
    private static bool _initialized;
    private static IReadOnlyList<GpuD3D9AdapterLuidMap.D3D9BindTarget> _targets =
        Array.Empty<GpuD3D9AdapterLuidMap.D3D9BindTarget>();

    public static void InitializeOnce(Vortice.Direct3D9.IDirect3D9Ex d3d9)
    {
        lock (InitLock)
        {
            if (_initialized)
                return;

            // A null instance still marks the catalog as initialized, with an empty list, so a
            // later call with a real instance will not enumerate.
            _targets = d3d9 == null
                ? Array.Empty<GpuD3D9AdapterLuidMap.D3D9BindTarget>()
                : Helper.GpuD3D9AdapterLuidMap.EnumerateBindTargets(d3d9, true);

            _initialized = true;
            NLogHelper.LogInfo(
                LogModuleType.Qt,
                $"[RenderDiag] gpu.v2.adapter.catalog initialized count={_targets.Count}");
        }
    }

    /// <summary>
    /// 绑定尝试顺序：Handle LUID → 成功索引 → 枚举 → 剩余。
    /// </summary>
    public static IReadOnlyList<int> BuildOrdinalOrder(nint sharedHandle, int lastSuccessfulOrdinal)
    {
        // Reads the shared list once, outside the lock, and works on that snapshot.
        var targets = _targets;
        if (targets.Count == 0)
            return Array.Empty<int>();

        var ordered = new List<int>();
        var seen = new HashSet<int>();

        // Skips negative ordinals and ordinals already added, so each ordinal keeps only its
        // earliest position.
        void TryAdd(int ordinal)
        {
            if (ordinal < 0 || !seen.Add(ordinal))
                return;
            ordered.Add(ordinal);
        }

        // Example: targets are 0 (LUID A, DXGI), 1 (LUID B, DXGI) and 2 (not DXGI); the handle
        // LUID is B and the last success is 0. The order becomes 1, 0, 2.
        if (GpuD3D9AdapterLuidMap.TryGetSharedResourceLuid(sharedHandle, out var handleLuid))
        {
            NLogHelper.LogInfo(
                LogModuleType.Qt,
                $"[RenderDiag] gpu.v2.bind.handleLuid luid={GpuD3D9AdapterLuidMap.FormatLuid(handleLuid)}");
            foreach (var target in targets)
            {
                if (target.AdapterLuid != handleLuid)
                    continue;
                TryAdd(target.D3D9Ordinal);
            }
        }
        else
        {
            NLogHelper.LogInfo(
                LogModuleType.Qt,
                $"[RenderDiag] gpu.v2.bind.handleLuid unavailable handle=0x{sharedHandle.ToInt64():X}");
        }

        if (lastSuccessfulOrdinal >= 0)
            TryAdd(lastSuccessfulOrdinal);

        foreach (var target in targets)
        {
            if (target.FromDxgiEnumeration)
                TryAdd(target.D3D9Ordinal);
        }

        // Adds targets that did not come from DXGI enumeration last, after every DXGI-found
        // target.
        foreach (var target in targets)
        {
            if (!target.FromDxgiEnumeration)
                TryAdd(target.D3D9Ordinal);
        }

        NLogHelper.LogInfo(
            LogModuleType.Qt,
            $"[RenderDiag] gpu.v2.ordinalOrder count={ordered.Count} ordinals={string.Join(",", ordered)}");

        return ordered;
    }
}
