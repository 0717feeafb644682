/*
 * Lazily reads provider settings from several registry keys and exposes them through
 * IProviderSettings properties. Nearly every getter calls Load first; IsMandatory is the
 * exception. On its first run, Load opens the keys, reads each value using the current field as
 * the fallback, and marks the object loaded. A few setters update the field and also write the
 * value as a string under the per-application key in the current-user hive. ReInit swaps that key
 * and clears the loaded flag, so the next getter reads everything again. The fields loaded last
 * time become the fallbacks for that new read.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Dazzle.Logger;

namespace Dazzle.ResourceProvider
{
    public class ProviderSettings : Dazzle.Model.IProviderSettings
    {
        /// <summary>
        /// Subkey path under HKEY_CURRENT_USER for per-application values. When null, Load skips
        /// that key and SetReg writes nothing.
        /// </summary>
        string regkey;
        /// <summary>
        /// Set in Load's finally block, so it becomes true even when reading throws part-way.
        /// </summary>
        bool loaded;

        /// <summary>
        /// Replaces the helper used for the shared-config lookups. It only affects loaded values if
        /// called before the first getter runs Load, or before a ReInit.
        /// </summary>
        public void SetConfigUtilsStub(IConfigUtilsStub configUtilsStub)
        {
            this._configUtilsStub = configUtilsStub;
        }

        public bool IsLoaded { get { return loaded; } }

        #region auxilliary routines
        /// <summary>
        /// Registry value names used both for reading in Load and for writing back through SetReg.
        /// </summary>
        const string pUseCategoryAsStartMenuPath = "useCategoryAsStartMenuPath";
        const string pUseCategoryAsDesktopPath = "useCategoryAsDesktopPath";
        const string pUseDifferentPathsforStartmenuAndDesktop = "useDifferentPathsforStartMenuAndDesktop";
        const string pLegacyFtaIcons = "LegacyFtaIcons";
        const string pHideStore = "HideStore";
        const string pStartMenuDir = "startMenuDir";
        const string pDesktopDir = "desktopDir";
        const string pPutShortcutsInStartMenu = "putShortcutsInStartMenu";
        const string pPutShortcutsOnDesktop = "putShortcutsOnDesktop";
        const string pDesktopNameFormatString = "DesktopNameFormatString";
        const string pStartMenuNameFormatString = "StartMenuNameFormatString";
        const string pSilentlyUninstallRemovedResources = "SilentlyUninstallRemovedResources";
        const string pDontWarnOfRemovedResources = "DontWarnOfRemovedResources";
        const string pDontCreateAddRemoveEntry = "DontCreateAddRemoveEntry";
        const string pAutoReinstallModifiedApps = "AutoReinstallModifiedApps";
        const string pTreatAsMandatory = "allAppsAreMandatory";
        const string pAutoRemoveUnsubscribedApps = "AutoRemoveUnsubscribedApps";
        const string pAutoInstallSubscribedApps = "AutoInstallSubscribedApps";
        const string pUnsubscribeOnUninstall = "UnsubscribeOnUninstall";
        const string pUseLegacyStore = "UseLegacyStore";
        const string pEnableStartMenuFolder = "EnableStartMenuFolder";
        const string pLaunchTimeout = "LaunchTimeoutMs";
        const string pAdvancedWorkspaceResiliency = "AdvancedWorkspaceResiliencyEnabled";
        const string pStoreConfigStatus = "storeConfigurationStatus";

        /// <summary>
        /// The initializers below are the fallbacks used when no key supplies a value.
        /// </summary>
        bool _AutoRemoveUnsubscribedApps = true;
        bool _AutoInstallSubscribedApps = true;
        bool _UseCategoryAsDesktopPath = false;
        bool _UseDifferentPathsforStartmenuAndDesktop = false;
        bool _UseLegacyIconForFTA = false;
        bool _HideStore = false;
        bool _UnsubscribeOnUninstall = true;

        bool _UseCategoryAsStartMenuPath = true;
        string _StartMenuRootUnderPrograms = string.Empty;
        string _DesktopRoot = string.Empty;

        bool _PutShortcutsInStartMenu = true;
        /// <summary>
        /// Starts as null and is passed as the fallback, so it stays null unless a lookup returns a
        /// value.
        /// </summary>
        bool? _PutShortcutsOnDesktop;

        string _DesktopNameFormatString = null;
        string _StartMenuNameFormatString = null;

        bool _SilentlyUninstallRemovedResources = true;
        bool _DontWarnOfRemovedResources = true;
        bool _DontCreateAddRemoveEntry = false;
        bool _AutoReinstallModifiedApps = true;

        bool _TreatAsMandatory = false;
        bool _UseLegacyStore = false;
        /// <summary>
        /// Never read from or written to the registry; it lives only in memory.
        /// </summary>
        bool _IsMandatory = true;
        bool _EnableStartMenuFolder = true;
        /// <summary>
        /// Fallback of three minutes. The registry value is read as milliseconds (LaunchTimeoutMs).
        /// </summary>
        TimeSpan _LaunchTimeout = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Null means no key had the value during Load. The ConnectionLeasingEnabled getter then
        /// retries the primary store key.
        /// </summary>
        bool? _connectionLeasingEnabled;
        private IConfigUtilsStub _configUtilsStub = new ConfigUtilsStub();


        public ProviderSettings(string regkey)
        {
            this.regkey = regkey;
        }

        /// <summary>
        /// Only resets state. No registry access happens until the next getter calls Load.
        /// </summary>
        public void ReInit(string regkey)
        {
            this.regkey = regkey;
            this.loaded = false;
        }

        /// <summary>
        /// Runs once per load cycle. Each read passes the field's current value as its default, so
        /// values survive when no key holds them.
        /// </summary>
        void Load()
        {
            if (loaded)
                return;

            CachedRegistryKey policykey = null;
            CachedRegistryKey systemkey = null;
            CachedRegistryKey applicationKey = null;
            CachedRegistryKey policylist = null;
            CachedRegistryKey primaryStoreKey = null;

            try
            {
                // HKLM policy path. Like the next two keys, it is opened read-only and wrapped
                // even if OpenSubKey returns null.
                policylist = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(@"Software\Policies\Obrotro\Dazzle", false));
                systemkey = new CachedRegistryKey(Registry.LocalMachine.OpenSubKey(@"Software\Obrotro\Dazzle", false));
                policykey = new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle", false));
                // Either of these two keys can be null itself, so the key array below may hold
                // null entries.
                applicationKey = regkey == null ? null : new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(regkey, false));
                primaryStoreKey = Config.PrimaryStoreConfigRegistryKey == null ? null : new CachedRegistryKey(Registry.CurrentUser.OpenSubKey(Config.PrimaryStoreConfigRegistryKey, false));

                // The same array, in this order, is handed to every lookup. How the order is
                // weighed is up to ConfigUtils and the stub.
                var keys = new[] { applicationKey, primaryStoreKey, policykey, policylist, systemkey };

                // Passed only to the stub's WithSharedConfig lookups; the plain ConfigUtils calls
                // never see it.
                string[] sharedPolicyKeysToCheck = new string[]
                    {
                        @"Software\Policies\Obrotro\Dazzle",
                    };

                bool storebrowsing = false;
                bool defaultUsed = false;

                // enable by default
                _DontCreateAddRemoveEntry = Config.SelfServiceMode ? _DontCreateAddRemoveEntry : true;

                _AutoInstallSubscribedApps = ConfigUtils.GetBoolValue(keys, pAutoInstallSubscribedApps, _AutoInstallSubscribedApps);
                _AutoRemoveUnsubscribedApps = ConfigUtils.GetBoolValue(keys, pAutoRemoveUnsubscribedApps, _AutoRemoveUnsubscribedApps);
                _UnsubscribeOnUninstall = ConfigUtils.GetBoolValue(keys, pUnsubscribeOnUninstall, _UnsubscribeOnUninstall);
                _UseCategoryAsStartMenuPath = _configUtilsStub.GetBoolValueWithSharedConfig(keys, sharedPolicyKeysToCheck, pUseCategoryAsStartMenuPath, _UseCategoryAsStartMenuPath);
                _UseCategoryAsDesktopPath = _configUtilsStub.GetBoolValueWithSharedConfig(keys, sharedPolicyKeysToCheck, pUseCategoryAsDesktopPath, _UseCategoryAsDesktopPath);
                _UseDifferentPathsforStartmenuAndDesktop = _configUtilsStub.GetBoolValueWithSharedConfig(keys, sharedPolicyKeysToCheck, pUseDifferentPathsforStartmenuAndDesktop, _UseDifferentPathsforStartmenuAndDesktop);
                _UseLegacyIconForFTA = ConfigUtils.GetBoolValue(keys, pLegacyFtaIcons, _UseLegacyIconForFTA);
                _HideStore = ConfigUtils.GetBoolValue(keys, pHideStore, _HideStore);
                // The start-menu folder read here is cleaned by EnsureDirectoryIsNotUnderStartup
                // after all reads finish.
                _StartMenuRootUnderPrograms = _configUtilsStub.GetStringValueWithSharedConfig(keys, sharedPolicyKeysToCheck, pStartMenuDir, _StartMenuRootUnderPrograms, out defaultUsed, out storebrowsing, true, true);
                _DesktopRoot = _configUtilsStub.GetStringValueWithSharedConfig(keys, sharedPolicyKeysToCheck, pDesktopDir, _DesktopRoot, out defaultUsed, out storebrowsing, true, false);
                _PutShortcutsInStartMenu = _configUtilsStub.GetBoolValueWithSharedConfig(keys, sharedPolicyKeysToCheck, pPutShortcutsInStartMenu, _PutShortcutsInStartMenu);
                _PutShortcutsOnDesktop = _configUtilsStub.GetOptionalBoolValueWithSharedConfig(keys, sharedPolicyKeysToCheck, pPutShortcutsOnDesktop, _PutShortcutsOnDesktop);
                _StartMenuNameFormatString = ConfigUtils.GetStringValue(keys, pStartMenuNameFormatString, _StartMenuNameFormatString, out storebrowsing, true, true);
                _DesktopNameFormatString = ConfigUtils.GetStringValue(keys, pDesktopNameFormatString, _DesktopNameFormatString, out storebrowsing, true, true);
                _SilentlyUninstallRemovedResources = ConfigUtils.GetBoolValue(keys, pSilentlyUninstallRemovedResources, _SilentlyUninstallRemovedResources);
                _DontWarnOfRemovedResources = ConfigUtils.GetBoolValue(keys, pDontWarnOfRemovedResources, _DontWarnOfRemovedResources);
                _DontCreateAddRemoveEntry = ConfigUtils.GetBoolValue(keys, pDontCreateAddRemoveEntry, _DontCreateAddRemoveEntry);
                _AutoReinstallModifiedApps = ConfigUtils.GetBoolValue(keys, pAutoReinstallModifiedApps, _AutoReinstallModifiedApps);
                _TreatAsMandatory = _configUtilsStub.GetBoolValueWithSharedConfig(keys, sharedPolicyKeysToCheck, pTreatAsMandatory, _TreatAsMandatory);
                _UseLegacyStore = ConfigUtils.GetBoolValue(keys, pUseLegacyStore, _UseLegacyStore);
                _EnableStartMenuFolder = ConfigUtils.GetBoolValue(keys, pEnableStartMenuFolder, _EnableStartMenuFolder);

                // Blank or whitespace values are left as they are rather than cleaned.
                if(!String.IsNullOrWhiteSpace(_StartMenuRootUnderPrograms))
                    _StartMenuRootUnderPrograms = EnsureDirectoryIsNotUnderStartup(_StartMenuRootUnderPrograms);

                _LaunchTimeout = ConfigUtils.GetTimeSpanValueAsMs(keys, pLaunchTimeout, _LaunchTimeout);
                _connectionLeasingEnabled = ConfigUtils.GetOptionalBoolValue(keys, pAdvancedWorkspaceResiliency);
                // The fallback text is "configDone". If the stored text is not a member name,
                // TryParse leaves configStatus at the enum's default value.
                Enum.TryParse(ConfigUtils.GetStringValue(keys, pStoreConfigStatus, "configDone", out storebrowsing, true, true), out Dazzle.Model.StoreConfigurationStatus configStatus);
                // Assigning through the property rather than the field runs its setter. So every
                // Load writes the status back under regkey when that key exists.
                StoreConfigurationStatus = configStatus;
            }
            finally
            {
                // Disposes whichever wrappers were created. Any that were never reached are still
                // null and are skipped.
                if (policylist != null)
                    policylist.Dispose();
                if (systemkey != null)
                    systemkey.Dispose();
                if (policykey != null)
                    policykey.Dispose();
                if (applicationKey != null)
                    applicationKey.Dispose();
                if (primaryStoreKey != null)
                    primaryStoreKey.Dispose();

                // Because this sits in finally, a failed read is not retried by later getters.
                // Fields read before the failure keep their new values and the rest keep their
                // fallbacks.
                loaded = true;
            }

        }

        /// <summary>
        /// Cleans the path first, then prefixes "_" when it starts with a whole "startup" segment.
        /// For example, "Startup\Tools" becomes "_Startup\Tools" and "startup" becomes "_startup",
        /// but "StartupApps" is unchanged because its eighth character is not a backslash.
        /// </summary>
        public static string EnsureDirectoryIsNotUnderStartup(string folder)
        {
            folder = RemoveSpecialCharacters(folder);

            if (folder.StartsWith("startup", StringComparison.InvariantCultureIgnoreCase))
            {
                // Length 7 means the folder is exactly "startup". Otherwise the eighth character
                // must be a backslash for the prefix to apply.
                if (folder.Length == 7 || folder[7] == '\\')
                {
                    Tracer.Misc.Trace("Warning moving path out of startup group");
                    folder = "_" + folder;
                }
            }

            return folder;
        }

        /// <summary>
        /// Strips invalid path characters one at a time, then every "..\" sequence, then leading
        /// and trailing spaces, backslashes and tabs. For example, " \Apps\ " becomes "Apps".
        /// </summary>
        public static string RemoveSpecialCharacters(string folder)
        {
            char[] specialChars = System.IO.Path.GetInvalidPathChars();
            var pos = folder.IndexOfAny(specialChars);
            // Re-searches after each removal because removing a character shifts the later
            // positions.
            while (pos != -1)
            {
                Tracer.Misc.Trace("Warning removing special character from directory path: {0}", folder[pos]);
                folder = folder.Remove(pos, 1);
                pos = folder.IndexOfAny(specialChars);
            }

            // Loops because one Replace can create a new match. Four dots followed by two
            // backslashes lose the middle "..\" and leave "..\", which the next pass removes.
            while (folder.IndexOf("..\\") != -1)
            {
                Tracer.Misc.Trace("Warning removing ..\\ from directory path (security lockdown)");
                folder = folder.Replace("..\\", "");
            }

            folder = folder.Trim(new char[] { ' ', '\\', '\t' });

            return folder;
        }

        /// <summary>
        /// Stores the value as REG_SZ text, so booleans are saved as "True" or "False". It opens an
        /// existing key for writing and does nothing when regkey is null or the key is absent.
        /// </summary>
        void SetReg(string name, object value)
        {
            if (regkey != null)
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(regkey, true))
                {
                    if (key != null)
                    {
                        key.SetValue(name, value.ToString(), RegistryValueKind.String);
                    }
                }
            }
        }
        #endregion

        #region IProviderSettings Members

        /// <summary>
        /// The setter does not call Load. If it runs before any getter, the first getter still runs
        /// Load, and a value found in any key can replace the one just set.
        /// </summary>
        public bool AutoRemoveUnsubscribedApps
        {
            get { Load(); return _AutoRemoveUnsubscribedApps; }
            set
            {
                _AutoRemoveUnsubscribedApps = value;
                SetReg(pAutoRemoveUnsubscribedApps, value);
            }
        }

        public bool AutoInstallSubscribedApps
        {
            get { Load(); return _AutoInstallSubscribedApps; }
            set
            {
                _AutoInstallSubscribedApps = value;
                SetReg(pAutoInstallSubscribedApps, value);
            }
        }
        public bool UnsubscribeOnUninstall
        {
            get { Load(); return _UnsubscribeOnUninstall; }
            set
            {
                _UnsubscribeOnUninstall = value;
                SetReg(pUnsubscribeOnUninstall, value);
            }
        }
        /// <summary>
        /// Read-only properties from here on expose the values Load produced; they have no registry
        /// write-back.
        /// </summary>
        public bool UseCategoryAsStartMenuPath { get { Load(); return _UseCategoryAsStartMenuPath; } }
        public bool UseCategoryAsDesktopPath { get { Load(); return _UseCategoryAsDesktopPath; } }

        public bool UseDifferentPathsforStartmenuAndDesktop { get { Load(); return _UseDifferentPathsforStartmenuAndDesktop; } }
        public bool UseLegacyIconForFTA { get { Load(); return _UseLegacyIconForFTA; } }

        public string StartMenuRootUnderPrograms { get { Load(); return _StartMenuRootUnderPrograms; } }
        public string DesktopRoot { get { Load(); return _DesktopRoot; } }

        public string DesktopNameFormatString { get { Load(); return _DesktopNameFormatString; } }
        public string StartMenuNameFormatString { get { Load(); return _StartMenuNameFormatString; } }

        public bool HideStore
        {
            get { Load(); return _HideStore; }
            set
            {
                _HideStore = value;
                SetReg(pHideStore, value);
            }
        }
        public bool PutShortcutsInStartMenu { get { Load(); return _PutShortcutsInStartMenu; } }
        public bool? PutShortcutsOnDesktop { get { Load(); return _PutShortcutsOnDesktop; } }

        public bool SilentlyUninstallRemovedResources { get { Load(); return _SilentlyUninstallRemovedResources; } }
        public bool DontWarnOfRemovedResources { get { Load(); return _DontWarnOfRemovedResources; } }
        public bool DontCreateAddRemoveEntry { get { Load(); return _DontCreateAddRemoveEntry; } }
        public bool AutoReinstallModifiedApps { get { Load(); return _AutoReinstallModifiedApps; } }

        public bool TreatAsMandatory { get { Load(); return _TreatAsMandatory; } }
        public bool UseLegacyStore { get { Load(); return _UseLegacyStore; } }

        /// <summary>
        /// Plain in-memory flag that never triggers Load, unlike the other properties.
        /// </summary>
        public bool IsMandatory { get => _IsMandatory; set => _IsMandatory = value; }

        public bool EnableStartMenuFolder { get { Load(); return _EnableStartMenuFolder; } }

        public TimeSpan LaunchTimeout { get { Load(); return _LaunchTimeout; } }

        /// <summary>
        /// Null from Load counts as false, and the result also requires
        /// Config.ConnectionLeasingEnabled to be true.
        /// </summary>
        public bool ConnectionLeasingEnabled
        {
            get
            {
                Load();
                // The direct re-read happens on every get until a value is found, and only when a
                // primary store key path is configured.
                if (!_connectionLeasingEnabled.HasValue && !String.IsNullOrWhiteSpace(Config.PrimaryStoreConfigRegistryKey))
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Config.PrimaryStoreConfigRegistryKey, true))
                    {
                        var regValue = key?.GetValue(pAdvancedWorkspaceResiliency);
                        if (regValue != null)
                        {
                            // A string that fails to parse yields false. That false is cached, so
                            // later gets stop re-reading.
                            bool.TryParse((string)regValue, out bool value);
                            _connectionLeasingEnabled = value;
                        }
                    }    
                }

                return _connectionLeasingEnabled.GetValueOrDefault() && Config.ConnectionLeasingEnabled;
            }
        }

        /// <summary>
        /// The setter persists the member name as text, matching how Load parses it back with
        /// Enum.TryParse.
        /// </summary>
        public Dazzle.Model.StoreConfigurationStatus StoreConfigurationStatus
        {
            get { Load(); return _storeConfigStatus; }
            set { _storeConfigStatus = value; SetReg(pStoreConfigStatus, value.ToString()); }
        }
        Dazzle.Model.StoreConfigurationStatus _storeConfigStatus;

        #endregion

        /// <summary>
        /// Created on first access with a null regkey. Its setters therefore never persist
        /// anything, and Load reads only the shared and primary store keys.
        /// </summary>
        static Dazzle.Model.IProviderSettings _default;
        public static Dazzle.Model.IProviderSettings Default
        {
            get
            {
                if (_default is null)
                    _default = new ProviderSettings(null);
                return _default;
            }
        }
    }
}
