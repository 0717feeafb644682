using Dazzle.BaseClassLibrary.Delivery;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Logger;
using Dazzle.Model;
using Newtonsoft.Json;
using StartMode = Dazzle.BaseClassLibrary.Delivery.CLResource.StartMode;
using SessionState = Dazzle.BaseClassLibrary.Delivery.ConnectionLease.SessionState;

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
