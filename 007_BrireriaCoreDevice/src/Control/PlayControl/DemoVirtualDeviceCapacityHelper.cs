/*
 * Estimates memory and storage byte counts for a demo virtual device. GetCapacity looks up the
 * product name in a static table of GiB sizes, falls back to 2 / 32 when nothing matches, and
 * converts the result to bytes.
 */
using System;
using System.Collections.Generic;
using brireria.Core.Device.Model.Device;

namespace brireria.Core.Device.Control.PlayControl;

internal static class DemoVirtualDeviceCapacityHelper
{
    private const long Gib = 1073741824L;

    /// <summary>可用内存占比 53.125%</summary>
    private const double AvailableRatio = 0.53125;

    public static DemoCapacity GetCapacity(DeviceModel deviceModel)
    {
        // A null model, a blank product name or an unlisted product all fall back to 2 GiB memory
        // and 32 GiB storage.
        if (!TryGetSpec(deviceModel?.ProductName, out var spec))
        {
            spec = new CapacitySpec(2, 32);
        }

        // The int size is widened to long before multiplying, so 8 GiB gives 8589934592 without
        // int overflow.
        var total = spec.MemoryGb * Gib;
        var totalStorage = spec.StorageGb * Gib;
        // Available memory is a fixed, truncated fraction of total: 2 GiB gives 2147483648 *
        // 0.53125 = 1140850688 bytes.
        var avail = (long)(total * AvailableRatio);
        // Available storage does not scale with the spec: one of two fixed byte counts is picked
        // by whether storage is at least 128 GiB.
        var availableStorage = spec.StorageGb >= 128 ? 107374182400L : 18253611008L;

        return new DemoCapacity(avail, total, availableStorage, totalStorage);
    }

    private static readonly Dictionary<string, CapacitySpec> SpecByProductKey = BuildSpecMap();

    private static bool TryGetSpec(string productName, out CapacitySpec spec)
    {
        spec = default;
        if (string.IsNullOrWhiteSpace(productName))
        {
            return false;
        }

        // Lookups drop spaces and upper-case the name, so "TU40 Pro" and "tu40pro" both hit the
        // TU40Pro entry.
        return SpecByProductKey.TryGetValue(NormalizeKey(productName), out spec);
    }

    private static string NormalizeKey(string name)
    {
        return name
            .Replace(" ", string.Empty, StringComparison.Ordinal)
            .ToUpperInvariant();
    }

    private static Dictionary<string, CapacitySpec> BuildSpecMap()
    {
        var map = new Dictionary<string, CapacitySpec>(StringComparer.OrdinalIgnoreCase);

        void Add(string key, int memoryGb, int storageGb)
        {
            // Keys get the same normalization as lookups, and a repeated key overwrites the
            // earlier entry.
            map[NormalizeKey(key)] = new CapacitySpec(memoryGb, storageGb);
        }

        // JT50Plus：2 / 32；JT200：1 / 32；TB/T10、TB/T20（含 Plus）：2 / 32
        Add("JT50Plus", 2, 32);
        Add("JT200", 1, 32);
        Add("TB10", 2, 32);
        Add("T10", 2, 32);
        Add("TB10Plus", 2, 32);
        Add("T10Plus", 2, 32);
        Add("TB20", 2, 32);
        Add("T20", 2, 32);
        Add("TB20Plus", 2, 32);
        Add("T20Plus", 2, 32);

        // TB30～TB50（以及 30/40/50 型号）：1 / 32
        Add("TB30", 1, 32);
        Add("T30", 1, 32);
        Add("TB40", 1, 32);
        Add("T40", 1, 32);
        Add("TB50", 1, 32);
        Add("T50", 1, 32);

        // TB60、T60：1 / 32
        Add("TB60", 1, 32);
        Add("T60", 1, 32);

        // TN65
        Add("TN65", 1, 32);

        // LCB4K / TCC160：2 / 32
        Add("LCB4K", 2, 32);
        Add("TCC160", 2, 32);

        // TU15 / TU20：2 / 32；Pro：4 / 32
        Add("TU15", 2, 32);
        Add("TU15Pro", 4, 32);
        Add("TU20", 2, 32);
        Add("TU20Pro", 4, 32);

        // TU40 Pro：8 / 128
        Add("TU40Pro", 8, 128);
        // TU4K：4 / 128；TU4K Pro：8 / 128
        Add("TU4K", 4, 128);
        Add("TU4KPro", 8, 128);

        return map;
    }

    private readonly record struct CapacitySpec(int MemoryGb, int StorageGb);

    public readonly record struct DemoCapacity(long AvailableMemory, long TotalMemory, long AvailableStorage, long TotalStorage);
}
