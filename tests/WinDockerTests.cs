/*
 * Tests hub bookkeeping kept in the current user's registry. Favourites go under Favorites, keyed
 * by Bluetooth address, and hubs added by hand go under Manual, keyed by IP. It also checks the
 * change notifications a HubBeacon raises.
 */
using System;
using Microsoft.Win32;
using WinDocker;
using Xunit;

namespace Dazzle.Tests
{
	// WinDocker's logic that runs without WPF (Mono).
	public class WinDockerTests
	{
		[Fact]
		public void FavouritesAreKeptInTheRegistry()
		{
			var manager = new HubBeaconManager();
			// A random byte in the address keeps a run from finding a favourite left by an earlier
			// run.
			string mac = "aa:bb:cc:" + Guid.NewGuid().ToString("N").Substring(0, 2) + ":00:01";
			var hub = new HubBeacon("Meeting room", "192.0.2.10", false, HubBeaconStatus.StatusDisconnected) { BlueToothAddress = mac };
			// AddFavorite accepts only a hub already in BeaconList. Afterwards, IsFavorite matches
			// a new hub by its address alone.
			Assert.False(manager.AddFavorite(hub));   // not listed yet

			manager.BeaconList.Add(hub);
			Assert.True(manager.AddFavorite(hub));
			Assert.True(hub.IsFavorite);
			Assert.True(manager.IsFavorite(new HubBeacon { BlueToothAddress = mac }));
			using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\WorkspaceHub\Docker\Favorites\" + mac))
				Assert.Equal(("192.0.2.10", "Meeting room"), ((string)key.GetValue("ip"), (string)key.GetValue("friendlyName")));

			Assert.True(manager.DeleteFavorite(hub));
			Assert.False(hub.IsFavorite);
			Assert.False(manager.IsFavorite(hub));
		}

		[Fact]
		public void AHubAddedByHandIsSavedWhereTheManagerReadsIt()
		{
			// The last octet is a random number from 1 to 254. Any key left for that address is
			// deleted first, so the first Save succeeds.
			string ip = "198.51.100." + new Random().Next(1, 255);
			Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\WorkspaceHub\Docker\Manual").DeleteSubKeyTree(ip, false);
			string message;
			Assert.True(ManageHubDialog.Save("Lobby hub", ip, out message));
			Assert.Equal(WinDocker.Properties.Resources.ManageHubAddSuccess, message);
			using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\WorkspaceHub\Docker\Manual\" + ip))
				Assert.Equal(("Lobby hub", ip), ((string)key.GetValue("friendlyName"), (string)key.GetValue("ip")));

			// A second save of the same IP is refused, as are a blank name, an address with three
			// parts and a host name.
			Assert.False(ManageHubDialog.Save("Lobby hub", ip, out message));
			Assert.Equal(WinDocker.Properties.Resources.ManageHubAddAlready, message);
			Assert.False(ManageHubDialog.Save(" ", "198.51.100.7", out message));
			Assert.Equal(WinDocker.Properties.Resources.ManageHubNullText, message);
			Assert.False(ManageHubDialog.Save("Hub", "198.51.100", out message));
			Assert.False(ManageHubDialog.Save("Hub", "hub.example.test", out message));
		}

		[Fact]
		public void ADiscoveredHubIsAvailable()
		{
			// The manager creates hubs as StatusDisconnected; the window lists StatusAvailable ones.
			var hub = new HubBeacon("Hub", "192.0.2.20", false, HubBeaconStatus.StatusDisconnected);
			Assert.Equal(HubBeaconStatus.StatusAvailable, hub.Status);
			var changed = new System.Collections.Generic.List<string>();
			hub.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
			// Setting RSSI also raises RSSIStrength, and -90 counts as Low.
			hub.RSSI = -90;
			hub.Status = HubBeaconStatus.StatusMirror;
			Assert.Equal(new[] { "RSSI", "RSSIStrength", "Status" }, changed);
			Assert.Equal(SignalStrength.Low, hub.RSSIStrength);
		}
	}
}
