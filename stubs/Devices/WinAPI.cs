// Stand-in for DirectX.Capture's WinAPI: the Win32 WM_DEVICECHANGE value and DEV_BROADCAST_HDR layout.
using System.Runtime.InteropServices;

namespace DirectX.Capture
{
    /// <summary>Win32 values for device-change messages.</summary>
    public static class WinAPI
    {
        /// <summary>The WM_DEVICECHANGE message.</summary>
        public const int WM_DEVICECHANGE = 0x0219;

        /// <summary>DEV_BROADCAST_HDR device types.</summary>
        public enum DeviceType
        {
            /// <summary>DBT_DEVTYP_DEVICEINTERFACE.</summary>
            BroadcastTypeDeviceInterFace = 5
        }

        /// <summary>DEV_BROADCAST_HDR: three 32-bit fields.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BroadcastHeader
        {
            /// <summary>dbch_size.</summary>
            public int Size;
            /// <summary>dbch_devicetype.</summary>
            public DeviceType Type;
            /// <summary>dbch_reserved.</summary>
            public int Reserved;
        }
    }
}
