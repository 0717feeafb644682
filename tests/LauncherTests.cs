/*
 * Runs whole launches against a local store server. StoreFixture writes an identity, lease
 * properties, a resource list and lease files to a temp folder, starts a server on a free loopback
 * port, and the tests connect a StoreProvider to it. Launches go through ICARunner with
 * RecordingMode, which passes each call to the real LaunchMode and logs which path was taken. That
 * lets a test assert both the result and the order of the paths. Telemetry launches run in the
 * background; tests wait for them through LaunchHandler.IsPending and read their timestamps from
 * the store's registry key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Launcher;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using StoreFront;
using Xunit;

namespace Dazzle.Tests
{
	/// <summary>A StoreFront stand-in on 127.0.0.1 serving a store of its own (unique ID and GUIDs) with the test resources.</summary>
	public abstract class StoreFixture : IDisposable
	{
		/// <summary>
		/// Fresh IDs and a fresh data folder per fixture keep the two fixtures, and repeated runs,
		/// from sharing registry keys, lease folders or saved data.
		/// </summary>
		public readonly string ID = "TestStore-" + Guid.NewGuid().ToString("N");
		public readonly string StoreGuid = Guid.NewGuid().ToString();
		public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "storefront-" + Guid.NewGuid().ToString("N"));
		public StoreFrontServer Server;

		protected StoreFixture(bool telemetry)
		{
			Directory.CreateDirectory(DataFolder);
			File.WriteAllText(Path.Combine(DataFolder, "identity.json"), "{\"ID\":\"" + ID + "\",\"StoreGuid\":\"" + StoreGuid +
				"\",\"UserGuid\":\"user\",\"UserName\":\"tester\",\"ServiceRecordId\":\"srid\",\"AdvancedWorkspaceResiliencyEnabled\":\"True\"}");
			// The telemetry flag is the only difference between the two fixtures. The 60-minute
			// minimum interval is what stops a second telemetry launch in the telemetry test. A
			// shadow delay of 0.01 minutes is 0.6 seconds.
			File.WriteAllText(Path.Combine(DataFolder, "leaseproperties.json"), "{\"properties\":{\"telemetryHeadlessLaunchEnabled\":" +
				(telemetry ? "true" : "false") + ",\"telemetryLaunchShadowDelayMins\":0.01,\"telemetryLaunchMinTimeIntervalMins\":60}}");
			// Resource keys decide the lease outcomes. k-leased has a lease file with an address,
			// k-broken has one without an address, and k-none and k-ica have no lease file.
			// T.IcaFails has an empty address, so its ICA attempt fails.
			File.WriteAllText(Path.Combine(DataFolder, "resources.xml"), "<Resources>" +
				Resource("T.Ica", "", "vda.test:1494") +
				Resource("T.IcaOnly", "<ResourceKey>k-ica</ResourceKey><LaunchPreference>IcaOnly</LaunchPreference>", "vda.test:1494") +
				Resource("T.LeaseOnly", "<ResourceKey>k-leased</ResourceKey><LaunchPreference>LeaseOnly</LaunchPreference>", "vda.test:1494") +
				Resource("T.IcaFallback", "<ResourceKey>k-leased</ResourceKey><LaunchPreference>IcaFallbackToLease</LaunchPreference>", "vda.test:1494") +
				Resource("T.IcaFallbackNoLease", "<ResourceKey>k-none</ResourceKey><LaunchPreference>IcaFallbackToLease</LaunchPreference>", "vda.test:1494") +
				Resource("T.IcaFails", "<ResourceKey>k-leased</ResourceKey><LaunchPreference>IcaFallbackToLease</LaunchPreference>", "") +
				Resource("T.LeaseFallback", "<ResourceKey>k-none</ResourceKey><LaunchPreference>LeaseFallbackToIca</LaunchPreference>", "vda.test:1494") +
				Resource("T.LeaseBroken", "<ResourceKey>k-broken</ResourceKey><LaunchPreference>LeaseFallbackToIca</LaunchPreference>", "vda.test:1494") +
				Resource("T.Retry", "<RetryAfterSeconds>1</RetryAfterSeconds>", "vda.test:1494") +
				Resource("T.Slow", "<RetryAfterSeconds>30</RetryAfterSeconds>", "vda.test:1494") +
				Resource("T.Unavailable2", "<UnavailableTimes>2</UnavailableTimes>", "vda.test:1494") +
				Resource("T.Unavailable", "<UnavailableTimes>1000</UnavailableTimes>", "vda.test:1494") +
				Resource("T.Prelaunch", "<IsPrelaunchResource>true</IsPrelaunchResource>", "vda.test:1494") + "</Resources>");

			// The path is the lease root, then the store GUID, then "user". This matches StoreGuid
			// and UserGuid in identity.json, so the launcher finds these files for this store.
			string leases = Path.Combine(ConfigUtils.GetConnectionLeaseRootFolder(), StoreGuid, "user");
			Directory.CreateDirectory(leases);
			File.WriteAllText(Path.Combine(leases, "k-leased.lease"), "Address=vda-lease.test:2598\n");
			File.WriteAllText(Path.Combine(leases, "k-broken.lease"), "Version=1\n");
			Server = Start(DataFolder);
		}

		public static StoreFrontServer Start(string dataFolder)
		{
			// Binding to port 0 makes the system pick a free loopback port. The listener is
			// stopped at once so the server can take that port. The method is public so a test can
			// start a second server over the same data folder.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return new StoreFrontServer(port, dataFolder);
		}

		static string Resource(string rid, string extra, string address)
		{
			return "<Resource><RID>" + rid + "</RID><FriendlyName>" + rid + "</FriendlyName><Description/><ServerState>Approved</ServerState>" +
				"<resourceType>Application</resourceType><SubscriptionResponseReason/><startmenupath/><RecommendedMode>Optional</RecommendedMode>" +
				"<showondesktop>False</showondesktop><showonstartmenu>True</showonstartmenu><LeaseSupported>True</LeaseSupported>" +
				"<Address>" + address + "</Address>" + extra + "</Resource>";
		}

		public StoreProvider Connect()
		{
			var store = new StoreProvider(Server.Url);
			Assert.True(store.Connect());
			return store;
		}

		public void Dispose()
		{
			Server.Dispose();
		}
	}

	public class PlainStoreFixture : StoreFixture
	{
		public PlainStoreFixture() : base(false) { }
	}

	public class TelemetryStoreFixture : StoreFixture
	{
		public TelemetryStoreFixture() : base(true) { }
	}

	/// <summary>The real launch mode, with the calls ICARunner makes on it written down.</summary>
	class RecordingMode : ILaunchMode
	{
		readonly LaunchMode mode;
		public readonly List<string> Calls = new List<string>();

		public RecordingMode(LaunchProgressUI progress)
		{
			mode = new LaunchMode(progress);
		}

		public LaunchResult LaunchViaICAFile(IProvider store, IGlobalState state, string resourceId, string obrotroId, string cmdline,
			Program.ReconnectAction icaReconnectAction, bool isRequestForPreLaunch, string strJsonLaunchParam, bool isVprefer,
			string transactionId, string resourceName, bool isIcaFileTobeSaved)
		{
			Calls.Add("ICA");
			return mode.LaunchViaICAFile(store, state, resourceId, obrotroId, cmdline, icaReconnectAction, isRequestForPreLaunch,
				strJsonLaunchParam, isVprefer, transactionId, resourceName, isIcaFileTobeSaved);
		}

		public LaunchResult LaunchViaConnectionLease(IProvider store, string obrotroId, Dictionary<string, string> clLaunchArgs)
		{
			// Lease calls that carry CL_TELEMETRY_LAUNCH are logged as Telemetry. This tells the
			// background telemetry launch apart from a fallback lease launch.
			Calls.Add(clLaunchArgs.ContainsKey("CL_TELEMETRY_LAUNCH") ? "Telemetry" : "Lease");
			return mode.LaunchViaConnectionLease(store, obrotroId, clLaunchArgs);
		}

		public LaunchResult CheckForMissingSoftware()
		{
			return mode.CheckForMissingSoftware();
		}
	}

	/// <summary>
	/// xUnit creates both fixtures once for the collection and runs the collection's tests one
	/// after another. This keeps the pending-launch checks and registry timestamps of different
	/// tests apart.
	/// </summary>
	[CollectionDefinition("Launcher")]
	public class LauncherCollection : ICollectionFixture<PlainStoreFixture>, ICollectionFixture<TelemetryStoreFixture> { }

	[Collection("Launcher")]
	public class LauncherTests
	{
		readonly PlainStoreFixture plain;
		readonly TelemetryStoreFixture telemetry;

		public LauncherTests(PlainStoreFixture plain, TelemetryStoreFixture telemetry)
		{
			this.plain = plain;
			this.telemetry = telemetry;
		}

		/// <summary>
		/// Lease support is passed on only when the resource supports leasing and the store's
		/// settings enable it. The second value joins the recorded paths in call order, so
		/// "ICA,Lease" means an ICA launch was tried first and a lease launch followed.
		/// </summary>
		static (LaunchResult, string) Launch(StoreProvider store, string rid, bool cloudOffline = false, LaunchProgressUI progress = null)
		{
			var resource = store.Resources.Find(r => r.RID == rid);
			var clinfo = new CLInfo(resource.ResourceKey, resource.LaunchPreference, resource.LeaseSupported && store.Settings.ConnectionLeasingEnabled,
				resource.LeaseType, resource.LeaseVersion, resource.FriendlyName);
			var mode = new RecordingMode(progress ?? new LaunchProgressUI());
			var result = ICARunner.Launch(store, null, mode, rid, rid, null, Program.ReconnectAction.None, resource.IsPreLaunchResource,
				"", Guid.NewGuid().ToString(), false, clinfo, cloudOffline);
			return (result, string.Join(",", mode.Calls));
		}

		[Fact]
		public void MainLaunchesAResourceOfTheStoreAndReportsAnUnknownOne()
		{
			// Main returns 0 after a launch, 1 for a resource the store does not list, and 2 when
			// given no arguments.
			Assert.Equal(0, Program.Main(new[] { plain.Server.Url, "T.Ica" }));
			Assert.Equal(1, Program.Main(new[] { plain.Server.Url, "T.NoSuchResource" }));
			Assert.Equal(2, Program.Main(new string[0]));

			// Cloud offline: the resource list saved last time, and the lease launch.
			var server = StoreFixture.Start(plain.DataFolder);
			// The second server has its own URL. One online launch comes first. With the server
			// gone, T.IcaFallback still succeeds through its lease, while T.Ica has no resource
			// key and returns 1.
			string url = server.Url;
			Assert.Equal(0, Program.Main(new[] { url, "T.IcaFallback" }));
			server.Dispose();
			Assert.Equal(0, Program.Main(new[] { url, "T.IcaFallback" }));
			Assert.Equal(1, Program.Main(new[] { url, "T.Ica" }));
		}

		[Fact]
		public void EachLaunchPreferenceTakesItsPath()
		{
			var store = plain.Connect();
			Assert.True(store.Settings.ConnectionLeasingEnabled);
			Assert.Equal((LaunchResult.Success, "ICA"), Launch(store, "T.Ica"));
			Assert.Equal((LaunchResult.Success, "ICA"), Launch(store, "T.IcaOnly"));
			// LeaseOnly uses only the lease. IcaFallbackToLease goes to the lease only when the
			// cloud is offline or the ICA launch fails.
			Assert.Equal((LaunchResult.Success, "Lease"), Launch(store, "T.LeaseOnly"));
			Assert.Equal((LaunchResult.Success, "Lease"), Launch(store, "T.IcaFallback", cloudOffline: true));
			Assert.Equal((LaunchResult.Success, "ICA"), Launch(store, "T.IcaFallback"));
			Assert.Equal((LaunchResult.Success, "ICA,Lease"), Launch(store, "T.IcaFails"));
			// LeaseFallbackToIca falls back to ICA both when there is no lease file (k-none) and
			// when the lease file has no address (k-broken). The plain store has telemetry off, so
			// nothing is left pending.
			Assert.Equal((LaunchResult.Success, "Lease,ICA"), Launch(store, "T.LeaseFallback"));
			Assert.False(LaunchHandler.IsPending("T.LeaseFallback"));
			Assert.Equal((LaunchResult.Success, "Lease,ICA"), Launch(store, "T.LeaseBroken"));

			// Once cancelled, the failed ICA launch starts no lease launch.
			Assert.Equal((LaunchResult.FailToConnect, "ICA,Lease"), Launch(store, "T.IcaFails", progress: new LaunchProgressUI { Cancelled = true }));
			// The lease launches above record their trigger time under the store's site key.
			Assert.NotNull(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + store.ID, "LastLeaseLaunchTriggeredTime", null));
		}

		[Fact]
		public void IcaFileIsFetchedWithRetries()
		{
			var store = plain.Connect();
			var progress = new LaunchProgressUI();
			string url;
			// The prelaunch flag is set only for T.Prelaunch, and each call gets its own overall
			// timeout.
			Func<string, TimeSpan, string> get = (rid, timeout) => ICARunner.GetICAFileRetryLoop(store, rid, progress, out url, rid == "T.Prelaunch", "", timeout, "tx");
			var watch = Stopwatch.StartNew();
			// T.Retry asks for a retry after 1 second, so the file arrives no sooner than that.
			Assert.Contains("Address=vda.test:1494", get("T.Retry", TimeSpan.FromMinutes(1)));
			Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(1));

			watch.Restart();
			// T.Unavailable2 answers unavailable twice before serving the file, and the test
			// expects that to take at least 4 seconds. With 1000 unavailable answers the loop ends
			// with ResourceUnavailable. A 30-second retry request that exceeds a 2-second timeout
			// ends as Timed out.
			Assert.Contains("InitialProgram=#T.Unavailable2", get("T.Unavailable2", TimeSpan.FromMinutes(1)));
			Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(4));
			Assert.Equal("ResourceUnavailable", Assert.Throws<CommsError>(() => get("T.Unavailable", TimeSpan.FromMinutes(1))).ErrorId);
			Assert.Equal("Timed out", Assert.Throws<CommsError>(() => get("T.Slow", TimeSpan.FromSeconds(2))).ErrorId);

			// A prelaunch file must carry HideStatusIndicator=1 and a StartIFDCD/EndIFDCD pair of
			// numbers.
			string prelaunch = get("T.Prelaunch", TimeSpan.FromMinutes(1));
			Assert.Contains("\nHideStatusIndicator=1\nInitialProgram=#T.Prelaunch", prelaunch);
			Assert.Matches("StartIFDCD=[0-9]+\\r?\\nEndIFDCD=[0-9]+", prelaunch);

			progress.Cancelled = true;
			Assert.Equal("Launch cancelled", Assert.Throws<CommsError>(() => get("T.Ica", TimeSpan.FromMinutes(1))).ErrorId);
		}

		static string LastTime(IProvider store, string name)
		{
			return (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + store.ID, name, null);
		}

		static void WaitForTelemetry(string rid)
		{
			var watch = Stopwatch.StartNew();
			// Polls every 100 ms for at most 30 seconds, then fails if the launch is still
			// pending.
			while (LaunchHandler.IsPending(rid) && watch.Elapsed < TimeSpan.FromSeconds(30))
				System.Threading.Thread.Sleep(100);
			Assert.False(LaunchHandler.IsPending(rid));
		}

		[Fact]
		public void TelemetryLaunchFollowsASuccessfulIcaLaunchWhenDue()
		{
			// Not when the store's lease properties do not allow it.
			Assert.Equal((LaunchResult.Success, "ICA"), Launch(plain.Connect(), "T.IcaFallback"));
			Assert.False(LaunchHandler.IsPending("T.IcaFallback"));

			var store = telemetry.Connect();
			// With telemetry allowed, a successful ICA launch of a resource with a usable lease
			// leaves a telemetry launch pending. When it ends, both the trigger time and the
			// success time are set.
			Assert.Equal((LaunchResult.Success, "ICA"), Launch(store, "T.IcaFallback"));
			Assert.True(LaunchHandler.IsPending("T.IcaFallback"));
			WaitForTelemetry("T.IcaFallback");
			Assert.NotNull(LastTime(store, "LastTelemetryLaunchTriggeredTime"));
			Assert.NotNull(LastTime(store, "LastSuccessfulTelemetryLaunchTime"));

			// Not again within the minimum interval.
			Launch(store, "T.IcaFallbackNoLease");
			Assert.False(LaunchHandler.IsPending("T.IcaFallbackNoLease"));

			// Once due again, a telemetry launch without a lease fails.
			using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Sites\" + store.ID, true))
				key.DeleteValue("LastTelemetryLaunchTriggeredTime");
			// With the trigger time deleted, a telemetry launch is due again. T.IcaFallbackNoLease
			// has key k-none, so its telemetry launch finds no lease and records a failure time.
			Launch(store, "T.IcaFallbackNoLease");
			WaitForTelemetry("T.IcaFallbackNoLease");
			Assert.NotNull(LastTime(store, "LastFailedTelemetryLaunchTime"));
		}

		[Fact]
		public void LaunchInformationDropsLeaseSupportItCannotUse()
		{
			// Preference text is parsed regardless of case. Lease support is kept only with a
			// known preference, a non-blank key, and supported set to true.
			var info = new CLInfo("key", "leaseonly", true, "app", 1.0, "App");
			Assert.Equal(LaunchPreference.LeaseOnly, info.Preference);
			Assert.True(info.LeaseSupported);
			Assert.False(new CLInfo("key", "NoSuchPreference", true, "app", 1.0, "App").LeaseSupported);
			Assert.False(new CLInfo(" ", "LeaseOnly", true, "app", 1.0, "App").LeaseSupported);
			Assert.False(new CLInfo("key", "LeaseOnly", false, "app", 1.0, "App").LeaseSupported);
		}
	}
}
