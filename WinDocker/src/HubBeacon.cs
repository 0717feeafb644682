/*
 * A hub's state as a bindable object. Each setter goes through Set, which raises PropertyChanged
 * only when the value actually changes. The RSSI setter also raises a change for the derived
 * RSSIStrength when a new reading moves it into another band.
 */
using System;
using System.ComponentModel;

namespace WinDocker
{
    /// <summary>
    /// A workspace hub, found from its BLE beacon or added by hand; the live lists follow its property changes.
    /// </summary>
    public class HubBeacon : INotifyPropertyChanged
    {
        private string _friendlyName;
        private string _ipv4Addr;
        private string _blueToothAddress;
        private short _rssi;
        private HubBeaconStatus _status;
        private bool _isFavorite;
        /// <summary>
        /// Set at creation and changed only through its setter.
        /// </summary>
        private DateTimeOffset _lastUpdateTime = DateTimeOffset.Now;

        public event PropertyChangedEventHandler PropertyChanged;

        public HubBeacon()
        {
        }

        /// <summary>
        /// Fields are assigned directly, so no change events are raised; RSSI stays 0, which counts
        /// as High.
        /// </summary>
        public HubBeacon(string friendlyName, string ipv4Addr, bool isFavorite, HubBeaconStatus status)
        {
            _friendlyName = friendlyName;
            _ipv4Addr = ipv4Addr;
            _isFavorite = isFavorite;
            _status = status;
        }

        /// <summary>
        /// Compares with object.Equals, so assigning an equal value raises nothing.
        /// </summary>
        private void Set<T>(ref T field, T value, string name)
        {
            if (!Equals(field, value))
            {
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        public string FriendlyName { get { return _friendlyName; } set { Set(ref _friendlyName, value, nameof(FriendlyName)); } }
        public string IPV4Addr { get { return _ipv4Addr; } set { Set(ref _ipv4Addr, value, nameof(IPV4Addr)); } }
        public string BlueToothAddress { get { return _blueToothAddress; } set { Set(ref _blueToothAddress, value, nameof(BlueToothAddress)); } }
        public HubBeaconStatus Status { get { return _status; } set { Set(ref _status, value, nameof(Status)); } }
        public bool IsFavorite { get { return _isFavorite; } set { Set(ref _isFavorite, value, nameof(IsFavorite)); } }
        public DateTimeOffset LastUpdateTime { get { return _lastUpdateTime; } set { Set(ref _lastUpdateTime, value, nameof(LastUpdateTime)); } }

        public short RSSI
        {
            get { return _rssi; }
            set
            {
                // The band is captured before the change so that a move into another band can be
                // detected.
                var strength = RSSIStrength;
                Set(ref _rssi, value, nameof(RSSI));
                // Example: a reading going from -70 to -55 moves from Medium to High and raises
                // both names; going from -70 to -75 stays Medium and raises only RSSI.
                if (strength != RSSIStrength)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RSSIStrength)));
            }
        }

        // A hub added by hand has no signal reading (0): it counts as near.
        public SignalStrength RSSIStrength
        {
            // A reading of -60 or higher is High, -61 to -80 is Medium, and below -80 is Low.
            get { return _rssi >= -60 ? SignalStrength.High : _rssi >= -80 ? SignalStrength.Medium : SignalStrength.Low; }
        }
    }
}
