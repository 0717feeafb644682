/*
 * P/Invoke declarations for a native library that manages DIAL servers keyed by MAC address,
 * display connections in mirror or extend mode, and hub friendly names. All entry points use
 * cdecl, and strings are passed as ANSI. Status changes come back through a single registered
 * callback.
 */
using System;
using System.Runtime.InteropServices;

namespace WinDocker
{
    /// <summary>
    /// The casting engine's library: DIAL servers for the hubs, display connections (mirror or extend) and their status.
    /// </summary>
    public static class DockerApi
    {
        /// <summary>
        /// Resolved by the usual native library search when the first entry point is called.
        /// </summary>
        private const string DockerDll = "DockerApi.dll";

        /// <summary>
        /// Passed as an int: Mirror is 0 and Extend is 1.
        /// </summary>
        public enum DisplayOutputMode
        {
            Mirror,
            Extend
        }

        /// <summary>
        /// The delegate passed to SetStatusChangeNotify must be kept referenced for as long as it
        /// is registered. Otherwise the garbage collector may collect it while native code still
        /// calls it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate void StatusChangeCallback(string pMacAddr, HubBeaconStatus status, CastingError error);

        /// <summary>
        /// One callback reports status for every hub, identified by the MAC address.
        /// </summary>
        [DllImport(DockerDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetStatusChangeNotify(StatusChangeCallback callback);

        [DllImport(DockerDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern CastingError StartDisplayConnection(string macAddr, DisplayOutputMode outputMode);

        [DllImport(DockerDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern void StopDisplayConnection(string macAddr);

        [DllImport(DockerDll, CallingConvention = CallingConvention.Cdecl)]
        public static extern void StopAllDisplayConnections();

        /// <summary>
        /// The one-byte I1 marshalling matches a native bool return rather than a four-byte BOOL.
        /// </summary>
        [DllImport(DockerDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool AddNewDialServer(string ipAddr, string macAddr);

        [DllImport(DockerDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool UpdateDialServer(string ipAddr, string macAddr);

        [DllImport(DockerDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool DeleteDialServer(string macAddr);

        // Copies the hub's friendly name (ANSI) into name; answers the size it needs, negative when there is none.
        [DllImport(DockerDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int GetFriendlyName(string macAddr, IntPtr name, uint size);
    }
}
