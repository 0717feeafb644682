/*
 * Launches one resource from a store given on the command line. Main checks the arguments,
 * connects to the store, finds the resource by its id and builds the launch details. Lease use is
 * allowed only when both the resource and the store allow it. ICARunner.Launch then runs the
 * launch through a LaunchMode that drives a progress UI. Main waits while a launch for that
 * resource is still pending, then turns the result into an exit code. AppReceiverDLL declares
 * native ReceiverShim.dll entry points for notifications, launch boxes and network checks.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Web;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Web.Util;

using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;

using Dazzle.Launcher.Properties;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.ResourceProvider;
using Dazzle.Model;

namespace Dazzle.Launcher
{
    internal static class AppReceiverDLL
    {
        /// <summary>
        /// Strings go to native code as UTF-16 wide strings, and transactionId is an empty string
        /// when the caller leaves it out.
        /// </summary>
        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint ShowProgressNotification([MarshalAs(UnmanagedType.LPWStr)] string title,
                                                             [MarshalAs(UnmanagedType.LPWStr)] string text,
                                                             [MarshalAs(UnmanagedType.LPWStr)] string transactionId = "");
        
        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void CloseProgressNotification(uint id, [MarshalAs(UnmanagedType.LPWStr)] string transactionId = "");
        
        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern void NotifyLaunchError([MarshalAs(UnmanagedType.LPWStr)] string transactionId,
                                                      [MarshalAs(UnmanagedType.LPWStr)] string errorMessage);

        /// <summary>
        /// The native side fills location through the reference, and the bool comes back as a
        /// single byte.
        /// </summary>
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

    /// <summary>
    /// The launcher: DazzleLauncher.exe &lt;store URL&gt; &lt;resource id&gt; launches the store's resource.
    /// </summary>
    public static class Program
    {
        public enum ReconnectAction
        {
            None,
            Reconnect
        }

        public static int Main(string[] args)
        {
            // Exit codes: 2 for wrong usage, 1 for any store, resource or launch failure, 0 only
            // for a successful launch.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: DazzleLauncher.exe <store URL> <resource id>");
                return 2;
            }

            var store = new StoreProvider(args[0]);
            bool cloudOffline;
            try
            {
                // A failed connect does not stop the run: the launch goes on with cloudOffline set
                // and uses the store's saved resources, while the listed error types end with exit
                // code 1 and any other exception leaves Main.
                cloudOffline = !store.Connect();
            }
            catch (Exception e) when (e is CommsError || e is RetryException || e is System.Xml.XmlException || e is Newtonsoft.Json.JsonException)
            {
                Console.Error.WriteLine("The store {0} answered with an error: {1}", args[0], e.Message);
                return 1;
            }
            // Null resources means nothing was fetched and nothing was saved, so there is nothing
            // to look up.
            if (store.Resources == null)
            {
                Console.Error.WriteLine("The store {0} cannot be reached and has no saved resources.", args[0]);
                return 1;
            }

            // The id must match RID exactly, with the same case, and if two resources share an id
            // the first one wins.
            var resource = store.Resources.FirstOrDefault(r => r.RID == args[1]);
            if (resource == null)
            {
                Console.Error.WriteLine("The store {0} has no resource '{1}'.", args[0], args[1]);
                return 1;
            }

            // Lease support is the logical AND of both flags: for example, a resource that
            // supports leasing in a store with leasing turned off gets false.
            var clinfo = new CLInfo(resource.ResourceKey, resource.LaunchPreference,
                resource.LeaseSupported && store.Settings.ConnectionLeasingEnabled, resource.LeaseType, resource.LeaseVersion, resource.FriendlyName);
            var progress = new LaunchProgressUI();
            // Setting e.Cancel keeps the process alive after Ctrl+C, so the wait loop below sees
            // the flag, ends, and Main still returns an exit code.
            Console.CancelKeyPress += (sender, e) => { progress.Cancelled = true; e.Cancel = true; };

            // The resource id is passed for both id parameters, the global state is null, and each
            // run gets a new GUID as its transaction id.
            LaunchResult result = ICARunner.Launch(store, null, new LaunchMode(progress), resource.RID, resource.RID, resource.LaunchCommandLine,
                ReconnectAction.None, resource.IsPreLaunchResource, ICARunner.strJsonParam, Guid.NewGuid().ToString(), resource.VPrefer, clinfo, cloudOffline);
            Console.WriteLine("Launch of {0} ({1}): {2}", resource.FriendlyName, resource.RID, result);

            // A telemetry launch is scheduled: stay until it has fired and reported.
            while (LaunchHandler.IsPending(resource.RID) && !progress.Cancelled)
                System.Threading.Thread.Sleep(200);

            // Any result other than Success gives 1, even when the launch went ahead but the wait
            // was cancelled.
            return result == LaunchResult.Success ? 0 : 1;
        }
    }
}
