// Stand-in for UniversalBeacon.Library (not served by any registry) and the Bluetooth radio behind it:
// a plain stand-in with only the members HubBeaconManager calls. There is no radio here: the watcher never
// starts and no beacon is ever seen.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UniversalBeacon.Library.Core.Interop;

namespace UniversalBeacon.Library.Core.Interop
{
	public enum BLEAdvertisementWatcherStatusCodes
	{
		Created,
		Started,
		Stopping,
		Stopped,
		Aborted
	}

	public class BTError
	{
		public enum BluetoothError
		{
			Success,
			RadioNotAvailable,
			ResourceInUse,
			DeviceNotConnected,
			OtherError,
			DisabledByPolicy,
			NotSupported,
			DisabledByUser,
			ConsentRequired,
			TransportNotSupported
		}

		public BTError(BluetoothError code)
		{
			BluetoothErrorCode = code;
		}

		public BluetoothError BluetoothErrorCode { get; }
	}
}

namespace UniversalBeacon.Library.Core.Entities
{
	public abstract class BeaconFrameBase
	{
	}

	public class ProximityBeaconFrame : BeaconFrameBase
	{
		public string UuidAsString { get; set; }
		public ushort Major { get; set; }
		public ushort Minor { get; set; }
		public string MajorAsString { get { return Major.ToString(); } }
		public string MinorAsString { get { return Minor.ToString(); } }
	}

	/// <summary>
	/// Setting these properties never raises PropertyChanged in this stub, unlike the library's
	/// Beacon, which raises it when a value changes.
	/// </summary>
	public class Beacon : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public string BluetoothAddressAsString { get; set; }
		public string BeaconType { get; set; }
		public DateTimeOffset Timestamp { get; set; }
		public short Rssi { get; set; }
		public ObservableCollection<BeaconFrameBase> BeaconFrames { get; } = new ObservableCollection<BeaconFrameBase>();
	}

	public class BeaconManager
	{
		readonly Net.WindowsBluetoothPacketProvider provider;

		public BeaconManager(Net.WindowsBluetoothPacketProvider provider)
		{
			this.provider = provider;
		}

		public event EventHandler<Beacon> BeaconAdded;

		public ObservableCollection<Beacon> BluetoothBeacons { get; } = new ObservableCollection<Beacon>();

		public void Start()
		{
			provider.Start();
		}

		public void Stop()
		{
			provider.Stop();
		}
	}
}

namespace UniversalBeacon.Library.Net
{
	public class WindowsBluetoothPacketProvider
	{
		public event EventHandler<BTError> WatcherStopped;

		public BLEAdvertisementWatcherStatusCodes WatcherStatus { get; private set; } = BLEAdvertisementWatcherStatusCodes.Created;

		// No radio: the watcher stops at once, reporting so.
		internal void Start()
		{
			WatcherStatus = BLEAdvertisementWatcherStatusCodes.Aborted;
			WatcherStopped?.Invoke(this, new BTError(BTError.BluetoothError.RadioNotAvailable));
		}

		internal void Stop()
		{
			// The status goes straight to Stopped and WatcherStopped is not raised, unlike the
			// Windows advertisement watcher the library wraps, which passes through Stopping and
			// reports its stop by event.
			WatcherStatus = BLEAdvertisementWatcherStatusCodes.Stopped;
		}
	}
}
