/*
 * Declares the four ways to pick between an ICA file launch and a connection lease, with or
 * without fallback, and the read-only launch details a resource supplies.
 */
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;

namespace Dazzle.Launcher
{
	public enum LaunchPreference
	{
		IcaFallbackToLease = 0,
		IcaOnly = 1,
		LeaseFallbackToIca = 2,
		LeaseOnly = 3
	}

	public interface ICLInfo
	{
		LaunchPreference Preference { get; }
		string ResourceKey { get; }

		bool LeaseSupported { get; }
		string LeaseType { get; }
		double LeaseVersion { get; }
		string DisplayName { get; }
	}
}
