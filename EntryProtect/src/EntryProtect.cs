/*
 * Exposes a native protection client library to managed code through one static class whose
 * members all follow the same path. getEPClientModule finds the already-loaded epclient32.dll or
 * epclient64.dll, then one export is resolved by its ordinal number, wrapped in a matching cdecl
 * delegate and called, and a false result is turned into an exception. Nothing is cached, so every
 * call repeats the lookup and no state is kept on the managed side. Several methods and setters
 * map ERROR_ACCESS_DENIED from the native call to ApiKeyCheckException and other failures to
 * Win32Exception; the property setters routed through ordinal 25, protect and the getters do not.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// This exception is thrown when a method requires ApiKey to be set and ApiKey is not correct.
/// </summary>
public class ApiKeyCheckException : UnauthorizedAccessException
{
    /// <summary>
    /// Default constructor.
    /// </summary>
    public ApiKeyCheckException()
    {
    }

    /// <summary>
    /// A constructor that takes a message to display when catching the exception.
    /// </summary>
    public ApiKeyCheckException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// A constructor that takes a message to display and an inner exception, if any.
    /// </summary>
    public ApiKeyCheckException(string message, Exception inner)
        : base(message, inner)
    {
    }
}

/// <summary> 
/// The EntryProtect class is the main program interface. 
/// </summary> 
public static class EntryProtect
{
    /// <summary> 
    /// This enum contains EPSetModuleFlag() flags
    /// </summary> 
    public enum Flag
    {
        /// <summary> 
        /// When AllowLowLevelKeyboardHook is used, requires EntryProtect.apiKey 
        /// </summary> 
        AllowLowLevelKeyboardHook = 0x01,
        /// <summary> 
        /// When AllowScreenCapture is used, requires EntryProtect.apiKey 
        /// </summary> 
        AllowScreenCapture = 0x04,
        /// <summary> 
        /// When AllowBitBlt is used, requires EntryProtect.apiKey 
        /// </summary> 
        AllowBitBlt = 0x04,
        /// <summary> 
        /// When AllowScreenCapturePassthrough is used, requires EntryProtect.apiKey 
        /// </summary> 
        AllowScreenCapturePassthrough = 0x800
    }

    private const int ERROR_SUCCESS = 0;
    private const int MAX_PATH = 260;

    private static UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
    private static int ERROR_ACCESS_DENIED = 5;
    private const int KEY_QUERY_VALUE = 0x0001;
    private const int KEY_WOW64_32KEY = 0x0200;

    /// <summary>
    /// Indexes for GetSystemMetrics giving the width and height of a small icon, which the icon
    /// setter resizes to.
    /// </summary>
    private const int SM_CXSMICON = 49;
    private const int SM_CYSMICON = 50;

    /// <summary>
    /// Binds GetProcAddress with an integer in place of a name; Windows treats a value whose high
    /// word is zero as an export ordinal, which is how every member below picks a native function
    /// by number.
    /// </summary>
    [DllImport("kernel32", EntryPoint = "GetProcAddress", SetLastError = true)]
    private static extern IntPtr GetProcAddressOrdinal(IntPtr hModule, Int32 ordinal);

    /// <summary>
    /// Returns a module already mapped into the process without loading it or adding a reference,
    /// so the client DLL must be loaded by other means before any member here works; SetLastError
    /// lets the Win32Exception thrown on a zero handle report why.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    static extern IntPtr GetModuleHandle(string moduleName);

    [DllImport("kernel32.dll", EntryPoint = "LoadLibraryEx", SetLastError = true)]
    static extern IntPtr LoadLibraryEx(string fileName, IntPtr reserved, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx")]
    private static extern int RegOpenKeyEx(UIntPtr key, string subKey, uint options, int sam, out IntPtr phkResult);

    [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx")]
    private static extern int RegQueryValueEx(IntPtr key, string valueName, int reserved, out uint type, StringBuilder data, ref uint cbData);

    [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
    private static extern int RegCloseKey(IntPtr key);

    /// <summary>
    /// Used only by the icon setter, to read the small-icon size.
    /// </summary>
    [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
    private static extern int GetSystemMetrics(int index);

    /// <summary>
    /// Calls ordinal 1 with both switches at once; unlike the enable and showScrambler setters, a
    /// false result becomes a plain Exception with no error code and no ApiKeyCheckException
    /// mapping.
    /// </summary>
    [System.Obsolete("protect is deprecated, please use enable, showScrambler instead.")]
    public static void protect(bool enable, bool showScrambler)
    {
        // A zero handle means the client DLL for this process's bitness is not loaded;
        // Win32Exception without arguments reads the last error that GetModuleHandle saved.
        IntPtr hModule = getEPClientModule();
        if (hModule == default(IntPtr))
            throw new Win32Exception();

        // A zero address means the loaded DLL has no export with this ordinal, and the exception
        // carries GetProcAddress's last error.
        IntPtr procAddress = GetProcAddressOrdinal(hModule, 1);
        if (procAddress == default(IntPtr))
            throw new Win32Exception();

        // The delegate type must match the export's arguments and cdecl convention exactly; a
        // mismatch corrupts the arguments or stack rather than failing cleanly.
        EPProtect epProtect = (EPProtect)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPProtect));
        if (!epProtect(enable, showScrambler))
            throw new Exception();
    }

    /// <summary>
    /// Getter and setter use different exports: ordinal 3 reports the state and ordinal 2 changes
    /// it.
    /// </summary>
    public static bool enable
    {
        get
        {
            IntPtr hModule = getEPClientModule();
            if (hModule == default(IntPtr))
                throw new Win32Exception();

            IntPtr procAddress = GetProcAddressOrdinal(hModule, 3);
            if (procAddress == default(IntPtr))
                throw new Win32Exception();
            
            EPIsEnabled epIsEnabled = (EPIsEnabled)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPIsEnabled));
            // The result is returned as is with no error check, so a false here is never turned
            // into an exception.
            return epIsEnabled();
        }

        set
        {
            IntPtr hModule = getEPClientModule();
            if (hModule == default(IntPtr))
                throw new Win32Exception();

            IntPtr procAddress = GetProcAddressOrdinal(hModule, 2);
            if (procAddress == default(IntPtr))
                throw new Win32Exception();

            EPEnable epEnable = (EPEnable)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPEnable));
            if (!epEnable(value))
            {
                // GetLastWin32Error reads the value saved right after the delegate call because
                // EPEnable is declared with SetLastError; ERROR_ACCESS_DENIED (5) is treated as a
                // failed API key check, and any other code becomes a Win32Exception carrying it.
                if (Marshal.GetLastWin32Error() == ERROR_ACCESS_DENIED)
                    throw new ApiKeyCheckException();

                throw new Win32Exception();
            }
        }
    }

    /// <summary>
    /// Write-only: ordinal 24 toggles the scrambler and there is no getter to read the value back.
    /// </summary>
    public static bool showScrambler
    {
        set
        {
            IntPtr hModule = getEPClientModule();
            if (hModule == default(IntPtr))
                throw new Win32Exception();

            IntPtr procAddress = GetProcAddressOrdinal(hModule, 24);
            if (procAddress == default(IntPtr))
                throw new Win32Exception();

            EPShowScrambler epShowScrambler = (EPShowScrambler)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPShowScrambler));
            if (!epShowScrambler(value))
            {
                if (Marshal.GetLastWin32Error() == ERROR_ACCESS_DENIED)
                    throw new ApiKeyCheckException();

                throw new Win32Exception();
            }
        }
    }

    /// <summary>
    /// Ordinal 13 receives both switches in a single call; failures are mapped the same way as in
    /// the enable setter.
    /// </summary>
    public static void disableScreenshots(bool disableScreenshots, bool disableSnapshots)
    {
        IntPtr hModule = getEPClientModule();
        if (hModule == default(IntPtr))
            throw new Win32Exception();

        IntPtr procAddress = GetProcAddressOrdinal(hModule, 13);
        if (procAddress == default(IntPtr))
            throw new Win32Exception();

        EPDisableScreenshots epDisableScreenshots = (EPDisableScreenshots)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPDisableScreenshots));
        if (!epDisableScreenshots(disableScreenshots, disableSnapshots))
        {
            if (Marshal.GetLastWin32Error() == ERROR_ACCESS_DENIED)
                throw new ApiKeyCheckException();

            throw new Win32Exception();
        }
    }

    /// <summary>
    /// The enum value crosses as its raw uint, for example Flag.AllowScreenCapturePassthrough goes
    /// as 0x800, and both strings go as UTF-16 pointers per the LPWStr marshalling on
    /// EPSetModuleFlagW.
    /// </summary>
    public static void setModuleFlag(Flag flag, string moduleName, string modulePublisher)
    {
        IntPtr hModule = getEPClientModule();
        if (hModule == default(IntPtr))
            throw new Win32Exception();

        IntPtr procAddress = GetProcAddressOrdinal(hModule, 31);
        if (procAddress == default(IntPtr))
            throw new Win32Exception();

        EPSetModuleFlagW epSetModuleFlag = (EPSetModuleFlagW)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPSetModuleFlagW));
        if (!epSetModuleFlag((uint)flag, moduleName, modulePublisher))
        {
            if (Marshal.GetLastWin32Error() == ERROR_ACCESS_DENIED)
                throw new ApiKeyCheckException();

            throw new Win32Exception();
        }
    }

    /// <summary>
    /// Counterpart of setModuleFlag through ordinal 29; it identifies the module by name only, with
    /// no publisher.
    /// </summary>
    public static void unsetModuleFlag(Flag flag, string moduleName)
    {
        IntPtr hModule = getEPClientModule();
        if (hModule == default(IntPtr))
            throw new Win32Exception();

        IntPtr procAddress = GetProcAddressOrdinal(hModule, 29);
        if (procAddress == default(IntPtr))
            throw new Win32Exception();

        EPUnsetModuleFlagW epUnsetModuleFlag = (EPUnsetModuleFlagW)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPUnsetModuleFlagW));
        if (!epUnsetModuleFlag((uint)flag, moduleName))
        {
            if (Marshal.GetLastWin32Error() == ERROR_ACCESS_DENIED)
                throw new ApiKeyCheckException();

            throw new Win32Exception();
        }
    }

    public static string version
    {
        get
        {
            IntPtr hModule = getEPClientModule();
            if (hModule == default(IntPtr))
                throw new Win32Exception();

            IntPtr procAddress = GetProcAddressOrdinal(hModule, 19);
            if (procAddress == default(IntPtr))
                throw new Win32Exception();

            // Ordinal 19 fills a 16-character UTF-16 buffer and the capacity, 16, is passed as the
            // length so the native side knows the limit; the int it returns is ignored, so a
            // failure is not reported and the buffer content is returned regardless.
            StringBuilder version = new StringBuilder(16);
            EPGetVersion epGetVersion = (EPGetVersion)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPGetVersion));
            epGetVersion(version, version.Capacity);

            return version.ToString();
        }
    }
    /// <summary>
    /// Ordinals 20 and 21 start and stop native logging; both take no arguments and map failures
    /// like the enable setter.
    /// </summary>
    public static void startLogging()
    {
        IntPtr hModule = getEPClientModule();
        if (hModule == default(IntPtr))
            throw new Win32Exception();

        IntPtr procAddress = GetProcAddressOrdinal(hModule, 20);
        if (procAddress == default(IntPtr))
            throw new Win32Exception();

        EPStartLogging epStartLogging = (EPStartLogging)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPStartLogging));
        if (!epStartLogging())
        {
            if (Marshal.GetLastWin32Error() == ERROR_ACCESS_DENIED)
                throw new ApiKeyCheckException();

            throw new Win32Exception();
        }
    }
    
    public static void stopLogging()
    {
        IntPtr hModule = getEPClientModule();
        if (hModule == default(IntPtr))
            throw new Win32Exception();

        IntPtr procAddress = GetProcAddressOrdinal(hModule, 21);
        if (procAddress == default(IntPtr))
            throw new Win32Exception();

        EPStopLogging epStopLogging = (EPStopLogging)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPStopLogging));
        if (!epStopLogging())
        {
            if (Marshal.GetLastWin32Error() == ERROR_ACCESS_DENIED)
                throw new ApiKeyCheckException();

            throw new Win32Exception();
        }
    }

    public static System.Drawing.Icon icon
    {
        set
        {
            IntPtr hModule = getEPClientModule();
            if (hModule == default(IntPtr))
                throw new Win32Exception();

            IntPtr procAddress = GetProcAddressOrdinal(hModule, 25);
            if (procAddress == default(IntPtr))
                throw new Win32Exception();

            EPSetProperty setProperty = (EPSetProperty)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPSetProperty));

            bool success = false;
            if (value != null)
            {
                // The icon is resized to the system small-icon size, for example 16 by 16 at
                // standard scaling, before its handle goes to property 0 of ordinal 25.
                int width = GetSystemMetrics(SM_CXSMICON);
                int height = GetSystemMetrics(SM_CYSMICON);

                System.Drawing.Icon resizedIcon = new System.Drawing.Icon(value, width, height);
                success = setProperty(0 /* icon_handle */, resizedIcon.Handle);
            }
            else
            {
                // A null icon clears the property by sending a zero handle.
                success = setProperty(0 /* icon_handle */, IntPtr.Zero);
            }

            // Failures from ordinal 25 are never mapped to ApiKeyCheckException; the same holds in
            // the apiKey and noSWDA setters.
            if (!success)
                throw new Win32Exception();
        }
    }

    public static string apiKey
    {
        set
        {
            IntPtr hModule = getEPClientModule();
            if (hModule == default(IntPtr))
                throw new Win32Exception();

            IntPtr procAddress = GetProcAddressOrdinal(hModule, 25);
            if (procAddress == default(IntPtr))
                throw new Win32Exception();

            EPSetProperty setProperty = (EPSetProperty)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPSetProperty));

            bool success = false;
            if (value != null)
            {
                // The key is copied to an unmanaged ANSI buffer that is freed as soon as
                // setProperty returns, so the pointer is valid only during that call.
                IntPtr uncValue = Marshal.StringToHGlobalAnsi(value);
                success = setProperty(4 /* apikey_handle */, uncValue);
                Marshal.FreeHGlobal(uncValue);
            }
            else
            {
                // Null is sent to property 4 as a zero pointer instead of a string.
                success = setProperty(4 /* apikey_handle */, IntPtr.Zero);
            }

            if (!success)
                throw new Win32Exception();
        }
    }

    public static bool noSWDA
    {
        set
        {
            IntPtr hModule = getEPClientModule();
            if (hModule == default(IntPtr))
                throw new Win32Exception();

            IntPtr procAddress = GetProcAddressOrdinal(hModule, 25);
            if (procAddress == default(IntPtr))
                throw new Win32Exception();

            EPSetProperty setProperty = (EPSetProperty)Marshal.GetDelegateForFunctionPointer(procAddress, typeof(EPSetProperty));
            // Property 5 gets the boolean as a pointer-sized value, 1 for true and 0 for false,
            // rather than a pointer to data.
            if (!setProperty(5 /* no_swda */, value ? (IntPtr)1 : IntPtr.Zero))
                throw new Win32Exception();
        }
    }

    private static IntPtr getEPClientModule()
    {
        // Picks the DLL name by process bitness, so a 64-bit process looks only for epclient64.dll
        // and a 32-bit one only for epclient32.dll.
        return GetModuleHandle(Environment.Is64BitProcess ? "epclient64.dll" : "epclient32.dll");
    }

    #region Delegate function prototypes

    /// <summary>
    /// Each delegate mirrors one export; bool parameters and results marshal as 4-byte Win32 BOOL
    /// values by default, and SetLastError makes the runtime save the native last error so
    /// GetLastWin32Error and Win32Exception can read it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
    private delegate bool EPDisableScreenshots(bool disableScreenshots, bool disableSnapshots);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
    private delegate bool EPEnable(bool enable);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
    private delegate int EPGetVersion([MarshalAs(UnmanagedType.LPWStr)] StringBuilder version, Int32 length);

    /// <summary>
    /// The only prototype without SetLastError, matching the enable getter that never checks
    /// errors.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate bool EPIsEnabled();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
    private delegate bool EPProtect(bool enable, bool showScrambler);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
    private delegate bool EPSetModuleFlagW(uint flag, [MarshalAs(UnmanagedType.LPWStr)] string moduleName, [MarshalAs(UnmanagedType.LPWStr)] string modulePublisher);

    /// <summary>
    /// Shared by the icon, apiKey and noSWDA setters; propertyId selects what data means: 0 an icon
    /// handle, 4 an ANSI string pointer, 5 a plain 0 or 1 value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
    private delegate bool EPSetProperty(uint propertyId, IntPtr data);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
    private delegate bool EPShowScrambler(bool showScrambler);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
    private delegate bool EPStartLogging();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
    private delegate bool EPStopLogging();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, SetLastError = true)]
    private delegate bool EPUnsetModuleFlagW(uint flag, [MarshalAs(UnmanagedType.LPWStr)] string moduleName);

    #endregion
}
