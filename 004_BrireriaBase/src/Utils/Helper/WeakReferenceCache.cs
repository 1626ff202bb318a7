/*
 * Keeps a concurrent map from keys to weak references, so cached values can still be collected.
 * Entries whose targets are gone are pruned lazily by lookups and by Count.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Brireria.Base.Utils.Helper;

public class WeakReferenceCache<TKey, TValue> where TValue : class
{
    private readonly ConcurrentDictionary<TKey, WeakReference<TValue>> _cache = new();

    public void Add(TKey key, TValue value)
    {
        _cache[key] = new WeakReference<TValue>(value);
    }

    public bool TryGetValue(TKey key, out TValue? value)
    {
        if (_cache.TryGetValue(key, out var weakRef) && weakRef.TryGetTarget(out value))
            return true;

        // A miss also removes the key, which clears entries whose target was collected.
        _cache.TryRemove(key, out _);
        value = null;
        return false;
    }

    public void Cleanup()
    {
        // Dead keys are gathered first and removed afterwards, not while enumerating.
        var deadKeys = new List<TKey>();
        foreach (var pair in _cache)
        {
            if (!pair.Value.TryGetTarget(out _))
                deadKeys.Add(pair.Key);
        }

        foreach (var key in deadKeys)
            _cache.TryRemove(key, out _);
    }

    public void Clear()
    {
        _cache.Clear();
    }

    public void TryRemove(TKey key)
    {
        _cache.TryRemove(key, out _);
    }

    public int Count
    {
        get
        {
            // Count prunes first, so it reports only the entries still alive at that moment.
            Cleanup();
            return _cache.Count;
        }
    }
}
