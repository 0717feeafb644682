/*
 * Holds one resource's connection lease settings as read-only values fixed at construction. The
 * constructor parses the preference text and turns lease support off when the settings cannot
 * drive a lease launch.
 */
using System;
using Dazzle.BaseClassLibrary.SessionLaunchEvent;
using Dazzle.LaunchUtils;
using Dazzle.Model;

namespace Dazzle.Launcher
{
    public class CLInfo : ICLInfo
    {
        public CLInfo(string resourceKey, string leasePreference, bool leaseSupported, string leaseType, double leaseVersion, string displayName)
        {
            ResourceKey = resourceKey;
            LeaseSupported = leaseSupported;
            LeaseType = leaseType;
            LeaseVersion = leaseVersion;
            DisplayName = displayName;
            bool preferenceParsed;
            LaunchPreference preference;
            // Parsing ignores case, so "leaseonly" matches LeaseOnly. On failure, preference holds
            // the enum's default value.
            preferenceParsed = Enum.TryParse(leasePreference, true, out preference);
            Preference = preference;
            // Lease support survives only when the resource key is not blank and the preference
            // parsed.
            if (LeaseSupported)
            {
                if (string.IsNullOrWhiteSpace(resourceKey) || !preferenceParsed)
                {
                    LeaseSupported = false;
                }
            }
        }

        public string ResourceKey { get; }
        public bool LeaseSupported { get; }
        public string LeaseType { get; }
        public double LeaseVersion { get; }
        public LaunchPreference Preference { get; }
        public string DisplayName { get; }
    }
}
