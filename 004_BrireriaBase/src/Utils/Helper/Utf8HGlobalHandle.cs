/*
 * Holds an unmanaged copy of a string as UTF-8 bytes plus a zero terminator, freed by Dispose or
 * otherwise by the finalizer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Brireria.Base.Utils.Helper;

/// <summary>
/// Allocates a UTF-8 null-terminated string for native APIs and releases it deterministically.
/// </summary>
public sealed class Utf8HGlobalHandle : IDisposable
{
    public Utf8HGlobalHandle(string? value)
    {
        // Null or empty input allocates nothing and leaves Pointer at zero.
        Pointer = string.IsNullOrEmpty(value)
            ? IntPtr.Zero
            : CreatePointer(value);
    }

    public nint Pointer { get; private set; }

    public void Dispose()
    {
        Release();
        GC.SuppressFinalize(this);
    }

    ~Utf8HGlobalHandle()
    {
        Release();
    }

    private void Release()
    {
        if (Pointer == IntPtr.Zero)
            return;

        Marshal.FreeHGlobal(Pointer);
        // Zeroing the pointer makes later Release calls no-ops, so a repeated Dispose frees the
        // memory only once.
        Pointer = IntPtr.Zero;
    }

    private static nint CreatePointer(string value)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        // One extra byte holds the terminator: "hé" is 3 UTF-8 bytes, so 4 are allocated.
        var pointer = Marshal.AllocHGlobal(bytes.Length + 1);
        Marshal.Copy(bytes, 0, pointer, bytes.Length);
        Marshal.WriteByte(pointer, bytes.Length, 0);
        return pointer;
    }
}
