// Stand-in for Vortice.Direct3D9 (not served here): only the Direct3D 9Ex calls the GPU preview
// pipeline (013) makes to open a shared texture on an adapter. They are made for real through the
// COM interfaces of d3d9.dll (Windows); where d3d9.dll is missing, Direct3DCreate9Ex returns null.
// A failed HRESULT throws, as in Vortice.
using System.Runtime.InteropServices;
using SharpGen.Runtime;

namespace Vortice.Direct3D9
{
    public static class D3D9
    {
        private const uint SdkVersion = 32;

        [DllImport("d3d9.dll", EntryPoint = "Direct3DCreate9Ex")]
        private static extern int NativeDirect3DCreate9Ex(uint sdkVersion, out IntPtr d3d9);

        /// <summary>Null when Direct3D 9Ex cannot be created on this machine.</summary>
        public static IDirect3D9Ex? Direct3DCreate9Ex()
        {
            try
            {
                return NativeDirect3DCreate9Ex(SdkVersion, out var d3d9) >= 0 && d3d9 != IntPtr.Zero ? new IDirect3D9Ex(d3d9) : null;
            }
            catch (Exception ex) when (ex is DllNotFoundException or EntryPointNotFoundException)
            {
                return null;
            }
        }

        /// <summary>Slot <paramref name="slot"/> of the COM object's vtable.</summary>
        internal static unsafe void* Method(IntPtr comObject, int slot) => (*(void***)comObject)[slot];
    }

    public class IDirect3D9 : ComObject
    {
        public IDirect3D9(IntPtr nativePtr) : base(nativePtr)
        {
        }

        /// <summary>Throws for an ordinal that names no adapter.</summary>
        public unsafe AdapterIdentifier GetAdapterIdentifier(int adapter)
        {
            AdapterIdentifierNative native;
            var call = (delegate* unmanaged[Stdcall]<IntPtr, uint, uint, AdapterIdentifierNative*, int>)D3D9.Method(NativePointer, 5);
            new Result(call(NativePointer, (uint)adapter, 0, &native)).CheckError();
            return new AdapterIdentifier(
                Marshal.PtrToStringAnsi((IntPtr)native.Description) ?? string.Empty, native.VendorId, native.DeviceId);
        }

        /// <summary>The monitor the adapter drives; zero for an ordinal that names no adapter.</summary>
        public unsafe IntPtr GetAdapterMonitor(int adapter)
        {
            var call = (delegate* unmanaged[Stdcall]<IntPtr, uint, IntPtr>)D3D9.Method(NativePointer, 15);
            return call(NativePointer, (uint)adapter);
        }
    }

    public class IDirect3D9Ex : IDirect3D9
    {
        public IDirect3D9Ex(IntPtr nativePtr) : base(nativePtr)
        {
        }

        /// <summary>Windowed devices only: no full-screen display mode is passed.</summary>
        public unsafe IDirect3DDevice9Ex CreateDeviceEx(int adapter, DeviceType deviceType, IntPtr focusWindow,
            CreateFlags behaviorFlags, PresentParameters presentationParameters)
        {
            IntPtr device;
            var call = (delegate* unmanaged[Stdcall]<IntPtr, uint, DeviceType, IntPtr, CreateFlags, PresentParameters*, void*, IntPtr*, int>)D3D9.Method(NativePointer, 20);
            new Result(call(NativePointer, (uint)adapter, deviceType, focusWindow, behaviorFlags, &presentationParameters, null, &device)).CheckError();
            return new IDirect3DDevice9Ex(device);
        }
    }

    public class IDirect3DDevice9Ex : ComObject
    {
        public IDirect3DDevice9Ex(IntPtr nativePtr) : base(nativePtr)
        {
        }

        /// <summary>
        /// A non-zero sharedHandle opens the texture shared under that handle; zero creates a new
        /// shared texture and returns its handle.
        /// </summary>
        public unsafe IDirect3DTexture9 CreateTexture(int width, int height, int levels, Usage usage, Format format,
            Pool pool, ref IntPtr sharedHandle)
        {
            IntPtr texture;
            IntPtr handle = sharedHandle;
            var call = (delegate* unmanaged[Stdcall]<IntPtr, uint, uint, uint, Usage, Format, Pool, IntPtr*, IntPtr*, int>)D3D9.Method(NativePointer, 23);
            new Result(call(NativePointer, (uint)width, (uint)height, (uint)levels, usage, format, pool, &texture, &handle)).CheckError();
            sharedHandle = handle;
            return new IDirect3DTexture9(texture);
        }
    }

    public class IDirect3DTexture9 : ComObject
    {
        public IDirect3DTexture9(IntPtr nativePtr) : base(nativePtr)
        {
        }

        public unsafe IDirect3DSurface9 GetSurfaceLevel(int level)
        {
            IntPtr surface;
            var call = (delegate* unmanaged[Stdcall]<IntPtr, uint, IntPtr*, int>)D3D9.Method(NativePointer, 18);
            new Result(call(NativePointer, (uint)level, &surface)).CheckError();
            return new IDirect3DSurface9(surface);
        }
    }

    public class IDirect3DSurface9 : ComObject
    {
        public IDirect3DSurface9(IntPtr nativePtr) : base(nativePtr)
        {
        }
    }

    /// <summary>
    /// Only the description, vendor id and device id are kept. Vortice's AdapterIdentifier also
    /// carries the driver name and version, device name, revision and device GUID, which this stub
    /// drops.
    /// </summary>
    public readonly record struct AdapterIdentifier(string Description, uint VendorId, uint DeviceId);

    /// <summary>D3DADAPTER_IDENTIFIER9.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct AdapterIdentifierNative
    {
        public fixed byte Driver[512];
        public fixed byte Description[512];
        public fixed byte DeviceName[32];
        public long DriverVersion;
        public uint VendorId;
        public uint DeviceId;
        public uint SubSysId;
        public uint Revision;
        public Guid DeviceIdentifier;
        public uint WhqlLevel;
    }

    /// <summary>D3DPRESENT_PARAMETERS.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PresentParameters
    {
        public int BackBufferWidth;
        public int BackBufferHeight;
        public Format BackBufferFormat;
        public int BackBufferCount;
        /// <summary>
        /// These fields are private here, so multisampling, the auto depth stencil, presentation
        /// flags and the full-screen refresh rate always stay zero. Vortice exposes them as members
        /// that can be set.
        /// </summary>
        private int _multiSampleType;
        private int _multiSampleQuality;
        public SwapEffect SwapEffect;
        public IntPtr DeviceWindowHandle;
        private int _windowed;
        private int _enableAutoDepthStencil;
        private Format _autoDepthStencilFormat;
        private int _flags;
        private int _fullScreenRefreshRateInHz;
        public PresentInterval PresentationInterval;

        public bool Windowed
        {
            readonly get => _windowed != 0;
            set => _windowed = value ? 1 : 0;
        }
    }

    /// <summary>
    /// Each enum below defines only the members shown. Vortice's enums list the other Direct3D 9
    /// values too, such as the reference device type or the managed pool.
    /// </summary>
    public enum DeviceType
    {
        Hardware = 1
    }

    [Flags]
    public enum CreateFlags
    {
        FpuPreserve = 0x2,
        Multithreaded = 0x4,
        HardwareVertexProcessing = 0x40
    }

    public enum SwapEffect
    {
        Discard = 1
    }

    public enum PresentInterval : uint
    {
        Default = 0
    }

    public enum Format
    {
        Unknown = 0,
        A8R8G8B8 = 21
    }

    [Flags]
    public enum Usage
    {
        RenderTarget = 0x1
    }

    public enum Pool
    {
        Default = 0
    }
}
