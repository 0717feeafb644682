/*
 * A WPF window of a fixed size that tracks the X-axis DPI of its monitor. It reads the DPI once
 * its native handle exists. It then hooks its window procedure and updates the value on each
 * DPI-change message. DPIChanged fires after every update.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace NativeHelpers
{
    public static class WinMessageHelper
    {
        public const int WM_CLOSE = 0x0010;
        /// <summary>
        /// Sent when the window's DPI changes; its wParam carries the new DPI.
        /// </summary>
        public const int WM_DPICHANGED = 0x02E0;
    }

    /// <summary>
    /// A window of a fixed size that knows the DPI of the monitor it is on (WpfDPI) and tells when it changes.
    /// </summary>
    public class DockerDPIWindow : Window
    {
        public DockerDPIWindow(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double WpfDPI { get; private set; }

        public event EventHandler DPIChanged;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // Needs a presentation source, which exists only once the native window has been
            // created.
            WpfDPI = VisualTreeHelper.GetDpi(this).PixelsPerInchX;
            // The hook needs the HWND, which exists only from OnSourceInitialized onward.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle)?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WinMessageHelper.WM_DPICHANGED)
            {
                // The low word of wParam is the X-axis DPI; for example 144 at 150% scaling.
                WpfDPI = wParam.ToInt32() & 0xFFFF;
                DPIChanged?.Invoke(this, EventArgs.Empty);
            }
            // handled stays false, so every message, including the DPI change, still reaches WPF's
            // own handling.
            return IntPtr.Zero;
        }
    }
}
