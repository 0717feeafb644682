/*
 * Shows a blocking warning dialog with a copy-to-clipboard link and returns the button the user
 * chose.
 */
using System.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using Dazzle.Logger;

namespace Dazzle.Launcher
{
    public static class TaskDialogBox
    {
        public static TaskDialogResult Show(string text, TaskDialogStandardButtons button = TaskDialogStandardButtons.Ok)
        {
            var dialogRes = TaskDialogResult.Ok;
            // Where task dialogs are unsupported, nothing is shown and Ok is returned, so callers
            // cannot tell a skipped dialog from an Ok click.
            if (!TaskDialog.IsPlatformSupported)
            {
                Tracer.Launch.Error("TaskDialog is not supported for current platform, so not able to show message box.");
                return dialogRes;
            }
            var thread = new Thread(() =>
            {
                var dlg = new TaskDialog();
                dlg.Icon = TaskDialogStandardIcon.Warning;
                dlg.Text = text;
                dlg.Caption = BrandingHelper.BrandingHelper.BrandName;
                dlg.StartupLocation = TaskDialogStartupLocation.CenterScreen;
                dlg.StandardButtons = button;
                var commandLink = new TaskDialogCommandLink("Copy text to clipboard", "Copy text to clipboard");
                commandLink.Click += delegate
                {
                    System.Windows.Forms.Clipboard.SetText(text);
                };
                dlg.Controls.Add(commandLink);
                dialogRes = dlg.Show();
            });
            // The dialog and clipboard calls need a single-threaded apartment, so they run on a
            // dedicated STA thread. Join blocks the caller until the dialog closes, after which
            // dialogRes holds the value written by that thread.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return dialogRes;
        }
    }
}
