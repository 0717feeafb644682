using System.IO.Pipes;
using System.Web;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Web.Util;

using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.ErrorLib;
using Dazzle.BaseClassLibrary.LogDelivery;
using Dazzle.BaseClassLibrary.Logger;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using ProgressBox = Dazzle.BaseClassLibrary.UI.ProgressBox;

using Dazzle.Launcher.Properties;
using Dazzle.Launcher.Resources;
using Dazzle.BaseClassLibrary.Delivery;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Dazzle.Launcher
{
    internal static class AppReceiverDLL
    {
        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint ShowProgressNotification([MarshalAs(UnmanagedType.LPWStr)] string title,
                                                             [MarshalAs(UnmanagedType.LPWStr)] string text,
                                                             [MarshalAs(UnmanagedType.LPWStr)] string transactionId = "");
        
        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CloseProgressNotification(uint id, [MarshalAs(UnmanagedType.LPWStr)] string transactionId = "");
        
        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NotifyLaunchError([MarshalAs(UnmanagedType.LPWStr)] string transactionId,
                                                      [MarshalAs(UnmanagedType.LPWStr)] string errorMessage);

        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        internal static extern bool GetNetworkLocationForStore([MarshalAs(UnmanagedType.LPWStr)] string store, ref uint location);

        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        internal static extern uint ConnectivityCheck(bool connect);

        #region LaunchAppBox APIs

        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint ShowLaunchBox([MarshalAs(UnmanagedType.LPWStr)] string title,
                                                  [MarshalAs(UnmanagedType.LPWStr)] string text,
                                                  [MarshalAs(UnmanagedType.LPWStr)] string transactionId);

        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint UpdateLaunchBox(uint uID,
                                                    uint progressCount,
                                                    [MarshalAs(UnmanagedType.LPWStr)] string title,
                                                    [MarshalAs(UnmanagedType.LPWStr)] string text,
                                                    [MarshalAs(UnmanagedType.LPWStr)] string transactionId);

        #endregion
    }
}
