/*
 * Schedules at most one delayed extra connection lease launch, the telemetry launch, and records
 * its outcomes in the registry. DoTelemetryLaunch first checks that no timer is pending. It then
 * checks that the store's lease properties enable telemetry with positive delays, and that enough
 * minutes have passed since the last telemetry and lease launches. Only then does it arm a static
 * timer. When the timer fires, it stops itself and runs the lease launch with the caller's
 * arguments plus a CL_TELEMETRY_LAUNCH JSON entry.
 */
using System;
using System.Collections.Generic;
using System.Timers;

using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Dazzle.Model;
using Dazzle.Logger;

namespace Dazzle.Launcher
{
	public class TelemetryLaunch
	{
		static Timer telemetryLaunchTimer = new Timer();
		static ElapsedEventHandler telemetryTimerHandler;

		private bool IsTelemetryLaunchTimerRunning() {
			if (telemetryLaunchTimer.Enabled) {
				Tracer.ConnectionLeasing.Trace(TraceKind.verbose, "Telemetry launch timer is running.");
			}

			return telemetryLaunchTimer.Enabled;
		}

		public void OnSuccessfulTelemetryLaunch(object sender, EventArgs e, IProvider store) {
			// Stores the current local time as culture-formatted text under the site's
			// HKEY_CURRENT_USER key; SetValue creates the key when it is missing.
			Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + store.ID,
				"LastSuccessfulTelemetryLaunchTime", DateTime.Now.ToString());
		}

		public void OnFailedTelemetryLaunch(object sender, EventArgs e, IProvider store) {
			Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + store.ID,
				"LastFailedTelemetryLaunchTime", DateTime.Now.ToString());
		}

		private void OnTelemetryTimerEvent(object sender, EventArgs e, IProvider store, ILaunchMode mode, string obrotroId,
			Dictionary<string, string> launchArgs) {
			if (IsTelemetryLaunchTimerRunning()) {
				// Stopping first makes the repeating timer fire once per arming and lets
				// DoTelemetryLaunch arm it again.
				telemetryLaunchTimer.Stop();

				Tracer.ConnectionLeasing.Trace(TraceKind.verbose,
					"Telemetry launch Triggered for resource key:{0} with correlationid:{1}.",
					launchArgs["CL_RESOURCEKEY"],
					launchArgs["CL_CORRELATIONID"]);

				mode.LaunchViaConnectionLease(store, obrotroId, launchArgs);
			}
		}

		private bool IsTelemetryLaunchFeasible(LeasePropertiesResponseModel model) {
			if (model?.properties != null &&
				model.properties.telemetryHeadlessLaunchEnabled &&
				model.properties.telemetryLaunchShadowDelayMins > 0 &&
				model.properties.telemetryLaunchMinTimeIntervalMins > 0) {
				Tracer.ConnectionLeasing.Trace(TraceKind.verbose, "Telemetry launch feasible.");
				return true;
			}

			return false;
		}

		private DateTime GetLastTelemetryOrLeaseLaunchTime(string storeId, string launchTime) {
			string strLastTime = (string)Microsoft.Win32.Registry.GetValue(
					@"HKEY_CURRENT_USER\Software\Obrotro\Dazzle\Sites\" + storeId,
					launchTime, null);
			// A missing or empty value leaves DateTime.MinValue, so the elapsed minutes are huge
			// and never block a launch.
			DateTime lastLaunchTime = new DateTime();
			if (!string.IsNullOrEmpty(strLastTime)) {
				lastLaunchTime = Convert.ToDateTime(strLastTime);
			}

			return lastLaunchTime;
		}

		private bool IsItTimeToTriggerTelemetryLaunch(string storeId, LeasePropertiesResponseModel model) {
			double totalMinutesTelemetryLaunch = ((DateTime.Now -
				(GetLastTelemetryOrLeaseLaunchTime(storeId, "LastTelemetryLaunchTriggeredTime"))).TotalMinutes);

			double totalMinutesLeaseLaunch = ((DateTime.Now -
				(GetLastTelemetryOrLeaseLaunchTime(storeId, "LastLeaseLaunchTriggeredTime"))).TotalMinutes);

			// Both gaps must exceed the interval. With a 60-minute interval, a telemetry launch 90
			// minutes ago and a lease launch 30 minutes ago give false.
			if (totalMinutesTelemetryLaunch > model.properties.telemetryLaunchMinTimeIntervalMins &&
					totalMinutesLeaseLaunch > model.properties.telemetryLaunchMinTimeIntervalMins) {
				Tracer.ConnectionLeasing.Trace(TraceKind.verbose, "Time to trigger Telemetry launch.");
				return true;
			}

			return false;
		}

		private string GetTelemetryLaunchData(LeasePropertiesResponseModel model) {
			if (model?.properties != null) {
				// Produces {"telemetryData":{...}} with the three values, e.g.
				// {"telemetryData":{"telemetryHeadlessLaunchEnabled":true,"telemetryLaunchShadowDelayMins":5,"telemetryLaunchMinTimeIntervalMins":60}}.
				return JsonConvert.SerializeObject(
						new JObject(new JProperty("telemetryData", new JObject(
							new JProperty("telemetryHeadlessLaunchEnabled", model.properties.telemetryHeadlessLaunchEnabled),
							new JProperty("telemetryLaunchShadowDelayMins", model.properties.telemetryLaunchShadowDelayMins),
							new JProperty("telemetryLaunchMinTimeIntervalMins", model.properties.telemetryLaunchMinTimeIntervalMins)))));
			}

			return string.Empty;
		}

		private void SetTelemetryLaunchTimer(IProvider store, LeasePropertiesResponseModel model, ILaunchMode mode, string obrotroId, Dictionary<string, string> launchArgs) {
			string telemetryData = this.GetTelemetryLaunchData(model);

			// Set timer for "headless" launch
			telemetryLaunchTimer.Enabled = true;
			// Minutes become milliseconds, so a 5-minute delay gives 300000 ms; setting Interval
			// on the enabled timer restarts its count with this value.
			telemetryLaunchTimer.Interval = model.properties.telemetryLaunchShadowDelayMins * 60 * 1000;
			// Writes into the caller's dictionary, so the launchArgs object held by ICARunner
			// carries the telemetry entry too.
			launchArgs["CL_TELEMETRY_LAUNCH"] = telemetryData;

			Tracer.ConnectionLeasing.Trace(TraceKind.verbose,
				"Set Timer with interval {0} ms for Telemetry launch.", telemetryLaunchTimer.Interval.ToString());

			// Removing the previous handler keeps exactly one Elapsed handler, bound to the latest
			// store, mode and arguments.
			if (telemetryTimerHandler != null) {
				telemetryLaunchTimer.Elapsed -= telemetryTimerHandler;
			}

			telemetryTimerHandler = (sender, e) => OnTelemetryTimerEvent(
				sender, e, store, mode, obrotroId, launchArgs);
			telemetryLaunchTimer.Elapsed += telemetryTimerHandler;
		}

		public bool DoTelemetryLaunch(IProvider store, ILaunchMode mode, string obrotroId,
			Dictionary<string, string> launchArgs) {
			bool telemetryTriggered = false;

			// While a timer is pending, no lease properties are fetched and false is returned.
			if (!IsTelemetryLaunchTimerRunning()) {
				LeasePropertiesResponseModel leasePropertiesResponseModel = store.GetLeasePropertiesResponse(false);

				if (IsTelemetryLaunchFeasible(leasePropertiesResponseModel) &&
					IsItTimeToTriggerTelemetryLaunch(store.ID, leasePropertiesResponseModel)) {
					SetTelemetryLaunchTimer(store, leasePropertiesResponseModel, mode, obrotroId, launchArgs);
					telemetryTriggered = true;
				}
			}

			return telemetryTriggered;
		}
	}
}
