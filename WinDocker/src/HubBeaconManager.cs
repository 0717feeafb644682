/*
 * Tracks hubs in an observable list fed by Bluetooth advertisements and by manual entries in the
 * current user's registry, and registers each hub with DockerApi's dial server. The BeaconAdded
 * event filters proximity frames by UUID_STR and runs AddNewBeacon on a pool thread. Refresh walks
 * the library's beacon list and routes each beacon to UpdateBeacon, which refreshes a known entry
 * or adds a new one. A repeating timer queues removal of expired or unlisted disconnected entries.
 * Every touch of the list takes _syncRoot, and Start must run before scanning or expiry happens.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace WinDocker
{
    class HubBeaconManager
    {
        /// <summary>
        /// The packet provider feeds the library beacon manager; the constructor subscribes to the
        /// provider's WatcherStopped and the manager's BeaconAdded events.
        /// </summary>
        private readonly UniversalBeacon.Library.Net.WindowsBluetoothPacketProvider _provider;
        private readonly UniversalBeacon.Library.Core.Entities.BeaconManager _beaconManager;
        /// <summary>
        /// Guards each enumeration and change of _beaconList, which is reached from the timer
        /// thread, pool threads running AddNewBeacon and dispatcher callbacks.
        /// </summary>
        object _syncRoot;
        
        /// <summary>
        /// Exposed as BeaconList; TimerAction and AddNewBeacon change it on the dispatcher thread,
        /// while AddManualBeaconForRegistry adds on whatever thread calls it.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<HubBeacon> _beaconList;
        private System.Timers.Timer _timer;
        public System.Collections.ObjectModel.ObservableCollection<HubBeacon> BeaconList
        {
            get
            {
                return _beaconList;
            }
        }

        /// <summary>
        /// Seconds; sets the timer period (8 × 1000 = 8000 ms) and the minimum gap between RSSI
        /// updates in BeaconManagerOnBeaconPropertyChanged.
        /// </summary>
        static int STATUS_CHECK_INTERVAL = 8;
        /// <summary>
        /// Seconds since LastUpdateTime after which a disconnected Bluetooth entry is removed by
        /// TimerAction.
        /// </summary>
        static int EXPIRATION_TIME = 20;
        /// <summary>
        /// Each favorite is a subkey named by the hub's Bluetooth address, holding ip and
        /// friendlyName values.
        /// </summary>
        static string FAVORITE_KEY_PATH = @"Software\Obrotro\WorkspaceHub\Docker\Favorites";
        /// <summary>
        /// Each manual hub is a subkey holding friendlyName and ip values; TimerAction keeps a
        /// manual entry only while a subkey named by its address exists here.
        /// </summary>
        static string MANUAL_KEY_PATH = @"Software\Obrotro\WorkspaceHub\Docker\Manual";
        
        // defined docker campaign UUID. 
        static string UUID_STR = "43697472-6978-4875-3A29-6511BF3F3690";

        /// <summary>
        /// Builds the scanner and timer and wires the handlers but starts neither; Start does that.
        /// </summary>
        public HubBeaconManager()
        {
            _provider = new UniversalBeacon.Library.Net.WindowsBluetoothPacketProvider();
            _beaconManager = new UniversalBeacon.Library.Core.Entities.BeaconManager(_provider);
            _beaconList = new System.Collections.ObjectModel.ObservableCollection<HubBeacon>();

            _provider.WatcherStopped += WatcherOnStopped;
            _beaconManager.BeaconAdded += BeaconManagerOnBeaconAdded;
            _timer = new System.Timers.Timer(STATUS_CHECK_INTERVAL * 1000);
            _timer.AutoReset = true;
            _timer.Elapsed += TimerAction;
            _syncRoot = new object();
        }

        /// <summary>
        /// Matches on IPV4Addr, so a Bluetooth-discovered entry with the same IP also keeps a
        /// manual entry from being added.
        /// </summary>
        private bool ManualBeaconExist(String ip)
        {
            foreach (var b in _beaconList)
            {
                if (b.IPV4Addr == ip)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds one disconnected entry per manual registry subkey whose ip is not already listed.
        /// An exception stops the loop, keeps the entries added so far and is only traced.
        /// </summary>
        public void AddManualBeaconForRegistry()
        {
            try
            {
                using (RegistryKey manKeys = Registry.CurrentUser.OpenSubKey(MANUAL_KEY_PATH, false))
                {
                    if (manKeys != null)
                    {
                        string[] manHubs = manKeys.GetSubKeyNames();
                        foreach (string subHub in manHubs)
                        {
                            RegistryKey manh = manKeys.OpenSubKey(subHub);
                            string friendlyName = (string)(manh.GetValue("friendlyName", null));
                            string hubip = (string)(manh.GetValue("ip", null));
                            manh.Close();
                            if (!ManualBeaconExist(hubip))
                            {
                                var item = new HubBeacon(friendlyName, hubip, false, HubBeaconStatus.StatusDisconnected);
                                item.BlueToothAddress = item.IPV4Addr;
                                item.RSSI = 0;
                                item.IsFavorite = IsFavorite(item);
                                // The entry is listed only after the dial server accepts it; on
                                // refusal it is skipped without a trace.
                                if (DockerApi.AddNewDialServer(item.IPV4Addr, item.BlueToothAddress))
                                {
                                    lock (_syncRoot)
                                    {
                                        _beaconList.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                System.Diagnostics.Trace.WriteLine("Unexpected error happens when trying to read manual Hub");
            }
        }
        /// <summary>
        /// True when a subkey named by the address exists under the manual path; for manual entries
        /// that address is the IP.
        /// </summary>
        private static bool ManualBeaconInRegistry(string address)
        {
            using (RegistryKey manh = Registry.CurrentUser.OpenSubKey(MANUAL_KEY_PATH + "\\" + address))
            {
                return manh != null;
            }
        }
        /// <summary>
        /// Runs on a timer pool thread every 8 s. An entry is removed only while
        /// StatusDisconnected, and only if its 17-character Bluetooth address was last updated over
        /// 20 s ago or its shorter manual address has no registry subkey left. Example:
        /// LastUpdateTime at 100 s and now at 121 s gives 21 &gt; 20, so it goes.
        /// </summary>
        private void TimerAction(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (_syncRoot)
            {
                // remove unavailable beacon after certain expiration time (need remove from both mbeaconList and dialserver service)
                foreach (var b in _beaconList)
                {
                    if ((((System.DateTimeOffset.Now - b.LastUpdateTime).TotalSeconds > EXPIRATION_TIME && b.BlueToothAddress.Length == 17) ||
                        (b.BlueToothAddress.Length < 17 && !ManualBeaconInRegistry(b.BlueToothAddress))) && 
                        b.Status == HubBeaconStatus.StatusDisconnected)
                    {
                        // Removal is queued to the UI thread, because changing the collection
                        // inside this foreach would break the enumeration. BeginInvoke does not
                        // wait, so the outer lock is released before the queued action takes it
                        // again.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {

                                lock (_syncRoot)
                                {
                                    _beaconList.Remove(b);
                                }
                                // The dial-server registration is dropped after the entry leaves
                                // the list, outside the lock.
                                DockerApi.DeleteDialServer(b.BlueToothAddress);

                            }), null);
                    }
                }
            }
        }
        /// <summary>
        /// Begins Bluetooth scanning and the periodic expiry check; Stop halts both.
        /// </summary>
        public void Start()
        {
            _beaconManager.Start();
            _timer.Start();
        }

        public void Stop()
        {
            _beaconManager.Stop();
            _timer.Stop();
        }

        /// <summary>
        /// Logs each new beacon and continues only when its first frame is a proximity frame
        /// carrying UUID_STR. Awaiting Task.Run moves AddNewBeacon, with its DockerApi calls and
        /// blocking Dispatcher.Invoke, off the thread that raised the event.
        /// </summary>
        private async void BeaconManagerOnBeaconAdded(object sender, UniversalBeacon.Library.Core.Entities.Beacon beacon)
        {
            System.Diagnostics.Trace.WriteLine("\nBeacon: " + beacon.BluetoothAddressAsString);
            System.Diagnostics.Trace.WriteLine("Type: " + beacon.BeaconType);
            System.Diagnostics.Trace.WriteLine("Last Update: " + beacon.Timestamp);
            System.Diagnostics.Trace.WriteLine("RSSI: " + beacon.Rssi);
            if (beacon.BeaconFrames.Any() && beacon.BeaconFrames[0] is UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame proximityBeaconFrame &&
                UUID_STR.Equals(proximityBeaconFrame.UuidAsString))
            {
                System.Diagnostics.Trace.WriteLine("Proximity Beacon Frame (iBeacon compatible) Possible Hub beacon?");
                System.Diagnostics.Trace.WriteLine("Uuid: " + proximityBeaconFrame.UuidAsString);
                System.Diagnostics.Trace.WriteLine("Major: " + proximityBeaconFrame.MajorAsString);
                System.Diagnostics.Trace.WriteLine("Major: " + proximityBeaconFrame.MinorAsString);
                await System.Threading.Tasks.Task.Run(() => AddNewBeacon(beacon));
            }
        }


        
        /// <summary>
        /// Starts the watcher again when it is not in the Started state, as after WatcherOnStopped
        /// stopped the manager, then hands each library beacon to UpdateBeacon.
        /// </summary>
        public void Refresh()
        {                                    
            if ((_beaconManager != null) && (_provider != null))
            {
                // we need working on stop and restart the watcher
                if (_provider.WatcherStatus != UniversalBeacon.Library.Core.Interop.BLEAdvertisementWatcherStatusCodes.Started)
                {
                    _beaconManager.Start();
                }

                // ToList copies the library's beacons, so the loop runs over a snapshot.
                var browsableBeaconList = _beaconManager.BluetoothBeacons.ToList();
                foreach (UniversalBeacon.Library.Core.Entities.Beacon beacon in browsableBeaconList)
                {
                    UpdateBeacon(beacon);
                }
            }
        }
      
        
        /// <summary>
        /// For a listed address, rebuilds the IP from the frame, re-registers it, refreshes the
        /// friendly name and pushes both to the entry. For an unlisted address, adds the beacon
        /// only when its first frame is a proximity frame with UUID_STR seen within the last 40 s.
        /// The listed path makes its DockerApi calls while holding _syncRoot.
        /// </summary>
        private void UpdateBeacon(UniversalBeacon.Library.Core.Entities.Beacon beacon)
        {
            lock (_syncRoot)
            {
                foreach (HubBeacon b in _beaconList)
                {
                    if (b.BlueToothAddress == beacon.BluetoothAddressAsString)
                    {


                        // update hub beacon
                        String ip = string.Format("{0}.{1}.{2}.{3}",
                                                     ((beacon.BeaconFrames[0] as UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame).Major >> 8).ToString(),
                                                     ((beacon.BeaconFrames[0] as UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame).Major & 0x00FF).ToString(),
                                                     ((beacon.BeaconFrames[0] as UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame).Minor >> 8).ToString(),
                                                     ((beacon.BeaconFrames[0] as UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame).Minor & 0x00FF).ToString());
                        if (DockerApi.UpdateDialServer(ip, b.BlueToothAddress))
                        {
                            // get friendly name
                            IntPtr name = Marshal.AllocHGlobal(500);
                            // Two-pass name read into unmanaged memory: a 500-byte buffer first. A
                            // positive result resizes the buffer to that many bytes and reads
                            // again, a negative result means failure, and zero keeps the 500-byte
                            // buffer as read.
                            int actualsize = DockerApi.GetFriendlyName(b.BlueToothAddress, name, 500);
                            if (actualsize > 0)
                            {
                                // ReAllocHGlobal can move the block, so the returned pointer
                                // replaces name.
                                name = Marshal.ReAllocHGlobal(name, (IntPtr)(actualsize));
                                actualsize = DockerApi.GetFriendlyName(b.BlueToothAddress, name, (uint)actualsize);
                            }
                            // On failure the buffer is freed and the dial-server registration just
                            // updated is deleted; the list entry itself stays.
                            if (actualsize < 0)
                            {
                                System.Diagnostics.Trace.WriteLine("One hub cannot be added because its friendlyname is not available");
                                Marshal.FreeHGlobal(name);
                                DockerApi.DeleteDialServer(b.BlueToothAddress);
                                return;
                            }

                            // Reads ANSI bytes up to the first null byte; the buffer is freed
                            // right after.
                            string friendlyName = Marshal.PtrToStringAnsi(name);
                            Marshal.FreeHGlobal(name);
                           
                            // BeginInvoke queues the property changes on the UI thread without
                            // waiting; the lock covers only the queuing, not the assignment.
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                                new Action(() =>
                                {
                                    b.FriendlyName = friendlyName;
                                    b.IPV4Addr = ip;
                                }));

                        }
                        // Any address match ends here, updated or not, so the new-beacon path
                        // below never sees a listed beacon.
                        return;
                    }
                }
            }

            // not seen before add to list if it is a registered Hub
            if (beacon.BeaconFrames.Any() && beacon.BeaconFrames[0] is UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame)
            {
                // Example: a timestamp 45 s old fails the 40 s test and the beacon is ignored.
                // AddNewBeacon runs after the lock above is released and takes it itself.
                if ((((System.DateTimeOffset.Now - beacon.Timestamp).TotalSeconds <= 40)) &&
                    UUID_STR.Equals(((UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame)beacon.BeaconFrames[0]).UuidAsString)) {
                    // is is a harcoded guid for Docker
                    AddNewBeacon(beacon);
                }
            }
        }

        /// <summary>
        /// Builds an entry from a library beacon and lists it only after a duplicate check,
        /// dial-server registration and a successful friendly-name read. Both callers have already
        /// checked that the first frame is a ProximityBeaconFrame, which the IP derivation relies
        /// on. A null beacon does nothing.
        /// </summary>
        private void AddNewBeacon(UniversalBeacon.Library.Core.Entities.Beacon beacon)
        {
            if (beacon != null)
            {
                HubBeacon item = new HubBeacon();
                item.LastUpdateTime = beacon.Timestamp;
                item.RSSI = beacon.Rssi;
                item.Status = HubBeaconStatus.StatusDisconnected;

                // calculate IP for each 
                item.IPV4Addr = String.Format("{0}.{1}.{2}.{3}",
                                                    ((beacon.BeaconFrames[0] as UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame).Major >> 8).ToString(),
                                                    ((beacon.BeaconFrames[0] as UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame).Major & 0x00FF).ToString(),
                                                    ((beacon.BeaconFrames[0] as UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame).Minor >> 8).ToString(),
                                                    ((beacon.BeaconFrames[0] as UniversalBeacon.Library.Core.Entities.ProximityBeaconFrame).Minor & 0x00FF).ToString());
                // This address string is the key for duplicate checks, registry favorites and
                // dial-server calls.
                item.BlueToothAddress = beacon.BluetoothAddressAsString;
                item.IsFavorite = IsFavorite(item);
                
                // purple hubs getting stuck in a perpetual processing state
                // doulbe check Hub device still is not in the list 
                lock (_syncRoot)
                {
                    foreach (HubBeacon b in _beaconList)
                    {
                        if (b.BlueToothAddress == item.BlueToothAddress)
                        {
                            System.Diagnostics.Trace.WriteLine(System.String.Format(
                                "Already found one hub device existed. Mac address: {0}, FriendlyName: {1}", b.BlueToothAddress, b.FriendlyName));
                            return;
                        }
                    }
                }

                // If the dial server rejects the hub, nothing is listed and no handler is
                // attached.
                if (DockerApi.AddNewDialServer(item.IPV4Addr, item.BlueToothAddress))
                {
                    // get friendlyname 
                    IntPtr name = Marshal.AllocHGlobal(500);
                    // Same two-pass name read as in UpdateBeacon.
                    int actualsize = DockerApi.GetFriendlyName(item.BlueToothAddress, name, 500);
                    if (actualsize > 0)
                    {
                        name = Marshal.ReAllocHGlobal(name, (IntPtr)(actualsize));
                        actualsize = DockerApi.GetFriendlyName(item.BlueToothAddress, name, (uint)actualsize);
                    }
                    if (actualsize < 0)
                    {
                        System.Diagnostics.Trace.WriteLine("One hub cannot be added because its friendlyname is not available");
                        Marshal.FreeHGlobal(name);
                        // Undoes the registration so a hub without a name never reaches the list.
                        DockerApi.DeleteDialServer(item.BlueToothAddress);
                        return;
                    }

                    string friendlyName = Marshal.PtrToStringAnsi(name);
                    Marshal.FreeHGlobal(name);


                    item.FriendlyName = friendlyName;

                    // update item list in UI thread
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Invoke blocks this thread until the UI thread runs the add. _syncRoot is
                        // not held across that wait, which would deadlock against a queued
                        // TimerAction removal waiting for the same lock.
                        lock (_syncRoot)
                        {
                            // a refresh and the added event may both have passed the check above for the same hub
                            if (!_beaconList.Any(b => b.BlueToothAddress == item.BlueToothAddress))
                                _beaconList.Add(item);
                        }

                    }));

                    // RSSI and timestamp changes on the library beacon reach the list entry
                    // through this handler.
                    beacon.PropertyChanged += BeaconManagerOnBeaconPropertyChanged;

                    if (item.IsFavorite)
                    {
                        // Rewrites the stored ip and name of an existing favorite with the values
                        // just read.
                        UpdateRegistryFavoriteInfo(item);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("Cannot add one hubdevice");
                }
            }
        }

        /// <summary>
        /// Overwrites ip and friendlyName in an existing favorite subkey, which is opened writable
        /// and never created. A null or non-favorite beacon, a missing subkey or an exception all
        /// end in a failure trace; only a successful write returns without one.
        /// </summary>
        public void UpdateRegistryFavoriteInfo(HubBeacon beacon)
        {
            if (beacon != null && beacon.IsFavorite)
            {
                try
                {
                    using (RegistryKey keyLoc = Registry.CurrentUser.OpenSubKey(FAVORITE_KEY_PATH + "\\" + beacon.BlueToothAddress, true))
                    {
                        if (keyLoc != null)
                        {
                            keyLoc.SetValue("ip", beacon.IPV4Addr);
                            keyLoc.SetValue("friendlyName", beacon.FriendlyName);
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    System.Diagnostics.Trace.WriteLine("Failed to update favorite hub information");
                    return;
                }
            }
            System.Diagnostics.Trace.WriteLine("Failed to update favorite hub information");
        }

        /// <summary>
        /// Returns true at once if the listed entry with this address is already a favorite, and
        /// false if no listed entry has the address. Otherwise it writes the favorite subkey and
        /// sets IsFavorite on the argument rather than on the listed entry.
        /// </summary>
        public bool AddFavorite(HubBeacon beacon)
        {
            if (beacon != null)
            {
                bool found = false;
               lock (_syncRoot)
               {
                    foreach (var b in _beaconList)
                    {
                        if (b.BlueToothAddress == beacon.BlueToothAddress && b.IsFavorite == true)
                        {
                            System.Diagnostics.Trace.WriteLine("Hub already favorite!");
                            return true;
                        }
                        if (b.BlueToothAddress == beacon.BlueToothAddress)
                        {
                            found = true;
                            break;
                        }
                    }
                 }
                if (found == false)
                {
                    System.Diagnostics.Trace.WriteLine("Cannot find the Hub!");
                    return false;
                }


                try
                {
                    // CreateSubKey opens the key writable if it exists and creates it otherwise,
                    // so a repeat call is harmless.
                    using (RegistryKey favorites = Registry.CurrentUser.CreateSubKey(FAVORITE_KEY_PATH, true))
                    {
                        if (favorites != null)
                        {
                            using (RegistryKey fa = favorites.CreateSubKey(beacon.BlueToothAddress, true))
                            {
                                if (fa != null)
                                {
                                    fa.SetValue("ip", beacon.IPV4Addr);
                                    fa.SetValue("friendlyName", beacon.FriendlyName);
                                    beacon.IsFavorite = true;
                                    return true;
                                }
                            }
                        }
                        // Reached when either key could not be created.
                        return false;                        
                    }
                }
                catch (Exception)
                {
                    System.Diagnostics.Trace.WriteLine("Unexpected error happens when trying to add favorite Hub");
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// A hub counts as a favorite exactly when its subkey exists. Registry exceptions and a
        /// null beacon give false, and the IsFavorite property is neither read nor set.
        /// </summary>
        public bool IsFavorite(HubBeacon beacon)
        {
            if (beacon != null)
            {
                try
                {
                    using (RegistryKey favorites = Registry.CurrentUser.OpenSubKey(FAVORITE_KEY_PATH + "\\" + beacon.BlueToothAddress, false))
                    {
                        if (favorites != null)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }
        /// <summary>
        /// A beacon not flagged as favorite counts as deleted without touching the registry.
        /// DeleteSubKey is told not to throw on a missing subkey, and the flag is cleared even when
        /// the favorites key is absent. An exception returns false and leaves the flag unchanged.
        /// </summary>
        public bool DeleteFavorite(HubBeacon beacon)
        {
             if (beacon != null)
            {
                if (beacon.IsFavorite == false)
                    return true;
                try
                {
                    using (RegistryKey favorites = Registry.CurrentUser.OpenSubKey(FAVORITE_KEY_PATH, true))
                    {
                        if (favorites != null)
                        {
                            // Delete Subkey if favorite hub list changes.. 
                            favorites.DeleteSubKey(beacon.BlueToothAddress, false);
                        }
                        beacon.IsFavorite = false;
                        return true;
                    }
                  
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Throttles RSSI updates: the first entry with the sender's address changes only when the
        /// new timestamp is more than 8 s past its LastUpdateTime. Example: with LastUpdateTime at
        /// 100 s, an update at 105 s is dropped and one at 109 s is applied. Expiry reads the same
        /// LastUpdateTime, so it can lag the real last advertisement by up to 8 s.
        /// </summary>
        private void BeaconManagerOnBeaconPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            lock (_syncRoot)
            {
                foreach (HubBeacon b in _beaconList)
                {
                    if (b.BlueToothAddress == ((UniversalBeacon.Library.Core.Entities.Beacon)(sender)).BluetoothAddressAsString)
                    {
                        // RSSI update could very frequent and power consumption. Do not need to update RSSI that often.
                        // only update it when the interval is larger than the status check interval.
                        if (((UniversalBeacon.Library.Core.Entities.Beacon)(sender)).Timestamp.Subtract(b.LastUpdateTime).TotalSeconds > STATUS_CHECK_INTERVAL)
                        {
                            b.RSSI = ((UniversalBeacon.Library.Core.Entities.Beacon)(sender)).Rssi;
                            b.LastUpdateTime = ((UniversalBeacon.Library.Core.Entities.Beacon)(sender)).Timestamp;
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Traces why the Bluetooth watcher stopped and stops the beacon manager; Refresh starts it
        /// again later. A null error does nothing, and a code not listed throws before Stop is
        /// reached.
        /// </summary>
        private void WatcherOnStopped(object sender, UniversalBeacon.Library.Core.Interop.BTError btError)
        {
            string statement = null;
            if (btError != null)
            {
                switch (btError.BluetoothErrorCode)
                {
                    case UniversalBeacon.Library.Core.Interop.BTError.BluetoothError.Success:
                        statement = "WatchingSuccessfullyStopped";
                        break;
                    case UniversalBeacon.Library.Core.Interop.BTError.BluetoothError.RadioNotAvailable:
                        statement = "ErrorNoRadioAvailable";
                        break;
                    case UniversalBeacon.Library.Core.Interop.BTError.BluetoothError.ResourceInUse:
                        statement = "ErrorResourceInUse";
                        break;
                    case UniversalBeacon.Library.Core.Interop.BTError.BluetoothError.DeviceNotConnected:
                        statement = "ErrorDeviceNotConnected";
                        break;
                    case UniversalBeacon.Library.Core.Interop.BTError.BluetoothError.DisabledByPolicy:
                        statement = "ErrorDisabledByPolicy";
                        break;
                    case UniversalBeacon.Library.Core.Interop.BTError.BluetoothError.NotSupported:
                        statement = "ErrorNotSupported";
                        break;
                    case UniversalBeacon.Library.Core.Interop.BTError.BluetoothError.OtherError:
                        statement = "ErrorOtherError";
                        break;
                    case UniversalBeacon.Library.Core.Interop.BTError.BluetoothError.DisabledByUser:
                        statement = "ErrorDisabledByUser";
                        break;
                    case UniversalBeacon.Library.Core.Interop.BTError.BluetoothError.ConsentRequired:
                        statement = "ErrorConsentRequired";
                        break;
                    case UniversalBeacon.Library.Core.Interop.BTError.BluetoothError.TransportNotSupported:
                        statement = "ErrorTransportNotSupported";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                System.Diagnostics.Trace.WriteLine(string.Format("Bluetooth stops watching due to {0}", statement));
                _beaconManager.Stop();
            }            
        }
    }
}
