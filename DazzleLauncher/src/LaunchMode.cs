/*
 * Launches sessions by running external engine processes and turning their exit codes into
 * LaunchResult values. LaunchViaICAFile gets an ICA file through ICARunner's retry loop, writes it
 * to a temp file and runs the ICA client engine on that file. LaunchViaConnectionLease runs the
 * lease launcher with the lease arguments as environment variables, then hands its answer to the
 * LaunchHandler pending for the resource. The two methods share icaResult. The lease path clears
 * it and raises the resume event synchronously, so if the handler calls LaunchViaICAFile on this
 * same instance, that launch's result becomes the lease launch's result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.Launcher.Properties;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.Launcher
{
	/// <summary>
	/// Launches through the installed engines: the ICA client engine opens a session from an ICA file,
	/// the connection-lease launcher from the resource's lease. Their locations are the launcher's settings,
	/// relative to the launcher's folder unless rooted.
	/// </summary>
	public class LaunchMode : ILaunchMode
	{
		// The connection-lease launcher's exit code for a launched session (3 asks for an ICA launch, others are failures).
		const int LEASE_LAUNCHED = 0;

		/// <summary>
		/// Its Cancelled flag is checked before each lease launch; it is also passed to the ICA
		/// file retry loop.
		/// </summary>
		readonly LaunchProgressUI progressUI;
		/// <summary>
		/// Null only while a lease launch waits for a resumed ICA launch; LaunchViaICAFile sets it
		/// on every path.
		/// </summary>
		LaunchResult? icaResult;

		public LaunchMode(LaunchProgressUI progressUI)
		{
			this.progressUI = progressUI;
		}

		/// <summary>
		/// Path.Combine returns the setting unchanged when it is rooted, and otherwise joins it to
		/// the folder this assembly was loaded from.
		/// </summary>
		static string EnginePath(string setting)
		{
			return Path.Combine(Path.GetDirectoryName(typeof(LaunchMode).Assembly.Location), setting);
		}

		/// <summary>
		/// Blocks until the engine exits. UseShellExecute must be false for EnvironmentVariables to
		/// apply; the given entries are added to or override the inherited environment.
		/// </summary>
		static int RunEngine(string setting, string arguments, IDictionary<string, string> environment)
		{
			var startInfo = new ProcessStartInfo(EnginePath(setting), arguments) { UseShellExecute = false };
			if (environment != null)
				foreach (var pair in environment)
					startInfo.EnvironmentVariables[pair.Key] = pair.Value;
			using (var engine = Process.Start(startInfo))
			{
				engine.WaitForExit();
				return engine.ExitCode;
			}
		}

		/// <summary>
		/// Only the ICA client engine's file is checked, not the lease launcher's.
		/// </summary>
		public LaunchResult CheckForMissingSoftware()
		{
			if (File.Exists(EnginePath(Settings.Default.IcaClientEngine)))
				return LaunchResult.Success;
			Tracer.Launch.Error("The ICA client engine is not installed: " + EnginePath(Settings.Default.IcaClientEngine));
			return LaunchResult.FailToConnect;
		}

		public LaunchResult LaunchViaICAFile(IProvider store, IGlobalState state, string resourceId, string obrotroId, string cmdline,
			Program.ReconnectAction icaReconnectAction, bool isRequestForPreLaunch, string strJsonLaunchParam, bool isVprefer,
			string transactionId, string resourceName, bool isIcaFileTobeSaved)
		{
			// Stays GeneralError when any exception other than CommsError occurs.
			icaResult = LaunchResult.GeneralError;
			// One file per transaction id, so a repeated id overwrites the earlier file.
			string icaFile = Path.Combine(Path.GetTempPath(), "Dazzle-" + transactionId + ".ica");
			try
			{
				// A store that is not a StoreProvider falls back to the default settings'
				// LaunchTimeout.
				var settings = (store as StoreProvider)?.Settings ?? ProviderSettings.Default;
				string url;
				string contents = ICARunner.GetICAFileRetryLoop((IICAProvider)store, resourceId, progressUI, out url, isRequestForPreLaunch,
					strJsonLaunchParam, settings.LaunchTimeout, transactionId);
				File.WriteAllText(icaFile, contents);
				Tracer.Launch.Trace(TraceKind.api, "{0}: ICA file for {1} from {2} saved to {3}", transactionId, resourceName, url, icaFile);

				// The path is quoted so that a temp folder containing spaces stays one argument.
				// Exit code 0 gives Success; any other code gives FailToConnect.
				icaResult = RunEngine(Settings.Default.IcaClientEngine, "\"" + icaFile + "\"", null) == 0 ? LaunchResult.Success : LaunchResult.FailToConnect;
			}
			catch (CommsError e)
			{
				Tracer.Launch.Error(e, transactionId + ": getting the ICA file for " + resourceName + " failed");
				// A credentials failure asks the user to log on; any other store error counts as a
				// failed connection.
				icaResult = e.CredentialsFailure != CredentialsFailure.None ? LaunchResult.NeedsLogOn : LaunchResult.FailToConnect;
			}
			catch (Exception e)
			{
				Tracer.Launch.Error(e, transactionId + ": ICA launch of " + resourceName + " failed");
			}
			finally
			{
				// Runs even after a failure. File.Delete does not throw for a file that was never
				// written.
				if (!isIcaFileTobeSaved)
					File.Delete(icaFile);
			}
			return icaResult.Value;
		}

		public LaunchResult LaunchViaConnectionLease(IProvider store, string obrotroId, Dictionary<string, string> clLaunchArgs)
		{
			// Once the user has cancelled, no further launch starts.
			if (progressUI.Cancelled)
				return LaunchResult.FailToConnect;
			// The key is required; without it the indexer throws KeyNotFoundException before
			// anything is recorded.
			string resourceId = clLaunchArgs["CL_RESOURCEID"];
			// Only the key's presence matters, not its value.
			bool telemetry = clLaunchArgs.ContainsKey("CL_TELEMETRY_LAUNCH");
			Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + store.ID,
				telemetry ? "LastTelemetryLaunchTriggeredTime" : "LastLeaseLaunchTriggeredTime", DateTime.Now.ToString());

			int answer;
			try
			{
				// The lease arguments reach the launcher as environment variables, not on its
				// command line.
				answer = RunEngine(Settings.Default.ConnectionLeaseLauncher, string.Empty, clLaunchArgs);
			}
			catch (Exception e)
			{
				Tracer.ConnectionLeasing.Error(e, "Connection lease launcher failed to start");
				// A launcher that cannot start counts as a non-launch answer, so a non-telemetry
				// launch takes the resume path.
				answer = -1;
			}
			Tracer.ConnectionLeasing.Trace("Connection lease launcher answered {0} for {1}", answer, resourceId);

			// Example: answer 3 on a non-telemetry launch resumes the ICA launch; answer 0 removes
			// the pending handler and gives Success.
			if (!telemetry && answer != LEASE_LAUNCHED)
			{
				// The ICA launch, if one waits for this answer (ICA needed or a failure), resumes and its result is the launch's.
				icaResult = null;
				LaunchHandler.RaiseResumeIcaLaunch(resourceId);
				// With no handler pending, or a handler that does not launch here, icaResult stays
				// null and the result is FailToConnect.
				return icaResult ?? LaunchResult.FailToConnect;
			}
			// Take removes the handler before its event fires, so each pending launch is answered
			// at most once.
			if (telemetry)
				LaunchHandler.RaiseTelemetryLaunch(resourceId, answer == LEASE_LAUNCHED);
			else
				LaunchHandler.Remove(resourceId);
			return answer == LEASE_LAUNCHED ? LaunchResult.Success : LaunchResult.FailToConnect;
		}
	}
}
