/*
 * Wraps three Win32 calls. One registers a window for lid-switch power-setting notifications and
 * keeps the handle so it can be unregistered. Another decodes the WM_POWERBROADCAST setting
 * payload to tell whether the lid closed. The third sets or clears the calling thread's execution
 * state so that the display and system stay on.
 */
using System;
using System.Runtime.InteropServices;

namespace WinDocker
{
    /// <summary>
    /// Lid-switch power notifications for the window, and keeping the display on while casting.
    /// </summary>
    public class LidStatus
    {
        /// <summary>
        /// Not readonly because it is passed by ref to the registration call.
        /// </summary>
        private static Guid GUID_LIDSWITCH_STATE_CHANGE = new Guid("BA3E0F4D-B817-4094-A2D1-D56379E6A0F3");
        private const int PBT_POWERSETTINGCHANGE = 0x8013;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        /// <summary>
        /// Zero while nothing is registered or when registration failed.
        /// </summary>
        private IntPtr _notification = IntPtr.Zero;

        /// <summary>
        /// Data maps only the first byte of the variable-length payload, which is enough for the
        /// lid state.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct POWERBROADCAST_SETTING
        {
            public Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterPowerSettingNotification(IntPtr hRecipient, ref Guid powerSettingGuid, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterPowerSettingNotification(IntPtr handle);

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        public void RegisterLidEventNotifications(IntPtr hwnd)
        {
            // The message arrives at hwnd as WM_POWERBROADCAST, which the window must forward to
            // OnPowerBroadcast.
            _notification = RegisterPowerSettingNotification(hwnd, ref GUID_LIDSWITCH_STATE_CHANGE, DEVICE_NOTIFY_WINDOW_HANDLE);
        }

        public void UnregisterLidEventNotifications()
        {
            // The handle is cleared after unregistering, so a second call does nothing.
            if (_notification != IntPtr.Zero)
            {
                UnregisterPowerSettingNotification(_notification);
                _notification = IntPtr.Zero;
            }
        }

        // True when the WM_POWERBROADCAST message says that the lid was closed.
        public bool OnPowerBroadcast(IntPtr wParam, IntPtr lParam)
        {
            // Other broadcast events, and a missing payload, report that the lid did not close.
            if (wParam.ToInt32() != PBT_POWERSETTINGCHANGE || lParam == IntPtr.Zero)
                return false;
            var setting = (POWERBROADCAST_SETTING)Marshal.PtrToStructure(lParam, typeof(POWERBROADCAST_SETTING));
            // Only this setting with a first data byte of 0 counts; for example, a Data value of 1
            // gives false.
            return setting.PowerSetting == GUID_LIDSWITCH_STATE_CHANGE && setting.Data == 0;
        }

        public void PreventMonitorPowerdown()
        {
            // ES_CONTINUOUS keeps these requirements for the calling thread until the next call.
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }

        public void AllowMonitorPowerdown()
        {
            // ES_CONTINUOUS alone clears the requirements. The execution state belongs to a
            // thread, so this call must come from the same thread as PreventMonitorPowerdown.
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}
