/*
 * Defines what a launch mode must offer: launching a resource through an ICA file or through a
 * connection lease, and a check for missing software, each answering with a launch result.
 */
using System.Collections.Generic;
using Dazzle.Model;
using SessionLaunchEvent = Dazzle.BaseClassLibrary.SessionLaunchEvent;

namespace Dazzle.Launcher
{
	public interface ILaunchMode
	{
		SessionLaunchEvent.LaunchResult LaunchViaICAFile( IProvider store,
														  IGlobalState state,
														  string resourceId,
														  string obrotroId,
														  string cmdline,
														  Program.ReconnectAction icaReconnectAction,
														  bool isRequestForPreLaunch,
														  string strJsonLaunchParam,
														  bool isVprefer,
														  string transactionId,
														  string resourceName,
														  bool isIcaFileTobeSaved );
		/// <summary>
		/// Unlike the ICA path, the lease path takes its launch settings as one name-to-value
		/// dictionary instead of separate parameters.
		/// </summary>
		SessionLaunchEvent.LaunchResult LaunchViaConnectionLease( IProvider store, 
																  string obrotroId,
																  Dictionary<string,string> clLaunchArgs);
		SessionLaunchEvent.LaunchResult CheckForMissingSoftware();
	}
}
