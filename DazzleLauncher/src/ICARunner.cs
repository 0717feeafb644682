/*
 * Chooses how a resource is launched, through a downloaded ICA file or through a connection lease,
 * from its lease support and preference. It also fetches ICA file contents with retries. Launch
 * builds the CL_ argument set and routes by preference. For fallback cases it either tries the
 * other path at once or registers a LaunchHandler keyed by resource id, which later resumes the
 * ICA path or records telemetry outcomes. GetICAFileRetryLoop repeats GetICAFile until it returns,
 * a non-retryable error is thrown, the user cancels or the timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Dazzle.BaseClassLibrary.ConnectionLease;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.LaunchUtils;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.Launcher
{
    public static class ICARunner
    {
        static readonly TimeSpan LAUNCH_DIALOG_DELAY = TimeSpan.FromSeconds(3);
        public static string strJsonParam = "";
        /// <summary>
        /// One instance serves every launch. Its timer and handler are static in TelemetryLaunch,
        /// so only one delayed telemetry launch can be pending at a time.
        /// </summary>
        public static TelemetryLaunch telemetryLaunch = new TelemetryLaunch();

        // ICA file parameters used for pre-launch
        private const string ICA_PARAMETER_HIDE_STATUS_INDICATOR = "HideStatusIndicator=1";
        /// <summary>
        /// Marker searched for in the ICA text; the status-indicator line is inserted just before
        /// its first occurrence.
        /// </summary>
        private const string ICA_PARAMETER_INITIAL_PROGRAM = "InitialProgram";

        //Constants for retry logic for "Resource Unavailable" errors retrieving ICA
        private const int RESOURCE_UNAVAILABLE_MAX_ATTEMPTS = 5;
        /// <summary>
        /// With a counter starting at 1, the first four ResourceUnavailable failures are retried
        /// two seconds apart and the fifth is rethrown.
        /// </summary>
        private const int RESOURCE_UNAVAILABLE_RETRY_WAIT_SECONDS = 2;

        // Attempt to initiate an ICA launch via ICA file collection
        public static void ResumeIcaLaunch(object sender, EventArgs e, ILaunchMode mode, IProvider store, IGlobalState state,
            string resourceId, string obrotroId, string cmdline, Program.ReconnectAction icaReconnectAction, bool isRequestForPreLaunch,
            string strJsonLaunchParam, bool isVprefer, String transactionId, string resourceName)
        {
            Tracer.ConnectionLeasing.Trace(TraceKind.verbose, "Resuming the ICA Launch");
             // Runs when the LeaseFallbackToIca handler raises a resume request. It reruns the ICA
             // path with the captured arguments, never saves the ICA file, and discards the
             // LaunchResult.
             mode.LaunchViaICAFile(store, state, resourceId, obrotroId, cmdline, icaReconnectAction, isRequestForPreLaunch, strJsonLaunchParam, isVprefer, transactionId, resourceName, false);
        }

        public static BaseClassLibrary.SessionLaunchEvent.LaunchResult Launch(IProvider store, IGlobalState state,
            ILaunchMode mode, string resourceId, string obrotroId, string cmdline,
            Program.ReconnectAction icaReconnectAction, bool isRequestForPreLaunch, string jsonLaunchParam, string transactionId,
            bool isVprefer, ICLInfo clinfo, bool cloudOffline = false, bool isIcaFileTobeSaved = false)
        {
            // Stays GeneralError when lease is supported but the preference matches none of the
            // four cases below.
            var errorCode = LaunchResult.GeneralError;

            // Check for special case in Windows 7 where Fips enabled and No Fips capable plugin is installed
            if (mode.CheckForMissingSoftware() == LaunchResult.FailToConnect)
            {
                return LaunchResult.FailToConnect;
            }

            Tracer.ConnectionLeasing.Trace(transactionId + ":Launching Resource - " + clinfo.DisplayName +
                " with Launch Preference - " + clinfo.Preference.ToString()+ "CloudOffline=" + cloudOffline.ToString());

            if (clinfo.LeaseSupported)
            {
                // Empty when the per-store, per-user lease folder is missing or cannot be built;
                // the empty path is still passed as CL_CLSYNCFOLDER.
                string clSyncPath = GetClSyncPath(store.UserGuid, store.StoreGuid);

                // Every lease launch in this method receives this dictionary, including a delayed
                // telemetry launch, which adds CL_TELEMETRY_LAUNCH to this same object.
                Dictionary<string, string> launchArgs = new Dictionary<string, string>();
                launchArgs.Add("CL_RESOURCEKEY", clinfo.ResourceKey);
                launchArgs.Add("CL_CLSYNCFOLDER", clSyncPath);
                launchArgs.Add("CL_RESOURCEID", resourceId);
                launchArgs.Add("CL_USERNAME", store.UserName);
                launchArgs.Add("CL_CORRELATIONID", transactionId);
                launchArgs.Add("CL_LAUNCHPREF", clinfo.Preference.ToString());
                launchArgs.Add("CL_CLOUD_OFFLINE", cloudOffline.ToString());
                launchArgs.Add("CL_DISPLAYNAME", clinfo.DisplayName);
                launchArgs.Add("CL_STORE_URL", store.ConfigURL);
                launchArgs.Add("CL_SERVICERECORD_ID", store.ServiceRecordId);
                launchArgs.Add("CL_LAUNCHER", "SSP");

                switch (clinfo.Preference)
                {
                    case LaunchPreference.IcaOnly:
                        Tracer.ConnectionLeasing.Trace(TraceKind.verbose, "Preference is ICAOnly, Launching through ICA File");
                        Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch +
                            " TransactionId - " + transactionId + ". Preference is ICAOnly, Launching through ICA File");
                        errorCode = mode.LaunchViaICAFile(store, state, resourceId, obrotroId, cmdline, icaReconnectAction, isRequestForPreLaunch, jsonLaunchParam, isVprefer, transactionId, clinfo.DisplayName, isIcaFileTobeSaved);
                        break;

                    case LaunchPreference.LeaseOnly:
                        Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is Lease Only, Initiating Connection Lease Based Launch");
                        Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch +
                            " TransactionId - " + transactionId + ". Preference is Lease Only, Initiating Connection Lease Based Launch");
                        errorCode = mode.LaunchViaConnectionLease(store, obrotroId, launchArgs);
                        break;

                    case LaunchPreference.IcaFallbackToLease:
                        // With the cloud offline, the ICA attempt is skipped and the lease path is
                        // used directly.
                        if (cloudOffline)
                        {
                            Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is IcaFallbackToLease but Cloud is Offline - Initiating Connection Lease based launch as a optimization");
                            Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch +
                            " TransactionId - " + transactionId + ". Preference is Lease Only, Initiating Connection Lease Based Launch");
                            errorCode = mode.LaunchViaConnectionLease(store, obrotroId, launchArgs);
                            break;
                        }

                        Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is IcaFallbackToLease, Launching through ICA File");
                        Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch +
                            " TransactionId - " + transactionId + ". Preference is IcaFallbackToLease, Launching through ICA File");
                        errorCode = mode.LaunchViaICAFile(store, state, resourceId, obrotroId, cmdline, icaReconnectAction, isRequestForPreLaunch, jsonLaunchParam, isVprefer, transactionId, clinfo.DisplayName, isIcaFileTobeSaved);
                        // Only results other than Success, NeedsElevation and NeedsLogOn fall back
                        // to a lease launch, whose result then replaces the ICA result; those
                        // three are returned as they are.
                        if (errorCode != LaunchResult.Success && LaunchResult.NeedsElevation != errorCode && LaunchResult.NeedsLogOn != errorCode)
                        {
                            Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is IcaFallbackToLease. But ICA file launch failed with Error " +
                            errorCode.ToString() + " Initiating Connection Lease based launch");
                            Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch +
                            " TransactionId - " + transactionId + ". Preference is IcaFallbackToLease. But ICA file launch failed with Error "
                            + errorCode.ToString() + ". Initiating Connection Lease based launch");
                            errorCode = mode.LaunchViaConnectionLease(store, obrotroId, launchArgs);
                        }
                        else if (telemetryLaunch.DoTelemetryLaunch(store, mode, obrotroId, launchArgs) == true)
                        {
                            // Reached on Success, NeedsElevation or NeedsLogOn when a telemetry
                            // timer was just armed. The handler stored under the resource id
                            // writes the success or failure time of that telemetry launch to the
                            // registry.
                            Dazzle.BaseClassLibrary.ConnectionLease.LaunchHandler handler = new Dazzle.BaseClassLibrary.ConnectionLease.LaunchHandler();

                            // LH#1071581 In case of LeaseFallbackToIca, we won't be here. So no RaiseResumeIcaLaunch handling
                            handler.OnSuccessfulTelemetryLaunch += (sender, e) => telemetryLaunch.OnSuccessfulTelemetryLaunch(sender, e, store);
                            handler.OnFailedTelemetryLaunch += (sender, e) => telemetryLaunch.OnFailedTelemetryLaunch(sender, e, store);
                            LaunchHandler.Add(resourceId, handler);
                        }

                        break;

                    case LaunchPreference.LeaseFallbackToIca:
                        Tracer.ConnectionLeasing.Trace(transactionId + ":Preference is LeaseFallbackToIca, Initiating Connection Lease based launch");
                        Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch +
                            " TransactionId - " + transactionId + ". Preference is LeaseFallbackToIca, Initiating Connection Lease based launch");

                        // The handler is registered before the lease launch starts. Its closure
                        // keeps every ICA argument, so a later resume request can run the ICA path
                        // without this call's context.
                        LaunchHandler handlerForLeaseFallbackToIca = new LaunchHandler();
                        handlerForLeaseFallbackToIca.OnRaiseResumeIcaLaunch += (sender, e) => ResumeIcaLaunch(sender, e, mode, store, state, resourceId, obrotroId, cmdline, icaReconnectAction, isRequestForPreLaunch, jsonLaunchParam, isVprefer, transactionId, clinfo.DisplayName);
                        LaunchHandler.Add(resourceId, handlerForLeaseFallbackToIca);
                        errorCode = mode.LaunchViaConnectionLease(store, obrotroId, launchArgs);
                        break;
                }
            }
            else
            {
                Tracer.ConnectionLeasing.Trace("Connection Lease launch is not supported for the Resource '" + clinfo.DisplayName + "'. Launching through ICA File");
                Tracer.ConnectionLeasing.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch +" Connection Lease launch is not supported for the Resource \"" + clinfo.DisplayName + "\". Launching through ICA File");
                // Without lease support, the preference is ignored and the ICA file path is the
                // only route.
                errorCode = mode.LaunchViaICAFile(store, state, resourceId, obrotroId, cmdline, icaReconnectAction, isRequestForPreLaunch, jsonLaunchParam, isVprefer, transactionId, clinfo.DisplayName, isIcaFileTobeSaved);
            }

            return errorCode;
        }

        public static string GetICAFileRetryLoop(IICAProvider icastore, string resourceId, LaunchProgressUI launchProgressUI, out string url,
            bool isRequestForPreLaunch, string strJsonLaunchParam, TimeSpan LaunchTimeout, string transactionId)
        {
            // Absolute deadline. For example, a 60-second timeout started at 10:00:00 allows only
            // waits that end before 10:01:00.
            var launchTime = DateTime.Now + LaunchTimeout;

            int unavailableAttempts = 1;
            // Starts with no retry key and a zero wait, so the first request runs at once. Each
            // RetryException from the store replaces this object and supplies the next key and
            // wait.
            var ex = new RetryException { retryKey = null };
            ex.retrySpan = new TimeSpan();

            // A retry runs only if its wait ends before the deadline; otherwise the loop exits to
            // the timeout error without sleeping.
            while (DateTime.Now + ex.retrySpan < launchTime)
            {
                System.Threading.Thread.Sleep(ex.retrySpan);
                // Cancellation is checked after every wait and before each request.
                if (launchProgressUI.Cancelled)
                    throw new CommsError(icastore, "Launch cancelled");
                try
                {
                    // The launch parameter is set again right before each request.
                    icastore.SetLaunchParam(strJsonLaunchParam);
                    var contents = icastore.GetICAFile(resourceId, ex.retryKey, true, out url, isRequestForPreLaunch, transactionId);

                    // Replace the refIF & refcd names with modified refif & refgfx names & this will be reverted after the file is saved
                    contents = ICALaunchUtils.GetChangedIcaFileWithEndIFDCD(contents);

					if (isRequestForPreLaunch)
					{
						int hideStatusIndicatorIndex = -1;

						// Insert HideStatusIndicator parameter to control showing the XA Status Dialog.
						if ((hideStatusIndicatorIndex = contents.IndexOf(ICA_PARAMETER_INITIAL_PROGRAM)) != -1)
						{
							StringBuilder sbContents = new StringBuilder();
							// Copies the text before the marker minus its last character, writes a
							// newline, the HideStatusIndicator line and a newline, then the rest
							// from the marker on. For example, "A\nInitialProgram=x" (marker at
							// index 2) becomes "A\nHideStatusIndicator=1\nInitialProgram=x".
							sbContents.Append(contents.Substring(0, hideStatusIndicatorIndex - 1)).Append("\n");
							sbContents.Append(ICA_PARAMETER_HIDE_STATUS_INDICATOR).Append("\n");
							sbContents.Append(contents.Substring(hideStatusIndicatorIndex, contents.Length - hideStatusIndicatorIndex));

							return sbContents.ToString();
						}
					}

					// Outside pre-launch, or when the marker is absent, only the name replacement
					// is applied.
					return contents;
                }
                catch (RetryException rex)
                {
                    // Keeps the key and wait the store asked for; the loop condition then decides
                    // whether that wait still fits before the deadline.
                    ex = rex;
                }
                catch (CommsError cerr)
                {
                    //See item #592370: 'Please retry' (spurious 'ResourceUnavailable' error) from StoreFront requiring retry of access.
                    if (cerr.ErrorId == "ResourceUnavailable" && unavailableAttempts < RESOURCE_UNAVAILABLE_MAX_ATTEMPTS)
                    {
                        // Worked count: failures with the counter at 1 to 4 are retried, moving it
                        // to 2 to 5; a failure with the counter at 5 is rethrown.
                        ++unavailableAttempts;
                        Tracer.Launch.Trace(TraceKind.api, "GetICAFileRetryLoop: retrying due to possible bogus ResourceUnavailable error");
                        Log.Write(System.Diagnostics.EventLogEntryType.Warning,
                            "Retrying application launch due to possible transient ResourceUnavailable error. Attempt {0} of {1}. Application id: {2}",
                            unavailableAttempts, RESOURCE_UNAVAILABLE_MAX_ATTEMPTS, resourceId);
                        // A fresh RetryException has no retry key, so the next request, two
                        // seconds later, is sent without one.
                        ex = new RetryException { retrySpan = TimeSpan.FromSeconds(RESOURCE_UNAVAILABLE_RETRY_WAIT_SECONDS) };
                    }
                    else
                    {
                        // Any other CommsError also lands here. The error entry is logged whenever
                        // the counter has reached its limit, whatever the ErrorId.
                        if (unavailableAttempts >= RESOURCE_UNAVAILABLE_MAX_ATTEMPTS)
                        {
                            Log.Write(System.Diagnostics.EventLogEntryType.Error,
                                "Application launch failed due ResourceUnavailable error. Exceeded max attempts. Application id: {0}", resourceId);
                        }
                        // Rethrows the caught error with its original stack, ending the loop.
                        throw;
                    }
                }
                Tracer.Launch.Trace(TraceKind.api, "GetICAFileRetryLoop: retrying in {0}", ex.retrySpan);
            }
            Tracer.Launch.Trace(TraceKind.api, "GetICAFileRetryLoop timed out after {0}", LaunchTimeout);
            // A timeout is reported as a CommsError tagged with the authentication-service
            // credential failure.
            throw new CommsError(icastore, "Timed out", CredentialsFailure.AuthenticationService);
        }

        private static string GetClSyncPath(string userGuid, string storeGuid)
        {
            try
            {
                // Builds root/storeGuid/userGuid. A null guid makes Path.Combine throw, and the
                // catch turns that into an empty result.
                string strClSyncPath = System.IO.Path.Combine(ConfigUtils.GetConnectionLeaseRootFolder(), storeGuid, userGuid);
                Tracer.ConnectionLeasing.Trace("Connection Lease Folder Path " + strClSyncPath);
                // Make sure the path exists

                if (System.IO.Directory.Exists(strClSyncPath))
                {
                    Tracer.ConnectionLeasing.Trace("Valid Connection Leases folder Path");
                    return strClSyncPath;
                }
                Tracer.ConnectionLeasing.Error("Invalid Connection Leases folder Path");
            }
            catch (Exception ex)
            {
                Tracer.ConnectionLeasing.Error(ex, "Failed to get Connection Leases Folder path");
            }
            // An empty string covers both a missing folder and any exception; the caller gets no
            // other signal.
            return string.Empty;
        }
    }
}
