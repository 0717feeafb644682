// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (TaskDialog), which no package registry serves:
// the members TaskDialogBox calls, shown as a plain Windows Forms dialog.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum TaskDialogResult
	{
		None,
		Ok,
		Yes,
		No,
		Cancel,
		Close
	}

	[Flags]
	public enum TaskDialogStandardButtons
	{
		None = 0,
		Ok = 1,
		Yes = 2,
		No = 4,
		Cancel = 8,
		Close = 16
	}

	public enum TaskDialogStandardIcon
	{
		None,
		Warning
	}

	public enum TaskDialogStartupLocation
	{
		CenterScreen,
		CenterOwner
	}

	public class TaskDialogCommandLink
	{
		public TaskDialogCommandLink(string name, string text)
		{
			Name = name;
			Text = text;
		}

		public string Name { get; }
		public string Text { get; }
		public event EventHandler Click;

		internal void OnClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
		}
	}

	public class TaskDialog
	{
		// A dialog needs a display (X11 under Mono).
		public static bool IsPlatformSupported
		{
			// The API Code Pack checks for Windows Vista or later. This stub instead reports true
			// everywhere except Unix without a DISPLAY variable.
			get { return Environment.OSVersion.Platform != PlatformID.Unix || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")); }
		}

		public TaskDialogStandardIcon Icon { get; set; }
		public string Text { get; set; }
		public string Caption { get; set; }
		public TaskDialogStartupLocation StartupLocation { get; set; }
		public TaskDialogStandardButtons StandardButtons { get; set; }
		public Collection<TaskDialogCommandLink> Controls { get; } = new Collection<TaskDialogCommandLink>();

		// Shows the dialog modally; the result is the standard button pressed (None when closed otherwise).
		public TaskDialogResult Show()
		{
			var result = TaskDialogResult.None;
			using (var form = new Form())
			{
				form.Name = "TaskDialog";
				form.Text = Caption;
				form.StartPosition = StartupLocation == TaskDialogStartupLocation.CenterScreen ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
				form.FormBorderStyle = FormBorderStyle.FixedDialog;
				form.MinimizeBox = form.MaximizeBox = false;
				form.AutoSize = true;
				form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

				var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(12) };
				var header = new FlowLayoutPanel { AutoSize = true };
				if (Icon == TaskDialogStandardIcon.Warning)
					header.Controls.Add(new PictureBox { Image = SystemIcons.Warning.ToBitmap(), Size = new Size(32, 32) });
				header.Controls.Add(new Label { Text = Text, AutoSize = true, MaximumSize = new Size(400, 0) });
				layout.Controls.Add(header);

				foreach (var link in Controls)
				{
					var linkButton = new Button { Name = link.Name, Text = link.Text, AutoSize = true, FlatStyle = FlatStyle.Flat };
					var commandLink = link;
					linkButton.Click += delegate { commandLink.OnClick(); };
					layout.Controls.Add(linkButton);
				}

				var buttons = new FlowLayoutPanel { AutoSize = true };
				foreach (TaskDialogStandardButtons button in Enum.GetValues(typeof(TaskDialogStandardButtons)))
				{
					if (button == TaskDialogStandardButtons.None || (StandardButtons & button) == 0)
						continue;
					var pressed = (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), button.ToString());
					var standard = new Button { Name = button.ToString(), Text = button.ToString(), AutoSize = true };
					standard.Click += delegate { result = pressed; form.Close(); };
					buttons.Controls.Add(standard);
				}
				layout.Controls.Add(buttons);
				form.Controls.Add(layout);
				// Shown as a Windows Forms dialog rather than the native Windows task dialog. A
				// command link here only raises its Click event and does not close the form.
				form.ShowDialog();
			}
			return result;
		}
	}
}
