/*
 * Uses xUnit to test the branding helper and the launcher's task dialog against real Windows Forms
 * windows. The first test applies branding first with the install-folder registry value removed
 * and then with it pointing at the folder of TestPaths.Receiver. Without the helper the form must
 * stay untouched; with it the form must get the brand title, a 128×128 big icon, a 16×16 small
 * icon and a pin identity equal to the process name. The second test shows the task dialog on its
 * own thread, finds it among the open forms, presses Cancel and checks the result, then checks
 * that Ok comes back when DISPLAY is unset. Each test resets the process-wide state it changes (a
 * registry value, an environment variable) in a finally block.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Dazzle.Launcher;
using Xunit;
using FeatureFlags = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper;

namespace Dazzle.Tests
{
	// Windows Forms under Xvfb: branding and the launcher's task dialog, one after the other.
	public class BrandingTests
	{
		/// <summary>
		/// For WM_GETICON, wParam 1 asks for the big icon and 0 for the small one; a zero result
		/// means no icon is set.
		/// </summary>
		const int WM_GETICON = 0x007F;

		[DllImport("user32.dll")]
		static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, IntPtr lParam);

		/// <summary>
		/// Matches the helper's exported GetPinProperty, which is called through the pointer from
		/// GetProcAddress and fills id with up to size characters.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
		delegate int GetPinProperty(IntPtr hWnd, StringBuilder id, int size);

		static void SetInstallFolder(string folder)
		{
			// DeleteValue with false does not throw when the value is already absent, so clearing
			// twice does not fail.
			using (var key = Registry.CurrentUser.CreateSubKey(FeatureFlags.CWARegistryLocation))
				if (folder == null)
					key.DeleteValue(FeatureFlags.CWALaunchLocation, false);
				else
					key.SetValue(FeatureFlags.CWALaunchLocation, folder);
		}

		[Fact]
		public void BrandingIsAppliedToAFormOnlyWithTheHelper()
		{
			var unbranded = new Form { Text = "Plain" };
			SetInstallFolder(null);
			BrandingHelperUI.BrandingHelperUI.ApplyBranding(unbranded);
			Assert.Equal("Plain", unbranded.Text);
			Assert.Equal(IntPtr.Zero, SendMessage(unbranded.Handle, WM_GETICON, 1, IntPtr.Zero));

			// From here on the helper can be found; the finally block clears the value again even
			// when an assertion fails, so later tests run unbranded.
			SetInstallFolder(System.IO.Path.GetDirectoryName(TestPaths.Receiver) + "/");
			try
			{
				var form = new Form { Text = "Plain" };
				BrandingHelperUI.BrandingHelperUI.ApplyBranding(form, true, true);
				Assert.Equal(BrandingHelper.BrandingHelper.BrandName, form.Text);
				Assert.Equal(new Size(128, 128), Icon.FromHandle(SendMessage(form.Handle, WM_GETICON, 1, IntPtr.Zero)).Size);
				Assert.Equal(new Size(16, 16), Icon.FromHandle(SendMessage(form.Handle, WM_GETICON, 0, IntPtr.Zero)).Size);

				IntPtr helper = BrandingHelper.BrandingHelper.GetBrandingDLLHandle(TestPaths.Receiver);
				var pin = Marshal.GetDelegateForFunctionPointer<GetPinProperty>(BrandingHelper.BrandingHelper.GetProcAddress(helper, "GetPinProperty"));
				var id = new StringBuilder(256);
				pin(form.Handle, id, id.Capacity);
				Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().ProcessName, id.ToString());
			}
			finally
			{
				SetInstallFolder(null);
			}
		}

		[Fact]
		public void TaskDialogAnswersTheButtonPressed()
		{
			TaskDialogResult result = TaskDialogResult.None;
			// TaskDialogBox.Show blocks until a button is pressed, so it runs on its own thread
			// while this thread finds the form and presses the button.
			var shown = new Thread(() => result = TaskDialogBox.Show("Launch failed", TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel));
			shown.Start();
			Form dialog = null;
			// Polls every 100 ms, up to 100 times (about 10 seconds), for a form named TaskDialog.
			for (int i = 0; i < 100 && dialog == null; i++)
			{
				Thread.Sleep(100);
				dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "TaskDialog");
			}
			Assert.NotNull(dialog);
			// Invoke runs the checks and the click on the thread that owns the dialog's controls.
			dialog.Invoke((Action)(() =>
			{
				Assert.Equal(BrandingHelper.BrandingHelper.BrandName, dialog.Text);
				((Button)dialog.Controls.Find("Cancel", true)[0]).PerformClick();
			}));
			shown.Join();
			Assert.Equal(TaskDialogResult.Cancel, result);

			// Without a display the dialog is not supported: nothing is shown and Ok comes back.
			string display = Environment.GetEnvironmentVariable("DISPLAY");
			Environment.SetEnvironmentVariable("DISPLAY", null);
			try
			{
				Assert.Equal(TaskDialogResult.Ok, TaskDialogBox.Show("Launch failed", TaskDialogStandardButtons.Cancel));
			}
			finally
			{
				// DISPLAY is put back even if the assertion fails, so later tests still have the
				// Xvfb display.
				Environment.SetEnvironmentVariable("DISPLAY", display);
			}
		}
	}
}
