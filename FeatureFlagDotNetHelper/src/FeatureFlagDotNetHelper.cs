/*
 * Exposes feature-flag queries answered by a native helper DLL to managed callers.
 * GetFeatureFlagHelper hands out one shared instance, and Init must run on it before any query
 * returns a native value. Init finds the DLL in an explicit folder, in the install folder read
 * from the registry, or in two folders relative to the application, loads it with LoadLibrary, and
 * binds each required export to a delegate field through GetProcAddress. Binding is all or
 * nothing: if any export is missing, no delegate is assigned and Init returns false. Each public
 * query calls its delegate when it is bound and otherwise, or when the call throws, returns a
 * fixed default, true for some flags and false for others.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace FeatureFlagDotNetHelper
{
    /// <summary>
    /// Sealed with a private constructor that only GetFeatureFlagHelper calls, so callers share the
    /// instance cached in _ClassInstance; its delegate fields stay null until
    /// InitializeFeatureFlagLibrary binds every export in one pass.
    /// </summary>
    public sealed class FeatureFlagDotNetHelper
    {
        /// <summary>
        /// Registry subkey, opened under HKLM and then HKCU, whose InstallFolder value gives the
        /// folder GetInstallPath returns.
        /// </summary>
        public const string CWARegistryLocation = "Software\\Obrotro\\Install\\ICA Client";
        /// <summary>
        /// Name of the value under CWARegistryLocation that holds the install folder text.
        /// </summary>
        public const string CWALaunchLocation = "InstallFolder";
        /// <summary>
        /// Subfolder inserted between a base folder and the DLL name, both for the registry install
        /// folder and for the two application-relative fallbacks.
        /// </summary>
        public const string Receiver = "Receiver";
        /// <summary>
        /// Starts with a backslash so it can follow a folder or the Receiver segment directly;
        /// Receiver + FeatureFlagHelperDLL gives Receiver\FeatureFlagHelper.dll.
        /// </summary>
        public const string FeatureFlagHelperDLL = "\\FeatureFlagHelper.dll";

        /// <summary>
        /// Module handle from LoadLibrary; IntPtr.Zero until a load succeeds, and part of the
        /// already-loaded test at the top of InitializeFeatureFlagLibrary.
        /// </summary>
        IntPtr _hFeatureFlagHelper; //FeatureFlagHelper Dll handler

        /// <summary>
        /// FeatureFlag Dll exports - Begin
        /// </summary>

        [DllImport("kernel32", SetLastError = true)]
        public static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpFileName);
        /// <summary>
        /// Looks up an export by its ANSI name; ExactSpelling stops the marshaler from also trying
        /// suffixed entry names, and a zero result means the export is absent. LoadLibrary above
        /// takes the DLL path as an ANSI string and returns zero on failure.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// Status written by the native lookups through ref parameters or returned directly; it is
        /// marshalled as its integer value, so these numbers have to agree with what the native
        /// exports write.
        /// </summary>
        public enum FEATURE_FLAG_STATUS
        {
            FLAG_FOUND = 0,
            FLAG_NOTFOUND = 1
        };

        // Unmanaged method signature lookup from the feature-flag-helper DLL
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool isFeatureEnabledHandler([In][MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus);
        /// <summary>
        /// Bound to the isFeatureEnabled export: the key goes in as a null-terminated UTF-16
        /// string, the lookup status comes back through the ref parameter, and the bool return,
        /// read as a 4-byte Win32 BOOL, carries the flag state.
        /// </summary>
        isFeatureEnabledHandler _ptrisFeatureEnabledHandler; //isFeatureEnabled() handler

        /// <summary>
        /// Most delegates below share one shape: stdcall, no arguments, and a bool return read as a
        /// 4-byte Win32 BOOL where any non-zero value means true.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool isAuthmanLiteEnabledHandler();
        isAuthmanLiteEnabledHandler _ptrisAuthmanLiteEnabledHandler; //isAuthmanLiteEnabled() handler

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool isLongLivedTokenEnabledHandler();
        isLongLivedTokenEnabledHandler _ptrisLongLivedTokenEnabledHandler;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool isConnectionLeaseEnabledHandler();
        isConnectionLeaseEnabledHandler _ptrisConnectionLeaseEnabledHandler; //isConnectionLeaseEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool isSentryCrashReportingEnabledHandler();
        isSentryCrashReportingEnabledHandler _ptrisSentryCrashReportingEnabledHandler; //isSentryCrashReportingEnabled()

        /// <summary>
        /// From here the attributes omit CharSet; with no string parameters this leaves the
        /// marshaling of the bool return unchanged.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isIcaFileInMemoryEnabledHandler();
        isIcaFileInMemoryEnabledHandler _ptrisIcaFileInMemoryEnabledHandler; //isIcaFileInMemoryEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isSendNetworkInfoToCASEnabledHandler();
        isSendNetworkInfoToCASEnabledHandler _ptrisSendNetworkInfoToCASEnabledHandler; //isSendNetworkInfoToCASEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isHTTPRedirectionEnabledHandler();
        isHTTPRedirectionEnabledHandler _ptrisHTTPRedirectionEnabledHandler; //isHTTPRedirectionEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool isUserAgentControllerEnabledHandler();
        isUserAgentControllerEnabledHandler _ptrisUserAgentControllerEnabledHandler; //isUserAgentControllerEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate bool isTokenStoringEnabledHandler();
        isTokenStoringEnabledHandler _ptrisTokenStoringEnabledHandler; //isTokenStoringEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate FEATURE_FLAG_STATUS getFeatureFlagStringValueHandler([In][MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey, [Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagVal, int FlagValSize);
        /// <summary>
        /// Bound to getFeatureFlagStringValue: the key goes in as UTF-16, the native side fills a
        /// caller-owned output buffer whose capacity is passed as FlagValSize, and the return value
        /// is the lookup status rather than the flag.
        /// </summary>
        getFeatureFlagStringValueHandler _ptrgetFeatureFlagStringValueHandler;

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int getFeatureFlagDwordValueHandler([In][MarshalAs(UnmanagedType.LPWStr)] StringBuilder strFlagKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus);
        /// <summary>
        /// Bound to getFeatureFlagDwordValue: the flag's integer value is the return value, and
        /// found or not-found comes back through the ref status.
        /// </summary>
        getFeatureFlagDwordValueHandler _ptrgetFeatureFlagDwordValueHandler;

        /// <summary>
        /// Shared instance, created on the first GetFeatureFlagHelper call and reused after that.
        /// </summary>
        static FeatureFlagDotNetHelper _ClassInstance = null;

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isProxyAuthUIEnabledHandler();
        isProxyAuthUIEnabledHandler _ptrisProxyAuthUIEnabledHandler; //isProxyAuthUIEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isConfigAccountFromSelfServiceEnabledHandler();
        isConfigAccountFromSelfServiceEnabledHandler _ptrisConfigAccountFromSelfServiceEnabledHandler; //isConfigAccountFromSelfServiceEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetUpdaterChannelingConfigHandler();
        /// <summary>
        /// Unlike the flag delegates, this export returns an int, which GetUpdaterChannelingConfig
        /// passes back unchanged.
        /// </summary>
        GetUpdaterChannelingConfigHandler _ptrGetUpdaterChannelingConfigHandler; //GetUpdaterChannelingConfig()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isSoftwareRenderingEnabledforSelfServiceHandler();
        isSoftwareRenderingEnabledforSelfServiceHandler _ptrisSoftwareRenderingEnabledforSelfServiceHandler; //isSoftwareRenderingEnabledforSelfService()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isAnalyticsBufferingEnabledHandler();
        isAnalyticsBufferingEnabledHandler _ptrisAnalyticsBufferingEnabledHandler; //isAnalyticsBufferingEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isAccountMigrationEnabledHandler();
        isAccountMigrationEnabledHandler _ptrisAccountMigrationEnabledHandler; //isAccountMigrationEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isEdgeWebviewEnabledHandler();
        isEdgeWebviewEnabledHandler _ptrisEdgeWebviewEnabledHandler; //isEdgeWebviewEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isSilentAutoUpdateEnabledHandler();
        isSilentAutoUpdateEnabledHandler _ptrisSilentAutoUpdateEnabledHandler; //isSilentAutoUpdateEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isOverLayGreyScreenRemovalEnabledHandler();
        isOverLayGreyScreenRemovalEnabledHandler _ptrisOverLayGreyScreenRemovalEnabledHandler; //isOverLayGreyScreenRemovalEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool UseWorkspaceBrowserAsSystemBrowserHandler();
        UseWorkspaceBrowserAsSystemBrowserHandler _ptrUseWorkspaceBrowserAsSystemBrowserHandler; //UseWorkspaceBrowserAsSystemBrowser()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isWorkspaceBrowserSSOEnabledHandler();
        isWorkspaceBrowserSSOEnabledHandler _ptrisWorkspaceBrowserSSOEnabledHandler; //isWorkspaceBrowserSSOEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isJumpListSupportEnabledHandler();
        isJumpListSupportEnabledHandler _ptrisJumpListSupportEnabledHandler; //isJumpListSupportEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isStartMenuActionsSupportEnabledHandler();
        isStartMenuActionsSupportEnabledHandler _ptrisStartMenuActionsSupportEnabledHandler; //isStartMenuActionsSupportEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isReconnectionPromptEnabledHandler();
        isReconnectionPromptEnabledHandler _ptrisReconnectionPromptEnabledHandler; //isReconnectionPromptEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isNewLaunchExpEnabledHandler();
        isNewLaunchExpEnabledHandler _ptrisNewLaunchExpEnabledHandler; //isNewLaunchExpEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isPerformanceInstrumentationEnabledHandler();
        isPerformanceInstrumentationEnabledHandler _ptrisPerformanceInstrumentationEnabledHandler; //isPerformanceInstrumentationEnabled()

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool isAppProtectionAntiDllInjectionEnabledHandler();
        isAppProtectionAntiDllInjectionEnabledHandler _ptrisAppProtectionAntiDllInjectionEnabledHandler; //isAppProtectionAntiDllInjectionEnabled()
        /// <summary>
        /// FeatureFlag Dll exports - End
        /// </summary>


        //Get the installation location from Windows Registry
        public static string GetInstallPath()
        {

            //Get Installation Folder from Windows Registeries
            try
            {
                // Reads InstallFolder under HKLM first and uses HKCU only when the HKLM key or its
                // value is absent. Any exception, such as a registry read that is denied, ends in
                // an empty string, which InitializeFeatureFlagLibrary treats as having no install
                // folder.
                string sDir = "";

                // Read path where receiver is installed under HKLM
                using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(CWARegistryLocation))
                {
                    // The null-conditional covers a missing HKLM key, so a missing key and a
                    // missing value both take the HKCU branch.
                    if (key?.GetValue(CWALaunchLocation) != null)
                        sDir = key.GetValue(CWALaunchLocation).ToString();
                    else
                    {
                        //read path where Receiver is installed Under HKCU
                        using (RegistryKey key1 = Registry.CurrentUser.OpenSubKey(CWARegistryLocation))
                        {
                            // Only the HKCU key is tested here; any exception while reading or
                            // converting its value is caught below and turns into an empty result.
                            if (key1 != null)
                                sDir = key1.GetValue(CWALaunchLocation).ToString();
                        }
                    }
                }

                // Empty when neither hive has the key; otherwise the stored text is returned as it
                // is, with no separator added, and the caller uses it as a path prefix.
                return sDir;
            }
            catch (Exception)
            {
                return "";
            }
        }

        //Initialize class members
        private FeatureFlagDotNetHelper()
        {
            // Starts unloaded; the delegate fields keep their null defaults, so a query made
            // before a successful Init returns its fixed default.
            _hFeatureFlagHelper = IntPtr.Zero;
        }

        //Load FeatureFlagHelper dll and initialize dll exporte unmanaged methods delegates
        private bool InitializeFeatureFlagLibrary(string path)
        {
            //If Library is already loaded, return
            if (_hFeatureFlagHelper != IntPtr.Zero &&
                _ptrisFeatureEnabledHandler != null &&
                _ptrisAuthmanLiteEnabledHandler != null &&
                _ptrisLongLivedTokenEnabledHandler != null &&
                _ptrisConnectionLeaseEnabledHandler != null &&
                _ptrgetFeatureFlagStringValueHandler != null && 
                _ptrgetFeatureFlagDwordValueHandler != null && 
                _ptrisSentryCrashReportingEnabledHandler != null && 
                _ptrisIcaFileInMemoryEnabledHandler != null && 
                _ptrisSendNetworkInfoToCASEnabledHandler != null &&
                _ptrisHTTPRedirectionEnabledHandler != null &&
                _ptrisUserAgentControllerEnabledHandler != null &&
                _ptrisTokenStoringEnabledHandler != null &&
                _ptrisConfigAccountFromSelfServiceEnabledHandler != null &&
                _ptrisProxyAuthUIEnabledHandler != null &&
                _ptrGetUpdaterChannelingConfigHandler != null &&
                _ptrisSoftwareRenderingEnabledforSelfServiceHandler != null &&
                _ptrisEdgeWebviewEnabledHandler != null &&
                _ptrisAnalyticsBufferingEnabledHandler != null &&
                _ptrisAccountMigrationEnabledHandler != null &&
                _ptrisOverLayGreyScreenRemovalEnabledHandler != null &&
                _ptrisSilentAutoUpdateEnabledHandler != null &&
                _ptrUseWorkspaceBrowserAsSystemBrowserHandler != null &&
                _ptrisJumpListSupportEnabledHandler != null &&
                _ptrisStartMenuActionsSupportEnabledHandler != null &&
                _ptrisReconnectionPromptEnabledHandler != null &&
                _ptrisWorkspaceBrowserSSOEnabledHandler != null &&
                _ptrisNewLaunchExpEnabledHandler != null &&
                _ptrisPerformanceInstrumentationEnabledHandler != null &&
                _ptrisAppProtectionAntiDllInjectionEnabledHandler != null
                ) 
                return true;

            // The test above returns true only when the handle and every delegate field are set,
            // so repeated Init calls after success do no work. Reaching this line means something
            // is unset, and the whole search and binding run again; bdllstatus stays false unless
            // every export binds.
            bool bdllstatus = false;
            try
            {
                //Load Library from Receiver install path
                if (path == "")
                {
                    // An empty path means the caller named no folder, so the install folder from
                    // the registry is used.
                    string sDir = GetInstallPath();
                    if (!string.IsNullOrEmpty(sDir))
                    {
                        // Example: an install folder stored as C:\Apps\ gives
                        // C:\Apps\Receiver\FeatureFlagHelper.dll; no separator is inserted before
                        // Receiver, so the stored folder has to end with one.
                        string strPath = sDir + Receiver + FeatureFlagHelperDLL;
                        _hFeatureFlagHelper = LoadLibrary(strPath);
                    }
                }
                //Load FeatureFlag spec path
                else
                {
                    // An explicit folder skips the Receiver segment: C:\Tools becomes
                    // C:\Tools\FeatureFlagHelper.dll.
                    _hFeatureFlagHelper = LoadLibrary(path + FeatureFlagHelperDLL);
                }
                // Reached when the registry gave no folder or the first load failed, including
                // after an explicit path; the fallbacks search relative to the application's base
                // directory.
                if (_hFeatureFlagHelper == IntPtr.Zero)
                {
                    //Try ../Receiver relative to the application folder
                    string sAppDir = AppDomain.CurrentDomain.BaseDirectory;
                    // Example: a base directory of C:\App\bin\ combines to
                    // C:\App\bin\..\Receiver\FeatureFlagHelper.dll, and GetFullPath collapses it
                    // to C:\App\Receiver\FeatureFlagHelper.dll, beside the application folder.
                    _hFeatureFlagHelper = LoadLibrary(Path.GetFullPath(Path.Combine(sAppDir, "..\\" + Receiver + FeatureFlagHelperDLL)));
                    // Last attempt: C:\App\bin\ gives C:\App\bin\Receiver\FeatureFlagHelper.dll.
                    // If this fails too, the handle stays zero and the method returns false.
                    if (_hFeatureFlagHelper == IntPtr.Zero)
                    {
                        //Try application folder
                        _hFeatureFlagHelper = LoadLibrary(Path.GetFullPath(Path.Combine(sAppDir, Receiver + FeatureFlagHelperDLL)));
                    }
                }

                // Every export is looked up before any delegate is created. A DLL lacking even one
                // export therefore leaves every delegate field unset, although the handle itself
                // stays nonzero.
                if (_hFeatureFlagHelper != IntPtr.Zero)
                {
                    // GetProcAddress matches names literally and with case, so each string must
                    // equal the DLL's exported name exactly.
                    IntPtr intFeatureEnabled = GetProcAddress(_hFeatureFlagHelper, "isFeatureEnabled");
                    IntPtr intAuthmanLiteEnabled = GetProcAddress(_hFeatureFlagHelper, "isAuthmanLiteEnabled");
                    IntPtr intLongLivedTokenEnabled = GetProcAddress(_hFeatureFlagHelper, "isLongLivedTokenEnabled");
                    IntPtr intConnectionLeaseEnabled = GetProcAddress(_hFeatureFlagHelper, "isConnectionLeaseEnabled");
                    IntPtr intSentryCrashEnabled = GetProcAddress(_hFeatureFlagHelper, "isSentryCrashReportingEnabled");
                    IntPtr intIcaFileInMemory = GetProcAddress(_hFeatureFlagHelper, "isIcaFileInMemoryEnabled");
                    IntPtr intSendNetworkInfoToCAS = GetProcAddress(_hFeatureFlagHelper, "isSendNetworkInfoToCASEnabled");
                    IntPtr intHTTPRedirectionEnabled = GetProcAddress(_hFeatureFlagHelper, "isHTTPRedirectionEnabled");
                    IntPtr intUserAgentController = GetProcAddress(_hFeatureFlagHelper, "isUserAgentControllerEnabled");
                    IntPtr intTokenStoring = GetProcAddress(_hFeatureFlagHelper, "isTokenStoringEnabled"); 
                    IntPtr intFeatureFlagStringValue = GetProcAddress(_hFeatureFlagHelper, "getFeatureFlagStringValue");
                    IntPtr intFeatureFlagDwordValue = GetProcAddress(_hFeatureFlagHelper, "getFeatureFlagDwordValue");
                    IntPtr intProxyAuthUIEnabled = GetProcAddress (_hFeatureFlagHelper, "isProxyAuthUIEnabled"); 
                    IntPtr intConfigAccountFromSelfService = GetProcAddress (_hFeatureFlagHelper, "isConfigAccountFromSelfServiceEnabled"); 
                    IntPtr intgetUpdaterChannelingConfig = GetProcAddress (_hFeatureFlagHelper, "GetUpdaterChannelingConfig");
                    IntPtr intSoftwareRenderingEnabledForSelfService = GetProcAddress(_hFeatureFlagHelper, "isSoftwareRenderingEnabledforSelfService");
                    IntPtr intAnalyticsBufferingEnabled = GetProcAddress(_hFeatureFlagHelper, "isAnalyticsBufferingEnabled");
                    IntPtr intAccountMigrationEnabled = GetProcAddress(_hFeatureFlagHelper, "isAccountMigrationEnabled");
                    IntPtr intEdgewebviewEnabled = GetProcAddress(_hFeatureFlagHelper, "isEdgeWebviewEnabled");
                    IntPtr intSilentAutoUpdateEnabled = GetProcAddress(_hFeatureFlagHelper, "isSilentAutoUpdateEnabled");
                    IntPtr intOverlayGreyScreenRemovalEnabled = GetProcAddress(_hFeatureFlagHelper, "isOverLayGreyScreenRemovalEnabled");
                    IntPtr ptrUseWorkspaceBrowserAsSystemBrowser = GetProcAddress(_hFeatureFlagHelper, "UseWorkspaceBrowserAsSystemBrowser");
                    IntPtr intJumpListSupportEnabled = GetProcAddress(_hFeatureFlagHelper, "isJumpListSupportEnabled");
                    IntPtr intStartMenuActionsSupportEnabled = GetProcAddress(_hFeatureFlagHelper, "isStartMenuActionsSupportEnabled");
                    IntPtr intReconnectionPromptEnabled = GetProcAddress(_hFeatureFlagHelper, "isReconnectionPromptEnabled");
                    IntPtr intUseWorkspaceBrowserSSO = GetProcAddress(_hFeatureFlagHelper, "isWorkspaceBrowserSSOEnabled");
                    IntPtr intNewLaunchExpEnabled = GetProcAddress(_hFeatureFlagHelper, "isNewLaunchExpEnabled");
                    IntPtr intPerformanceInstrumentationEnabled = GetProcAddress(_hFeatureFlagHelper, "isPerformanceInstrumentationEnabled");
                    IntPtr intAppProtectionAntiDllInjectionEnabled = GetProcAddress(_hFeatureFlagHelper, "isAppProtectionAntiDllInjectionEnabled");
                    // Adding an export means extending four places in step: the lookups above,
                    // this condition, the assignments below and the already-loaded test at the top
                    // of the method.
                    if (intFeatureEnabled != IntPtr.Zero &&
                        intFeatureFlagStringValue != IntPtr.Zero &&
                        intFeatureFlagDwordValue != IntPtr.Zero &&
                        intAuthmanLiteEnabled != IntPtr.Zero &&
                        intLongLivedTokenEnabled != IntPtr.Zero &&
                        intConnectionLeaseEnabled != IntPtr.Zero &&
                        intSentryCrashEnabled != IntPtr.Zero &&
                        intIcaFileInMemory != IntPtr.Zero &&
                        intSendNetworkInfoToCAS != IntPtr.Zero &&
                        intHTTPRedirectionEnabled != IntPtr.Zero &&
                        intProxyAuthUIEnabled != IntPtr.Zero &&
                        intUserAgentController != IntPtr.Zero &&
                        intConfigAccountFromSelfService != IntPtr.Zero &&
                        intTokenStoring  !=IntPtr.Zero &&
                        intgetUpdaterChannelingConfig != IntPtr.Zero &&
                        intSoftwareRenderingEnabledForSelfService != IntPtr.Zero &&
                        intEdgewebviewEnabled != IntPtr.Zero &&
                        intAnalyticsBufferingEnabled != IntPtr.Zero &&
                        intAccountMigrationEnabled != IntPtr.Zero &&
                        intSilentAutoUpdateEnabled != IntPtr.Zero &&
                        intOverlayGreyScreenRemovalEnabled != IntPtr.Zero &&
                        ptrUseWorkspaceBrowserAsSystemBrowser != IntPtr.Zero &&
                        intUseWorkspaceBrowserSSO != IntPtr.Zero &&
                        intJumpListSupportEnabled != IntPtr.Zero &&
                        intStartMenuActionsSupportEnabled != IntPtr.Zero &&
                        intReconnectionPromptEnabled != IntPtr.Zero &&
                        intNewLaunchExpEnabled != IntPtr.Zero &&
                        intPerformanceInstrumentationEnabled != IntPtr.Zero &&
                        intAppProtectionAntiDllInjectionEnabled != IntPtr.Zero)
                        
                    {
                        // Each pointer is wrapped in a delegate of the matching type, whose
                        // attributes set the calling convention and string marshaling. The
                        // pointer's real native signature is not checked against the delegate
                        // here.
                        _ptrisFeatureEnabledHandler = (isFeatureEnabledHandler)Marshal.GetDelegateForFunctionPointer(intFeatureEnabled, typeof(isFeatureEnabledHandler));
                        _ptrisAuthmanLiteEnabledHandler = (isAuthmanLiteEnabledHandler)Marshal.GetDelegateForFunctionPointer(intAuthmanLiteEnabled, typeof(isAuthmanLiteEnabledHandler));
                        _ptrisLongLivedTokenEnabledHandler = (isLongLivedTokenEnabledHandler)Marshal.GetDelegateForFunctionPointer(intLongLivedTokenEnabled, typeof(isLongLivedTokenEnabledHandler));
                        _ptrisConnectionLeaseEnabledHandler = (isConnectionLeaseEnabledHandler)Marshal.GetDelegateForFunctionPointer(intConnectionLeaseEnabled, typeof(isConnectionLeaseEnabledHandler));
                        _ptrisSentryCrashReportingEnabledHandler = (isSentryCrashReportingEnabledHandler)Marshal.GetDelegateForFunctionPointer(intSentryCrashEnabled, typeof(isSentryCrashReportingEnabledHandler));
                        _ptrisIcaFileInMemoryEnabledHandler = (isIcaFileInMemoryEnabledHandler)Marshal.GetDelegateForFunctionPointer(intIcaFileInMemory, typeof(isIcaFileInMemoryEnabledHandler));
                        _ptrisSendNetworkInfoToCASEnabledHandler = (isSendNetworkInfoToCASEnabledHandler)Marshal.GetDelegateForFunctionPointer(intSendNetworkInfoToCAS, typeof(isSendNetworkInfoToCASEnabledHandler));
                        _ptrisHTTPRedirectionEnabledHandler = (isHTTPRedirectionEnabledHandler)Marshal.GetDelegateForFunctionPointer(intHTTPRedirectionEnabled, typeof(isHTTPRedirectionEnabledHandler));
                        _ptrisUserAgentControllerEnabledHandler = (isUserAgentControllerEnabledHandler)Marshal.GetDelegateForFunctionPointer(intUserAgentController, typeof(isUserAgentControllerEnabledHandler));
                        _ptrisTokenStoringEnabledHandler = (isTokenStoringEnabledHandler)Marshal.GetDelegateForFunctionPointer(intTokenStoring, typeof(isTokenStoringEnabledHandler));
                        _ptrgetFeatureFlagStringValueHandler = (getFeatureFlagStringValueHandler)Marshal.GetDelegateForFunctionPointer(intFeatureFlagStringValue, typeof(getFeatureFlagStringValueHandler));
                        _ptrgetFeatureFlagDwordValueHandler = (getFeatureFlagDwordValueHandler)Marshal.GetDelegateForFunctionPointer(intFeatureFlagDwordValue, typeof(getFeatureFlagDwordValueHandler));
                        _ptrisProxyAuthUIEnabledHandler = (isProxyAuthUIEnabledHandler)Marshal.GetDelegateForFunctionPointer(intProxyAuthUIEnabled, typeof(isProxyAuthUIEnabledHandler));
                        _ptrisConfigAccountFromSelfServiceEnabledHandler = (isConfigAccountFromSelfServiceEnabledHandler)Marshal.GetDelegateForFunctionPointer(intConfigAccountFromSelfService, typeof(isConfigAccountFromSelfServiceEnabledHandler));
                        _ptrGetUpdaterChannelingConfigHandler = (GetUpdaterChannelingConfigHandler)Marshal.GetDelegateForFunctionPointer(intgetUpdaterChannelingConfig, typeof(GetUpdaterChannelingConfigHandler));
                        _ptrisSoftwareRenderingEnabledforSelfServiceHandler = (isSoftwareRenderingEnabledforSelfServiceHandler)Marshal.GetDelegateForFunctionPointer(intSoftwareRenderingEnabledForSelfService, typeof(isSoftwareRenderingEnabledforSelfServiceHandler));
                        _ptrisAnalyticsBufferingEnabledHandler = (isAnalyticsBufferingEnabledHandler)Marshal.GetDelegateForFunctionPointer(intAnalyticsBufferingEnabled, typeof(isAnalyticsBufferingEnabledHandler));
                        _ptrisAccountMigrationEnabledHandler = (isAccountMigrationEnabledHandler)Marshal.GetDelegateForFunctionPointer(intAccountMigrationEnabled, typeof(isAccountMigrationEnabledHandler));
                        _ptrisEdgeWebviewEnabledHandler = (isEdgeWebviewEnabledHandler)Marshal.GetDelegateForFunctionPointer(intEdgewebviewEnabled, typeof(isEdgeWebviewEnabledHandler));
                        _ptrisSilentAutoUpdateEnabledHandler = (isSilentAutoUpdateEnabledHandler)Marshal.GetDelegateForFunctionPointer(intSilentAutoUpdateEnabled, typeof(isSilentAutoUpdateEnabledHandler));
                        _ptrisOverLayGreyScreenRemovalEnabledHandler = (isOverLayGreyScreenRemovalEnabledHandler)Marshal.GetDelegateForFunctionPointer(intOverlayGreyScreenRemovalEnabled, typeof(isOverLayGreyScreenRemovalEnabledHandler));
                        _ptrUseWorkspaceBrowserAsSystemBrowserHandler = (UseWorkspaceBrowserAsSystemBrowserHandler)Marshal.GetDelegateForFunctionPointer(ptrUseWorkspaceBrowserAsSystemBrowser, typeof(UseWorkspaceBrowserAsSystemBrowserHandler));
                        _ptrisWorkspaceBrowserSSOEnabledHandler = (isWorkspaceBrowserSSOEnabledHandler)Marshal.GetDelegateForFunctionPointer(intUseWorkspaceBrowserSSO, typeof(isWorkspaceBrowserSSOEnabledHandler));
                        _ptrisJumpListSupportEnabledHandler = (isJumpListSupportEnabledHandler)Marshal.GetDelegateForFunctionPointer(intJumpListSupportEnabled, typeof(isJumpListSupportEnabledHandler));
                        _ptrisStartMenuActionsSupportEnabledHandler = (isStartMenuActionsSupportEnabledHandler)Marshal.GetDelegateForFunctionPointer(intStartMenuActionsSupportEnabled, typeof(isStartMenuActionsSupportEnabledHandler));
                        _ptrisReconnectionPromptEnabledHandler = (isReconnectionPromptEnabledHandler)Marshal.GetDelegateForFunctionPointer(intReconnectionPromptEnabled, typeof(isReconnectionPromptEnabledHandler));
                        _ptrisNewLaunchExpEnabledHandler = (isNewLaunchExpEnabledHandler)Marshal.GetDelegateForFunctionPointer(intNewLaunchExpEnabled, typeof(isNewLaunchExpEnabledHandler));
                        _ptrisPerformanceInstrumentationEnabledHandler = (isPerformanceInstrumentationEnabledHandler)Marshal.GetDelegateForFunctionPointer(intPerformanceInstrumentationEnabled, typeof(isPerformanceInstrumentationEnabledHandler));
                        _ptrisAppProtectionAntiDllInjectionEnabledHandler = (isAppProtectionAntiDllInjectionEnabledHandler)Marshal.GetDelegateForFunctionPointer(intAppProtectionAntiDllInjectionEnabled, typeof(isAppProtectionAntiDllInjectionEnabledHandler));
                        // Success is set only after the last delegate is assigned.
                        bdllstatus = true;
                    }
                }
            }
            catch
            {
            }

            // False when no load succeeded, an export was missing or any step threw; a later Init
            // call repeats the full search because the already-loaded test fails.
            return bdllstatus;
        }

        //Get class instance
        public static FeatureFlagDotNetHelper GetFeatureFlagHelper()
        {
            // Creates the instance on first use without loading the DLL, so Init is still needed
            // before queries return native values.
            if (_ClassInstance == null)
            {
                _ClassInstance = new FeatureFlagDotNetHelper();
            }
            return _ClassInstance;
        }

        //Initialize feature flag helper
        public bool Init(string path = "")
        {
           // The default empty path selects the registry install folder. A non-empty path is tried
           // first. Both fall back to the application-relative folders.
           return InitializeFeatureFlagLibrary(path);
        }

        //Check if feature is enabled or not
        public bool isFeatureEnabled(string strFeatureKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus)
        {
            // Defaults to false. When the delegate is unbound or throws, FeatureFlagStatus keeps
            // whatever value the caller passed in, so the caller's initial value is what it reads
            // back.
            bool isFeatureEnabled = false;
            try
            {
                if (_ptrisFeatureEnabledHandler != null)
                {
                    // The key is wrapped in a new StringBuilder on each call to match the
                    // delegate's LPWStr parameter; the native side writes the lookup status
                    // through the ref argument.
                    isFeatureEnabled = _ptrisFeatureEnabledHandler(new StringBuilder(strFeatureKey), ref FeatureFlagStatus);
                }
            }
            catch
            {
            }

            return isFeatureEnabled;
        }
        //Check if authman lite feature is enabled or not
        public bool isAuthmanLiteEnabled()
        {
            // Defaults to true, so an unloaded library or a throwing call reports this flag as
            // enabled.
            bool isAuthmanLiteEnabled = true;
            try
            {
                if (_ptrisAuthmanLiteEnabledHandler != null)
                {
                    isAuthmanLiteEnabled = _ptrisAuthmanLiteEnabledHandler();
                }
            }
            catch
            {
            }

            return isAuthmanLiteEnabled;
        }
        /// <summary>
        /// True default; the native answer is used only when the delegate is bound and the call
        /// returns normally.
        /// </summary>
        public bool isLongLivedTokenEnabled()
        {
            bool isLongLivedTokenEnabled = true;
            try
            {
                if (_ptrisLongLivedTokenEnabledHandler != null)
                {
                    isLongLivedTokenEnabled = _ptrisLongLivedTokenEnabledHandler();
                }
            }
            catch
            {
            }
           
            return isLongLivedTokenEnabled;
        }
        /// <summary>
        /// True by default when the helper library is not bound.
        /// </summary>
        public bool isConnectionLeaseEnabled()
        {
            bool isConnectionLeaseEnabled = true;
            try
            {
                if (_ptrisConnectionLeaseEnabledHandler != null)
                {
                    isConnectionLeaseEnabled = _ptrisConnectionLeaseEnabledHandler();
                }
            }
            catch
            {
            }

            return isConnectionLeaseEnabled;
        }

        //Check if sentry crash reporting is enabled or not
        public bool isSentryCrashReportingEnabled()
        {
            // Enabled by default: without the helper library this flag reads as true.
            bool isSentryCrashReportingEnabled = true;
            try
            {
                if (_ptrisSentryCrashReportingEnabledHandler != null)
                {
                    isSentryCrashReportingEnabled = _ptrisSentryCrashReportingEnabledHandler();
                }
            }
            catch
            {
            }

            return isSentryCrashReportingEnabled;
        }

        /// <summary>
        /// Defaults to false; it returns from inside both the try and the catch, which gives the
        /// same result as returning after the block.
        /// </summary>
        public bool isIcaFileInMemoryEnabled()
        {
            bool isIcaFileInMemoryEnabled = false;
            try
            {
                if (_ptrisIcaFileInMemoryEnabledHandler != null)
                {
                    isIcaFileInMemoryEnabled = _ptrisIcaFileInMemoryEnabledHandler();
                }
                return isIcaFileInMemoryEnabled;
            }
            catch (Exception)
            {
                return isIcaFileInMemoryEnabled;
            }
        }

        /// <summary>
        /// Off by default; an exception leaves the false default in place.
        /// </summary>
        public bool isSendNetworkInfoToCASEnabled()
        {
            bool isSendNetworkInfoToCASEnabled = false;
            try
            {
                if (_ptrisSendNetworkInfoToCASEnabledHandler != null)
                {
                    isSendNetworkInfoToCASEnabled = _ptrisSendNetworkInfoToCASEnabledHandler();
                }
                return isSendNetworkInfoToCASEnabled;
            }
            catch (Exception)
            {
                return isSendNetworkInfoToCASEnabled;
            }
        }

        /// <summary>
        /// Defaults to true when the delegate is unbound or throws.
        /// </summary>
        public bool isTokenStoringEnabled()
        {
            bool isTokenStoringEnabled = true;
            try
            {
                if (_ptrisTokenStoringEnabledHandler != null)
                {
                    isTokenStoringEnabled = _ptrisTokenStoringEnabledHandler();
                }
                return isTokenStoringEnabled;
            }
            catch (Exception)
            {
                return isTokenStoringEnabled;
            }
        }

        /// <summary>
        /// True unless the bound native export returns false.
        /// </summary>
        public bool isHTTPRedirectionEnabled()
        {
            bool isHTTPRedirectionEnabled = true;
            try
            {
                if (_ptrisHTTPRedirectionEnabledHandler != null)
                {
                    isHTTPRedirectionEnabled = _ptrisHTTPRedirectionEnabledHandler();
                }
            }
            catch
            {
            }

            return isHTTPRedirectionEnabled;
        }

        /// <summary>
        /// True default; it returns from inside both the try and the catch.
        /// </summary>
        public bool isUserAgentControllerEnabled()
        {
            bool isUserAgentControllerEnabled = true;
            try
            {
                if (_ptrisUserAgentControllerEnabledHandler != null)
                {
                    isUserAgentControllerEnabled = _ptrisUserAgentControllerEnabledHandler();
                }
                return isUserAgentControllerEnabled;
            }
            catch (Exception)
            {
                return isUserAgentControllerEnabled;
            }
        }
        
        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool isProxyAuthUIEnabled()
        {
            bool isProxyAuthUIEnabled = true;
            try
            {
                if (_ptrisProxyAuthUIEnabledHandler != null)
                {
                    isProxyAuthUIEnabled = _ptrisProxyAuthUIEnabledHandler();
                }
            }
            catch (Exception)
            {
            }

            return isProxyAuthUIEnabled;
        }

        /// <summary>
        /// Defaults to true; the catch swallows any exception from the native call.
        /// </summary>
        public bool isConfigAccountFromSelfServiceEnabled()
        {
            bool isConfigAccountFromSelfServiceEnabled = true;
            try
            {
                if (_ptrisConfigAccountFromSelfServiceEnabledHandler != null)
                {
                    isConfigAccountFromSelfServiceEnabled = _ptrisConfigAccountFromSelfServiceEnabledHandler();
                }
            }
            catch (Exception)
            {
            }

            return isConfigAccountFromSelfServiceEnabled;
        }

        /// <summary>
        /// False by default, so this flag stays off while the helper is unavailable.
        /// </summary>
        public bool isSoftwareRenderingEnabledforSelfService()
        {
            bool isSoftwareRenderingEnabled = false;
            try
            {
                if (_ptrisSoftwareRenderingEnabledforSelfServiceHandler != null)
                {
                    isSoftwareRenderingEnabled = _ptrisSoftwareRenderingEnabledforSelfServiceHandler();
                }
            }
            catch (Exception)
            {
            }

            return isSoftwareRenderingEnabled;
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        public bool isAnalyticsBufferingEnabled()
        {
            bool isAnalyticsBufferingEnabled = true;
            try
            {
                if (_ptrisAnalyticsBufferingEnabledHandler != null)
                {
                    isAnalyticsBufferingEnabled = _ptrisAnalyticsBufferingEnabledHandler();
                }
            }
            catch (Exception)
            {
            }

            return isAnalyticsBufferingEnabled;
        }


        /// <summary>
        /// Returns the flag's text through a 256-character buffer owned by this method. If the
        /// delegate is unbound or throws, the result is an empty string and FeatureFlagStatus keeps
        /// the caller's value.
        /// </summary>
        public string getFeatureFlagStringValue(string strFeatureKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus)
        {
            StringBuilder strFeatureFlagValue = new StringBuilder(256);
            try
            {
                if (_ptrgetFeatureFlagStringValueHandler != null)
                {
                    // The status returned by the native call replaces the caller's value; the text
                    // itself arrives through the output buffer, whose passed size equals its
                    // capacity.
                    FeatureFlagStatus = _ptrgetFeatureFlagStringValueHandler(new StringBuilder(strFeatureKey), strFeatureFlagValue, 256);
                }
            }
            catch
            {
            }

            // After the [Out] marshaling the buffer holds the text the native side wrote, or stays
            // empty when no call happened.
            return strFeatureFlagValue.ToString();
        }

        /// <summary>
        /// Returns 0 when the delegate is unbound or throws. FeatureFlagStatus is left untouched in
        /// those cases, so the caller's initial status is the only way to tell this apart from a
        /// stored 0.
        /// </summary>
        public int getFeatureFlagDwordValue(string strFeatureKey, ref FEATURE_FLAG_STATUS FeatureFlagStatus)
        {
            int FeatureFlagValue = 0;
            try
            {
                if (_ptrgetFeatureFlagDwordValueHandler != null)
                {
                    FeatureFlagValue = _ptrgetFeatureFlagDwordValueHandler(new StringBuilder(strFeatureKey), ref FeatureFlagStatus);
                }
            }
            catch
            {

            }

             return FeatureFlagValue;
        }

        /// <summary>
        /// Passes the native int through; 0 when the library is not bound or the call throws.
        /// </summary>
        public int GetUpdaterChannelingConfig()
        {
            int bucket = 0;
            try
            {
                if (_ptrGetUpdaterChannelingConfigHandler != null)
                {
                    bucket = _ptrGetUpdaterChannelingConfigHandler();
                }
            }
            catch (Exception)
            {
            }

            return bucket;
        }

        /// <summary>
        /// False by default.
        /// </summary>
        public bool isAccountMigrationEnabled()
        {
            bool isAccountMigrationEnabled = false;
            try
            {
                if (_ptrisAccountMigrationEnabledHandler != null)
                {
                    isAccountMigrationEnabled = _ptrisAccountMigrationEnabledHandler();
                }
            }
            catch (Exception)
            {
            }

            return isAccountMigrationEnabled;
        }

        /// <summary>
        /// True by default.
        /// </summary>
        public bool isOverLayGreyScreenRemovalEnabled()
        {
            bool isOverLayGreyScreenRemovalEnabled = true;
            try
            {
                if (_ptrisOverLayGreyScreenRemovalEnabledHandler != null)
                {
                    isOverLayGreyScreenRemovalEnabled = _ptrisOverLayGreyScreenRemovalEnabledHandler();
                }
            }
            catch
            {
            }

            return isOverLayGreyScreenRemovalEnabled;
        }

        /// <summary>
        /// False by default.
        /// </summary>
        public bool isJumpListSupportEnabled()
        {
            bool isJumpListSupportEnabled = false;
            try
            {
                if (_ptrisJumpListSupportEnabledHandler != null)
                {
                    isJumpListSupportEnabled = _ptrisJumpListSupportEnabledHandler();
                }
            }
            catch
            {
            }

            return isJumpListSupportEnabled;
        }

        /// <summary>
        /// False by default.
        /// </summary>
        public bool isStartMenuActionsSupportEnabled()
        {
            bool isStartMenuActionsSupportEnabled = false;
            try
            {
                if (_ptrisStartMenuActionsSupportEnabledHandler != null)
                {
                    isStartMenuActionsSupportEnabled = _ptrisStartMenuActionsSupportEnabledHandler();
                }
            }
            catch
            {
            }

            return isStartMenuActionsSupportEnabled;
        }

        /// <summary>
        /// False by default.
        /// </summary>
        public bool isReconnectionPromptEnabled()
        {
            bool isReconnectionPromptEnabled = false;
            try
            {
                if (_ptrisReconnectionPromptEnabledHandler != null)
                {
                    isReconnectionPromptEnabled = _ptrisReconnectionPromptEnabledHandler();
                }
            }
            catch
            {
            }

            return isReconnectionPromptEnabled;
        }

        /// <summary>
        /// False by default.
        /// </summary>
        public bool isNewLaunchExpEnabled()
        {
            bool isNewLaunchExpEnabled = false;
            try
            {
                if (_ptrisNewLaunchExpEnabledHandler != null)
                {
                    isNewLaunchExpEnabled = _ptrisNewLaunchExpEnabledHandler();
                }
            }
            catch
            {
            }

            return isNewLaunchExpEnabled;
        }

        /// <summary>
        /// True by default when the library is not bound or the call throws.
        /// </summary>
        public bool isEdgeWebviewEnabled()
        {
            bool isEdgeWebviewEnabled = true;
            try
            {
                if (_ptrisEdgeWebviewEnabledHandler != null)
                {
                    isEdgeWebviewEnabled = _ptrisEdgeWebviewEnabledHandler();
                }
            }
            catch (Exception)
            {
            }

            return isEdgeWebviewEnabled;
        }

        /// <summary>
        /// False by default.
        /// </summary>
        public bool isSilentAutoUpdateEnabled()
        {
            bool isSilentAutoUpdateEnabled = false;
            try
            {
                if (_ptrisSilentAutoUpdateEnabledHandler != null)
                {
                    isSilentAutoUpdateEnabled = _ptrisSilentAutoUpdateEnabledHandler();
                }
            }
            catch (Exception)
            {
            }

            return isSilentAutoUpdateEnabled;
        }

        /// <summary>
        /// False by default.
        /// </summary>
        public bool UseWorkspaceBrowserAsSystemBrowser()
        {
            bool UseWorkspaceBrowserAsSystemBrowser = false;
            try
            {
                if (_ptrUseWorkspaceBrowserAsSystemBrowserHandler != null)
                {
                    UseWorkspaceBrowserAsSystemBrowser = _ptrUseWorkspaceBrowserAsSystemBrowserHandler();
                }
            }
            catch (Exception)
            {
            }

            return UseWorkspaceBrowserAsSystemBrowser;
        }

        /// <summary>
        /// False by default.
        /// </summary>
        public bool isWorkspaceBrowserSSOEnabled()
        {
            bool isUseWorkspaceBrowserSSOEnabled = false;
            try
            {
                if (_ptrisWorkspaceBrowserSSOEnabledHandler != null)
                {
                    isUseWorkspaceBrowserSSOEnabled = _ptrisWorkspaceBrowserSSOEnabledHandler();
                }
            }
            catch (Exception)
            {
            }

            return isUseWorkspaceBrowserSSOEnabled;
        }

        /// <summary>
        /// False by default.
        /// </summary>
        public bool isPerformanceInstrumentationEnabled()
        {
            bool isPerformanceInstrumentationEnabled = false;
            try
            {
                if (_ptrisPerformanceInstrumentationEnabledHandler != null)
                {
                    isPerformanceInstrumentationEnabled = _ptrisPerformanceInstrumentationEnabledHandler();
                }
            }
            catch
            {
            }

            return isPerformanceInstrumentationEnabled;

        }

        /// <summary>
        /// False by default.
        /// </summary>
        public bool isAppProtectionAntiDllInjectionEnabled()
        {
            bool isAppProtectionAntiDllInjectionEnabled = false;
            try
            {
                if (_ptrisAppProtectionAntiDllInjectionEnabledHandler != null)
                {
                    isAppProtectionAntiDllInjectionEnabled = _ptrisAppProtectionAntiDllInjectionEnabledHandler();
                }
            }
            catch
            {
            }

            return isAppProtectionAntiDllInjectionEnabled;

        }
    }
}
