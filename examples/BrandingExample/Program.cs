using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

// Applies branding to a Windows Forms form (run under Xvfb), prints its title and the icons it got,
// then shows the launcher's warning task dialog captioned with the brand name and prints the button pressed.
static class Program
{
	const int WM_GETICON = 0x007F;

	[DllImport("user32.dll")]
	static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, IntPtr lParam);

	[STAThread]
	static void Main()
	{
		// Where the product is installed: the branding helper is found in its Receiver folder.
		using (var key = Registry.CurrentUser.CreateSubKey(FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.CWARegistryLocation))
			key.SetValue(FeatureFlagDotNetHelper.FeatureFlagDotNetHelper.CWALaunchLocation, AppDomain.CurrentDomain.BaseDirectory);

		var form = new Form { Text = "Unbranded", Width = 360, Height = 160, StartPosition = FormStartPosition.Manual, Location = new Point(20, 20) };
		form.Controls.Add(new Label { Text = "A branded Dazzle window", AutoSize = true, Location = new Point(20, 20) });
		form.Show();
		BrandingHelperUI.BrandingHelperUI.ApplyBranding(form, true, true);
		Console.WriteLine("Title: {0}", form.Text);
		foreach (int kind in new[] { 1, 0 })
		{
			IntPtr icon = SendMessage(form.Handle, WM_GETICON, kind, IntPtr.Zero);
			Console.WriteLine("{0} icon: {1}", kind == 1 ? "Big" : "Small", icon == IntPtr.Zero ? "none" : Icon.FromHandle(icon).Size.ToString());
		}
		Application.DoEvents();

		var result = Dazzle.Launcher.TaskDialogBox.Show("The resource could not be launched. Try again later.");
		Console.WriteLine("Task dialog answered: {0}", result);
	}
}
