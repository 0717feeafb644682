/*
 * Shows a modal form for adding a hub by hand and writes the entry to the current user's registry.
 * Show builds a two-column table of labels, text boxes and buttons. The Save button's handler
 * calls Save, shows its message in a message box, and closes the form only on success, so a
 * rejected entry can be corrected in place. Save checks the name and a dotted IPv4 address,
 * refuses an address that is already present, and stores the friendlyName and ip values under a
 * subkey named after the address. The outcome reaches the caller through added once the form has
 * closed.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WinDocker
{
    /// <summary>
    /// Adds a hub by hand: its name and IP address are kept under the Manual key, where HubBeaconManager reads them.
    /// A Windows Forms dialog, like the tray menu that opens it.
    /// </summary>
    public static class ManageHubDialog
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; each hub is one subkey of this key, named by its IP
        /// address.
        /// </summary>
        private const string MANUAL_KEY_PATH = @"Software\Obrotro\WorkspaceHub\Docker\Manual";

        public static void Show(out bool added)
        {
            // Set by the Save handler and copied to added only after ShowDialog returns; it stays
            // false when the form is closed by Cancel, Escape or the title bar.
            bool saved = false;
            using (var form = new Form { Text = Properties.Resources.ManageHubTitle, FormBorderStyle = FormBorderStyle.FixedDialog, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, StartPosition = FormStartPosition.CenterScreen })
            {
                var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(12) };
                var name = new TextBox { Width = 200 };
                var ip = new TextBox { Width = 200 };
                var save = new Button { Text = Properties.Resources.ManageHubSave, AutoSize = true };
                // DialogResult.Cancel makes this button close the modal form without saving; as
                // the form's CancelButton it also answers Escape.
                var cancel = new Button { Text = Properties.Resources.ManageHubCancel, AutoSize = true, DialogResult = DialogResult.Cancel };
                layout.Controls.Add(new Label { Text = Properties.Resources.ManageHubMessage, AutoSize = true }, 0, 0);
                // The message label spans both columns, so the rows below line up as label and
                // field pairs.
                layout.SetColumnSpan(layout.GetControlFromPosition(0, 0), 2);
                layout.Controls.Add(new Label { Text = Properties.Resources.ManageHubListHubName, AutoSize = true }, 0, 1);
                layout.Controls.Add(name, 1, 1);
                layout.Controls.Add(new Label { Text = Properties.Resources.ManageHubListIpAddress, AutoSize = true }, 0, 2);
                layout.Controls.Add(ip, 1, 2);
                layout.Controls.Add(save, 0, 3);
                layout.Controls.Add(cancel, 1, 3);
                save.Click += (sender, e) =>
                {
                    string message;
                    saved = Save(name.Text, ip.Text, out message);
                    MessageBox.Show(form, message, Properties.Resources.ManageHubAddNew);
                    if (saved)
                        form.Close();
                };
                form.Controls.Add(layout);
                form.CancelButton = cancel;
                form.ShowDialog();
            }
            added = saved;
        }

        // Saves the hub under Manual\<ip>; message is what the user is told.
        internal static bool Save(string friendlyName, string ip, out string message)
        {
            IPAddress address;
            if (string.IsNullOrWhiteSpace(friendlyName) || ip == null || ip.Split('.').Length != 4 ||
                !IPAddress.TryParse(ip, out address) || address.AddressFamily != AddressFamily.InterNetwork)
            {
                message = Properties.Resources.ManageHubNullText;
                return false;
            }
            try
            {
                // CreateSubKey opens the Manual key and creates it on first use, so the duplicate
                // check below also works before any hub has been added.
                using (RegistryKey manual = Registry.CurrentUser.CreateSubKey(MANUAL_KEY_PATH))
                {
                    // Adding an address that is already listed is refused and does not overwrite
                    // the earlier entry's name.
                    if (Array.IndexOf(manual.GetSubKeyNames(), ip) >= 0)
                    {
                        message = Properties.Resources.ManageHubAddAlready;
                        return false;
                    }
                    using (RegistryKey hub = manual.CreateSubKey(ip))
                    {
                        // The name is stored trimmed; ip is stored exactly as typed, since it has
                        // already passed the checks above.
                        hub.SetValue("friendlyName", friendlyName.Trim());
                        hub.SetValue("ip", ip);
                    }
                }
                message = Properties.Resources.ManageHubAddSuccess;
                return true;
            }
            catch (Exception)
            {
                // Any registry failure, such as denied access, is turned into a failed add and is
                // not thrown into the click handler.
                message = Properties.Resources.ManageHubAddFailed;
                return false;
            }
        }
    }
}
