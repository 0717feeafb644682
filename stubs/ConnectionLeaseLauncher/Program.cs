// Stand-in for the connection-lease launcher: reads the launch arguments the launcher hands it (CL_* environment
// variables) and looks for the resource's lease, CL_CLSYNCFOLDER/<CL_RESOURCEKEY>.lease ("Address=host:port" lines).
// With a lease it reports the session it would open (headless for a telemetry launch) and exits 0; without one it
// asks for an ICA launch (exit code 3), or reports a failed telemetry launch (exit code 1).
using System;
using System.IO;
using System.Linq;

static class Program
{
	const int Launched = 0, Failed = 1, NeedsIca = 3;

	static int Main()
	{
		string folder = Environment.GetEnvironmentVariable("CL_CLSYNCFOLDER") ?? "";
		string key = Environment.GetEnvironmentVariable("CL_RESOURCEKEY") ?? "";
		string name = Environment.GetEnvironmentVariable("CL_DISPLAYNAME");
		bool telemetry = !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CL_TELEMETRY_LAUNCH"));
		string lease = folder.Length == 0 || key.Length == 0 ? null : Path.Combine(folder, key + ".lease");

		if (lease == null || !File.Exists(lease))
		{
			Console.WriteLine("Connection lease launcher: no lease for \"{0}\" ({1}){2}", name, key, telemetry ? ", telemetry launch failed" : ", ICA launch needed");
			return telemetry ? Failed : NeedsIca;
		}

		string address = File.ReadAllLines(lease).Where(l => l.StartsWith("Address=")).Select(l => l.Substring(8)).FirstOrDefault();
		if (address == null)
		{
			Console.WriteLine("Connection lease launcher: the lease {0} has no address, launch failed", lease);
			return Failed;
		}
		Console.WriteLine("Connection lease launcher: {0} session \"{1}\" on {2} from lease {3} (correlation {4}, offline {5})",
			telemetry ? "headless telemetry" : "opening", name, address, lease,
			Environment.GetEnvironmentVariable("CL_CORRELATIONID"), Environment.GetEnvironmentVariable("CL_CLOUD_OFFLINE"));
		return Launched;
	}
}
