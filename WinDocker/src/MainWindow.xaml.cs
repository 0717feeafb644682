/*
 * Runs a tray-resident WPF popup that lists hub beacons found by HubBeaconManager and starts or
 * stops display casting to them through DockerApi. The three list views are live-filtered views
 * over the one BeaconList, so changing a beacon's Status or IsFavorite moves it between lists
 * without rebuilding any collection. Casting starts from the Mirror or Extend buttons through
 * StartDisplayConnectionAsync and stops through DisconnectConnectedHub, which is called by the
 * disconnect button and by a lid-close power broadcast when the registry flag allows it. Status
 * reports from DockerApi arrive in StatusChangeCallback and are queued onto the UI dispatcher
 * before any beacon or list is touched. The window is placed at the bottom-right corner of the
 * primary screen's working area and hides itself whenever it loses activation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using NativeHelpers;
using System.Windows.Interop;
using WinDocker.Properties;
using System.Windows.Media;
using System.Security.Principal;
using Application = System.Windows.Application;
using System.ComponentModel;
using MessageBox = System.Windows.MessageBox;
using System.Drawing;

namespace WinDocker
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>

    public partial class MainWindow : DockerDPIWindow
    {
        /// <summary>
        /// View of beacons that are Available or Connecting, sorted by RSSIStrength with strongest
        /// first and re-sorted live as signal strength changes.
        /// </summary>
        private CollectionViewSource _inactiveBeaconList;
        /// <summary>
        /// View of beacons that are casting (Extend or Mirror) or Disconnecting; Mirror and Extend
        /// use whether it has any items to refuse a second session.
        /// </summary>
        private CollectionViewSource _activeBeaconList;
        /// <summary>
        /// View of beacons flagged IsFavorite, whatever their Status, so a favorite beacon can also
        /// appear in the active or inactive list at the same time.
        /// </summary>
        private CollectionViewSource _favoriteBeaconList;
        /// <summary>
        /// Assigned only in the constructor; its BeaconList is the one source behind all three
        /// views and the list searched by StatusChangeCallback and StartDisplayConnectionAsync.
        /// </summary>
        private readonly HubBeaconManager _beaconManager = null;
        /// <summary>
        /// With ShowInTaskbar off, this tray icon is the only way to open the window; both exit
        /// paths dispose it so the icon does not linger after shutdown.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _systrayIcon;
        private System.Windows.Forms.ContextMenu _systrayContextMenu;
        private System.Windows.Forms.MenuItem _exitMenuItem;
        private System.Windows.Forms.MenuItem _manualMenuItem;
        /// <summary>
        /// Holding the delegate in a field keeps it reachable for the life of the window, not just
        /// for the constructor call that hands it to DockerApi.SetStatusChangeNotify.
        /// </summary>
        private DockerApi.StatusChangeCallback _statusChangeCallback;
        /// <summary>
        /// RSSI threshold written to and returned by ReadDisconnectValueFromRegistry when the key
        /// is absent or reading fails.
        /// </summary>
        private int _disconnectValueDefault = -75;
        /// <summary>
        /// Key under HKEY_CURRENT_USER holding the DWORD value DisconnectDistance.
        /// </summary>
        private const string AUTODISCONNECT_KEY_PATH = @"Software\Obrotro\WorkspaceHub\Docker\AutoDisconnectRSSI";
        //Trigger for refreshing click
        private bool _bInRefreshing = false;
        /// <summary>
        /// Environment.TickCount when the window last deactivated; with lastDeactivateValid it lets
        /// a tray click within 500 ms of the window hiding be ignored, so a click that itself
        /// caused the deactivation closes the popup instead of reopening it.
        /// </summary>
        private int lastDeactivateTick = 0;
        private bool lastDeactivateValid = false;
        /// <summary>
        /// WIDTH and HEIGHT are passed to the DockerDPIWindow base constructor.
        /// </summary>
        private const int WIDTH = 300;
        private const int HEIGHT = 478;
        /// <summary>
        /// Beacon most recently put into Mirror or Extend by StartDisplayConnectionAsync; a
        /// lid-close broadcast disconnects this beacon.
        /// </summary>
        private HubBeacon _connectedBeacon = null;
        private int countTime = 3;
        /// <summary>
        /// Key under HKEY_CURRENT_USER holding LidStatusDisconnectEnable as the string form of a
        /// bool.
        /// </summary>
        private const string LIDCONFIGURE_KEY_PATH = @"Software\Obrotro\WorkspaceHub\Docker\LidStatusDisconnectConfigure";
        /// <summary>
        /// Whether a lid close should disconnect; starts true, is written to the registry as-is
        /// when the key is missing, and is re-read before every connection attempt.
        /// </summary>
        private bool _lidStatusConfigure = true;
        private static LidStatus _lidStatus;
        /// <summary>
        /// Win32 power broadcast message, caught in WndProc to detect lid events.
        /// </summary>
        private const int WM_POWERBROADCAST = 0x0218;
        /// <summary>
        /// Icon.FromHandle does not take ownership of the HICON made by Bitmap.GetHicon, so the
        /// handle has to be released explicitly with DestroyIcon.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        /// <summary>
        /// Order matters here: handlers and tray icon first, then InitializeComponent so the
        /// ListViews exist, then the views that bind to the manager's list, and only then Start and
        /// the status callback so no report arrives before the lists are wired.
        /// </summary>
        public MainWindow() : base(WIDTH, HEIGHT)
        {
            // Keeps the popup pinned to the bottom-right when resolution or scaling changes; a
            // window that was visible is hidden while it moves and shown again, and a hidden one
            // stays hidden.
            SystemEvents.DisplaySettingsChanged += new EventHandler((o, e) =>
            {
                var workingRect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                var visible = this.IsVisible;
                if (visible)
                {
                    Hide();
                }
                // Screen coordinates are device pixels while Left/Top are in 96-DPI units, hence
                // the division; e.g. Right = 1920 at 144 DPI gives 1920 / 1.5 = 1280, minus
                // ActualWidth 300 gives Left = 980. With WpfDPI still 0 the division is skipped
                // and the old position is kept.
                if (this.WpfDPI > 0)
                {
                    this.Left = workingRect.Right / (WpfDPI / 96.0) - this.ActualWidth;
                    this.Top = workingRect.Bottom / (WpfDPI / 96.0) - this.ActualHeight;
                }

                if (visible)
                {
                    Show();
                }
                ShowDpi();
                Trace.WriteLine(String.Format($@"DisplaySettings Changed, change position to ({Left},{Top}), Current resolution is ({System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width} x {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height}), Window size: {this.ActualWidth} x {this.ActualHeight}, Working Area: {workingRect.Width} x {workingRect.Height}"));
                Trace.WriteLine(@"DisplaySettings Changed!");
            });

            SystemEvents.DisplaySettingsChanging += new EventHandler((o, e) =>
            {
                Trace.WriteLine(@"DisplaySettings Changing");
            });

            this.ShowInTaskbar = false;
            _systrayIcon = new System.Windows.Forms.NotifyIcon();
            // GetHicon allocates an unmanaged icon handle each time it is called; the DPIChanged
            // handler below releases the previous one.
            _systrayIcon.Icon = System.Drawing.Icon.FromHandle(WinDocker.Resources.wsh_line_512_new.GetHicon());
            _systrayIcon.Visible = true;
            _systrayIcon.Click += new EventHandler(DockerSysTrayIcon_OnClick);
            _systrayContextMenu = new System.Windows.Forms.ContextMenu();
            _manualMenuItem = new System.Windows.Forms.MenuItem();
            // Manual beacon management is the first menu entry and Exit the second.
            _manualMenuItem.Index = 0;
            _manualMenuItem.Text = WinDocker.Properties.Resources.ManageBeaconManually;
            _manualMenuItem.Click += ManualMenuItem_Click;
            _systrayContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { _manualMenuItem });
            _exitMenuItem = new System.Windows.Forms.MenuItem();
            _exitMenuItem.Index = 1;
            _exitMenuItem.Text = WinDocker.Properties.Resources.Exit;
            _exitMenuItem.Click += ExitMenuItem_Click;
            _systrayContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { _exitMenuItem });
            _systrayIcon.ContextMenu = _systrayContextMenu;
            _systrayIcon.BalloonTipTitle = WinDocker.Properties.Resources.WorkspaceHubTitle;
            _systrayIcon.BalloonTipText = WinDocker.Properties.Resources.BalloonTipDesc;
            _systrayIcon.BalloonTipClicked += new EventHandler(NotifyIcon_BalloonTipClicked);

            // Rebuilds the tray icon on a DPI change; the new icon is assigned before the old
            // handle is destroyed so the tray never holds a freed handle, and DestroyIcon plus
            // Dispose free both the HICON and its wrapper.
            DPIChanged += (o, e) =>
            {
                if(_systrayIcon.Icon != null)
                {
                    var oldIcon = _systrayIcon.Icon;
                    _systrayIcon.Icon = System.Drawing.Icon.FromHandle(WinDocker.Resources.wsh_line_512_new.GetHicon());
                    DestroyIcon(oldIcon.Handle);
                    oldIcon.Dispose();
                }
            };
            // Strings read from Properties.Resources after this point follow the current culture.
            WinDocker.Properties.Resources.Culture = System.Globalization.CultureInfo.CurrentCulture;
            InitializeComponent();

            //Hide temp for decreate flash window
            this.Hide();

            //Global UI display
            _systrayIcon.ShowBalloonTip(2000);

            // The manager has to exist before the views, because each view's Source is its
            // BeaconList.
            _beaconManager = new HubBeaconManager();
            _inactiveBeaconList = new CollectionViewSource();
            _inactiveBeaconList.IsLiveFilteringRequested = true;
            _inactiveBeaconList.IsLiveSortingRequested = true;
            // Live filtering on Status means a beacon whose Status changes to Extend, for example,
            // leaves this view and appears in the active view without any manual refresh.
            _inactiveBeaconList.LiveFilteringProperties.Add("Status");
            _inactiveBeaconList.LiveSortingProperties.Add("RSSIStrength");
            _inactiveBeaconList.SortDescriptions.Add(new SortDescription("RSSIStrength", ListSortDirection.Descending));
            _inactiveBeaconList.Source = _beaconManager.BeaconList;
            // The filter is set on View, which exists only after Source is assigned, so these two
            // lines cannot swap order.
            _inactiveBeaconList.View.Filter = new Predicate<object>(x => { return ((HubBeacon)x).Status == HubBeaconStatus.StatusAvailable || ((HubBeacon)x).Status == HubBeaconStatus.StatusConnecting; });
            InActiveBeaconListListView.ItemsSource = _inactiveBeaconList.View;

            // Sorted by RSSIStrength like the others, but unlike them this view asks for no live
            // sorting.
            _activeBeaconList = new CollectionViewSource();
            _activeBeaconList.IsLiveFilteringRequested = true;
            _activeBeaconList.LiveFilteringProperties.Add("Status");
            _activeBeaconList.SortDescriptions.Add(new SortDescription("RSSIStrength", ListSortDirection.Descending));
            _activeBeaconList.Source = _beaconManager.BeaconList;
            _activeBeaconList.View.Filter = new Predicate<object>(x => { return ((HubBeacon)x).Status == HubBeaconStatus.StatusExtend || ((HubBeacon)x).Status == HubBeaconStatus.StatusMirror || ((HubBeacon)x).Status == HubBeaconStatus.StatusDisconnecting; });
            ActiveBeaconListListView.ItemsSource = _activeBeaconList.View;

            _favoriteBeaconList = new CollectionViewSource();
            _favoriteBeaconList.IsLiveFilteringRequested = true;
            _favoriteBeaconList.IsLiveSortingRequested = true;
            _favoriteBeaconList.LiveFilteringProperties.Add("IsFavorite");
            _favoriteBeaconList.LiveSortingProperties.Add("RSSIStrength");
            _favoriteBeaconList.SortDescriptions.Add(new SortDescription("RSSIStrength", ListSortDirection.Descending));
            _favoriteBeaconList.Source = _beaconManager.BeaconList;
            // Filtered live on IsFavorite only, so a beacon appears here in every Status,
            // including Disconnected, which neither of the other two filters accepts.
            _favoriteBeaconList.View.Filter = new Predicate<object>(x => { return ((HubBeacon)x).IsFavorite; });
            FavoriteBeaconListListView.ItemsSource = _favoriteBeaconList.View;

            // Started only after every view is bound, so beacons it adds are filtered and sorted
            // from the start.
            _beaconManager.Start();

            _statusChangeCallback = StatusChangeCallback;
            DockerApi.SetStatusChangeNotify(_statusChangeCallback);

            // Must exist before OnSourceInitialized registers lid notifications with the window
            // handle.
            _lidStatus = new LidStatus();
            _lidStatusConfigure = ReadLidConfigureFromRegistry();
        }
        /// <summary>
        /// Opens the modal manage dialog; only when it reports that a beacon was added are manually
        /// added beacons reloaded from the registry.
        /// </summary>
        private void ManualMenuItem_Click(object sender, EventArgs e)
        {
            bool added = false;
            ManageHubDialog.Show(out added);
            Trace.WriteLine($"is added {added}");
            if (added)
            {
                _beaconManager.AddManualBeaconForRegistry();
            } 
        }
        /// <summary>
        /// Opens the key writable; if it exists the DisconnectDistance value is unboxed to int, so
        /// a missing value (null) or a non-DWORD value throws and the catch returns -75; if the key
        /// is missing it is created holding -75 and -75 is returned.
        /// </summary>
        private int ReadDisconnectValueFromRegistry()
        {
            try
            {
                using (var rsk = Registry.CurrentUser.OpenSubKey(AUTODISCONNECT_KEY_PATH, true))
                {
                    if (rsk != null)
                    {
                        return (int)rsk.GetValue("DisconnectDistance");
                    }
                    else
                    {
                        Registry.CurrentUser.CreateSubKey(AUTODISCONNECT_KEY_PATH, true).SetValue("DisconnectDistance", _disconnectValueDefault);
                        return _disconnectValueDefault;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Unexpected error happens when trying to read disconnect configure");
                return _disconnectValueDefault;
            }
        }
        /// <summary>
        /// The flag is stored as a string and compared case-sensitively to "True", so "True" yields
        /// true and any other string, including "true", yields false. A missing value reads as null
        /// and throws, so the catch returns the current field; a missing key is created holding the
        /// current field's value.
        /// </summary>
        private bool ReadLidConfigureFromRegistry()
        {
            try
            {
                using (var rsk = Registry.CurrentUser.OpenSubKey(LIDCONFIGURE_KEY_PATH, true))
                {
                    if (rsk != null)
                    {
                        return ((string)rsk.GetValue("LidStatusDisconnectEnable")).Equals("True");
                    }
                    else
                    {
                        Registry.CurrentUser.CreateSubKey(LIDCONFIGURE_KEY_PATH, true).SetValue("LidStatusDisconnectEnable", _lidStatusConfigure.ToString());
                        return _lidStatusConfigure;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Unexpected error happens when trying to read disconnect configure");
                return _lidStatusConfigure;
            }
        }
        /// <summary>
        /// Does nothing for null or a beacon already Disconnecting, so repeated clicks or lid
        /// events do not issue a second stop. Setting Disconnecting first keeps the beacon in the
        /// active view while StopDisplayConnection runs on a pool thread; Disconnected then drops
        /// it from both the active and inactive views. AllowMonitorPowerdown runs even when nothing
        /// was stopped.
        /// </summary>
        public async void DisconnectConnectedHub(HubBeacon beacon)
        {
            if (beacon != null && beacon.Status != HubBeaconStatus.StatusDisconnecting)
            {
                beacon.Status = HubBeaconStatus.StatusDisconnecting;
                await Task.Run(() =>
                {
                    DockerApi.StopDisplayConnection(beacon.BlueToothAddress);
                });
                Trace.WriteLine(@"DisplayConnection has been disconnected!");
                beacon.Status = HubBeaconStatus.StatusDisconnected;
                // Restores the plain template on the favorite entry, which
                // StartDisplayConnectionAsync had switched to the active template.
                ListViewItem listViewItem = FavoriteBeaconListListView.ItemContainerGenerator.ContainerFromItem(beacon) as ListViewItem;
                if (listViewItem != null)
                {
                    listViewItem.ContentTemplate = this.Resources["HubBeaconTemplate"] as DataTemplate;
                }
            }
            _lidStatus.AllowMonitorPowerdown();
        }

        /// <summary>
        /// Makes the window behave as a popup: losing focus hides it and records the time, which
        /// the tray click handler compares against.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);

            lastDeactivateTick = Environment.TickCount;
            lastDeactivateValid = true;
            Hide();
        }

        /// <summary>
        /// The window handle exists only from this point, so lid notifications are registered and
        /// the message hook for WM_CLOSE and WM_POWERBROADCAST is attached here.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var helper = new WindowInteropHelper(this);
            
            _lidStatus.RegisterLidEventNotifications(helper.Handle);

            var source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }
        /// <summary>
        /// handled is never set and IntPtr.Zero is returned, so WPF still processes every message
        /// after this hook.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                // Same teardown as ExitMenuItem_Click: stop all casting, unregister lid
                // notifications, remove the tray icon, then shut the application down.
                case NativeHelpers.WinMessageHelper.WM_CLOSE:
                    {
                        Trace.WriteLine("WinDocker: Get Close message");
                        DockerApi.StopAllDisplayConnections();
                        _lidStatus.UnregisterLidEventNotifications();
                        _systrayIcon.Dispose();
                        Application.Current.Shutdown();
                        break;
                    }
                // Disconnects only when the registry flag is on and LidStatus.OnPowerBroadcast
                // returns true for this broadcast; the flag is checked first, so with it off
                // OnPowerBroadcast is not called.
                case WM_POWERBROADCAST:
                    {
                        if (_lidStatusConfigure &&
                            _lidStatus.OnPowerBroadcast(wParam, lParam)
                )
                        {
                            Trace.WriteLine("Windocker: Notebook Lid Close message");
                            this.DisconnectConnectedHub(_connectedBeacon);
                        }
                        break;
                    }
                default:
                    break;
            }
            return IntPtr.Zero;
        }
        /// <summary>
        /// TransformToDevice.M11 is device pixels per 96-DPI unit, so multiplying by 96 gives DPI,
        /// e.g. 1.25 × 96 = 120.
        /// </summary>
        private void ShowDpi()
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                Trace.WriteLine($@"dpiX: {source.CompositionTarget.TransformToDevice.M11 * 96.0}, dpiY:{source.CompositionTarget.TransformToDevice.M22 * 96.0} ");
            }
        }

        /// <summary>
        /// Falls back to 96 when the window has no presentation source yet, as before it is first
        /// shown.
        /// </summary>
        private double GetDpiX()
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                return source.CompositionTarget.TransformToDevice.M11 * 96.0;
            }
            return 96.0;
        }
        private double GetDpiY()
        {
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                return source.CompositionTarget.TransformToDevice.M22 * 96.0;
            }
            return 96.0;
        }

        /// <summary>
        /// Switches the item template of Available beacons on selection and back on deselection;
        /// beacons in any other Status keep their connecting or active template. Containers can be
        /// null when not generated, in which case the item is skipped.
        /// </summary>
        private void BeaconList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (object item in e.AddedItems)
            {
                ListViewItem listViewItem = (sender as ListView).ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                if (listViewItem != null)
                {
                    // FindResource also searches parent and application resources, while the reset
                    // below looks only in this window's own Resources dictionary.
                    if(listViewItem.Content != null && (listViewItem.Content as HubBeacon).Status == HubBeaconStatus.StatusAvailable)
                        listViewItem.ContentTemplate = FindResource("HubBeaconSelectedTemplate") as DataTemplate;
                }
            }
            foreach (object item in e.RemovedItems)
            {
                ListViewItem listViewItem = (sender as ListView).ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                if (listViewItem != null)
                {
                    if (listViewItem.Content != null && (listViewItem.Content as HubBeacon).Status == HubBeaconStatus.StatusAvailable)
                        listViewItem.ContentTemplate = this.Resources["HubBeaconTemplate"] as DataTemplate;
                }
            }
        }
        /// <summary>
        /// The flag is read and written only on the UI thread, so a second click while Refresh runs
        /// on a pool thread is ignored instead of starting an overlapping refresh.
        /// </summary>
        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            if (_beaconManager != null && !_bInRefreshing)
            {
                _bInRefreshing = true;
                await Task.Run(() =>
                {
                    _beaconManager.Refresh();
                });
                _bInRefreshing = false;
            }
        }

        /// <summary>
        /// DisconnectConnectedHub returns at its first await, so the selections are cleared while
        /// the stop is still running; clearing raises SelectionChanged, which restores the normal
        /// template on deselected Available beacons.
        /// </summary>
        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("Disconnect Entry");
            Button button = sender as Button;
            if (button.DataContext != null)
            {
                HubBeacon beacon = button.DataContext as HubBeacon;
                DisconnectConnectedHub(beacon);
                InActiveBeaconListListView.UnselectAll();
                FavoriteBeaconListListView.UnselectAll();
            }
        }
        /// <summary>
        /// Refuses if the active view holds any beacon (Extend, Mirror or Disconnecting);
        /// StartDisplayConnectionAsync then applies its own stricter check over every beacon.
        /// </summary>
        private async void MirrorButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button.DataContext != null)
            {
                if (ActiveBeaconListListView.HasItems)
                {
                    DisplayErrorMessage(CastingError.ErrorCastingInProgress);
                    return;
                }
                HubBeacon beacon = button.DataContext as HubBeacon;
                if (beacon != null)
                {
                    await StartDisplayConnectionAsync(beacon, DockerApi.DisplayOutputMode.Mirror);
                }
                InActiveBeaconListListView.UnselectAll();
                FavoriteBeaconListListView.UnselectAll();
            }
        }

        /// <summary>
        /// SelectionChanged does not fire when an item that is already selected is clicked again,
        /// so this puts the selected template back on such an item if its template was replaced
        /// meanwhile, for Available beacons only.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListViewItem item = sender as ListViewItem;
            if (item != null && item.IsSelected && item.ContentTemplate != this.Resources["HubBeaconSelectedTemplate"])
            {
                HubBeacon beacon = item.DataContext as HubBeacon;
                if (beacon != null && beacon.Status == HubBeaconStatus.StatusAvailable)
                {
                    item.ContentTemplate = this.Resources["HubBeaconSelectedTemplate"] as DataTemplate;
                }
            }
        }

        /// <summary>
        /// Maps each casting error to a localized modal box, using a warning icon for session busy,
        /// wrong status, and mouse or keyboard failures, and an error icon for the rest;
        /// ErrorSuccess and any unlisted value fall to default and show nothing, so callers may
        /// pass any result.
        /// </summary>
        private void DisplayErrorMessage(CastingError error)
        {
            switch (error)
            {
                case CastingError.ErrorCompressorError:
                    MessageBox.Show(WinDocker.Properties.Resources.CodecInitializationError, @"Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case CastingError.ErrorDisplayCaptureFailure:
                    MessageBox.Show(WinDocker.Properties.Resources.CaptureError, @"Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case CastingError.ErrorSocketConnectionFailure:
                    MessageBox.Show(WinDocker.Properties.Resources.ConnectionError, @"Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case CastingError.ErrorWrongHubStatus:
                    MessageBox.Show(WinDocker.Properties.Resources.StatusError, @"Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case CastingError.ErrorUnknown:
                    MessageBox.Show(WinDocker.Properties.Resources.UnexpectedError, @"Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case CastingError.ErrorVirtualDisplayCreationFailure:
                    MessageBox.Show(WinDocker.Properties.Resources.SecondaryDisplayError, @"Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case CastingError.ErrorCastingInProgress:
                    MessageBox.Show(WinDocker.Properties.Resources.SessionBusyError, @"Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case CastingError.ErrorMouseConnectionFailure:
                    MessageBox.Show(WinDocker.Properties.Resources.MouseConnectionFailureError, @"Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case CastingError.ErrorKeyboardConnectionFailure:
                    MessageBox.Show(WinDocker.Properties.Resources.KeyboardConnectionFailureError, @"Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only queues work with BeginInvoke and returns, so BeaconList and the list views are
        /// touched on the UI thread alone. The beacon is found by exact BlueToothAddress match; a
        /// report for an unknown address is dropped.
        /// </summary>
        private void StatusChangeCallback(string pMacAddr, HubBeaconStatus status, CastingError error)
        {
            Trace.WriteLine(@"StatusCallback Entry");
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                HubBeacon beacon = null;
                foreach (HubBeacon item in _beaconManager.BeaconList)
                {
                    if(item.BlueToothAddress == pMacAddr)
                    {
                        beacon = item;
                        break;
                    }
                }
                if(beacon != null)
                {
                    Trace.WriteLine(@"StatusCallback: Found target hub");
                    // The stop runs synchronously on the UI thread, and because the message box is
                    // modal the beacon stays Disconnecting, and in the active view, until the user
                    // dismisses it; an ErrorSuccess code shows no box.
                    if (status == HubBeaconStatus.StatusDisconnected)
                    {
                        Trace.WriteLine(@"StatusCallback: hub display connection is disconnected!");
                        beacon.Status = HubBeaconStatus.StatusDisconnecting;
                        DockerApi.StopDisplayConnection(beacon.BlueToothAddress);
                        DisplayErrorMessage(error);
                        beacon.Status = HubBeaconStatus.StatusDisconnected;
                        // Assigning null first makes the second assignment a real property change,
                        // so the template selector is applied again to the favorite items for
                        // their new Status.
                        FavoriteBeaconListListView.ItemTemplateSelector = null;
                        FavoriteBeaconListListView.ItemTemplateSelector = this.Resources["HubBeaconDataTemplateSelector"] as DataTemplateSelector;
                    }
                    else if (status == HubBeaconStatus.StatusNeedRestart)
                    {
                        // Stops the connection and restarts it in the mode the beacon is currently
                        // in, with NeedRestart as the Status in between; a beacon in neither mode
                        // gets only an unknown-error message and keeps its Status.
                        Trace.WriteLine(@"StatusCallback: hub display connection needs restart!");

                        DockerApi.StopDisplayConnection(beacon.BlueToothAddress);
                        if (beacon.Status == HubBeaconStatus.StatusMirror)
                        {
                            beacon.Status = HubBeaconStatus.StatusNeedRestart;
                            var startDisplayErr = DockerApi.StartDisplayConnection(beacon.BlueToothAddress, DockerApi.DisplayOutputMode.Mirror);
                            if (startDisplayErr != CastingError.ErrorSuccess)
                            {
                                DisplayErrorMessage(startDisplayErr);
                                beacon.Status = HubBeaconStatus.StatusDisconnected;
                            }
                            else
                            {
                                beacon.Status = HubBeaconStatus.StatusMirror;
                            }
                        }
                        else if (beacon.Status == HubBeaconStatus.StatusExtend)
                        {
                            // As in ExtendButton_Click, the window is hidden and moved to the
                            // origin before extending, and the working area is read only after the
                            // restart.
                            this.Hide();
                            this.Left = 0;
                            this.Top = 0;
                            beacon.Status = HubBeaconStatus.StatusNeedRestart;
                            var startDisplayErr = DockerApi.StartDisplayConnection(beacon.BlueToothAddress, DockerApi.DisplayOutputMode.Extend);
                            if (startDisplayErr != CastingError.ErrorSuccess)
                            {
                                DisplayErrorMessage(startDisplayErr);
                                beacon.Status = HubBeaconStatus.StatusDisconnected;
                            }
                            else
                            {
                                beacon.Status = HubBeaconStatus.StatusExtend;
                            }
                            var workingRect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                            if (this.WpfDPI > 0)
                            {
                                this.Left = workingRect.Right / (WpfDPI / 96.0) - this.ActualWidth;
                                this.Top = workingRect.Bottom / (WpfDPI / 96.0) - this.ActualHeight;
                            }
                            this.Show();
                        }
                        else
                        {
                            DisplayErrorMessage(CastingError.ErrorUnknown);
                        }
                        FavoriteBeaconListListView.ItemTemplateSelector = null;
                        FavoriteBeaconListListView.ItemTemplateSelector = this.Resources["HubBeaconDataTemplateSelector"] as DataTemplateSelector;
                    }
                    else if(beacon.Status == HubBeaconStatus.StatusConnecting)
                    {
                        if (error == CastingError.ErrorMouseConnectionFailure)
                            DisplayErrorMessage(error);
                    }
                }

            }));
        }

        /// <summary>
        /// Re-reads the lid flag so a registry change applies from the next connection on. Every
        /// beacon in the whole list must be Available; one that is Connecting, casting or
        /// Disconnected makes this return ErrorCastingInProgress after showing the busy message.
        /// </summary>
        private async Task<CastingError> StartDisplayConnectionAsync(HubBeacon beacon, DockerApi.DisplayOutputMode outputMode)
        {
            _lidStatusConfigure = ReadLidConfigureFromRegistry();
            foreach (HubBeacon item in _beaconManager.BeaconList)
            {
                if (item.Status != HubBeaconStatus.StatusAvailable)
                {
                    DisplayErrorMessage(CastingError.ErrorCastingInProgress);
                    return CastingError.ErrorCastingInProgress;
                }
            }

            // Connecting keeps the beacon in the inactive view, and both of its containers get the
            // connecting template until the result comes back.
            beacon.Status = HubBeaconStatus.StatusConnecting;
            ListViewItem listViewItem = FavoriteBeaconListListView.ItemContainerGenerator.ContainerFromItem(beacon) as ListViewItem;
            if (listViewItem != null)
            {
                listViewItem.ContentTemplate = this.Resources["ConnectingHubBeaconTemplate"] as DataTemplate;
            }
            ListViewItem inActiveListViewItem = InActiveBeaconListListView.ItemContainerGenerator.ContainerFromItem(beacon) as ListViewItem;
            if (inActiveListViewItem != null)
            {
                inActiveListViewItem.ContentTemplate = this.Resources["ConnectingHubBeaconTemplate"] as DataTemplate;
            }

            // StartDisplayConnection runs on a pool thread so the UI stays responsive; the
            // continuation returns to the UI thread before any status or template changes.
            CastingError checkConnection  = await Task.Run(() =>
            {
                return DockerApi.StartDisplayConnection(beacon.BlueToothAddress, outputMode);
            });

            switch (checkConnection)
            {
                // A mouse failure counts as a partial success: after the warning, the beacon is
                // marked as casting in the requested mode and lid tracking starts just as on
                // success.
                case CastingError.ErrorMouseConnectionFailure:
                    DisplayErrorMessage(checkConnection);
                    if(outputMode == DockerApi.DisplayOutputMode.Mirror)
                    {
                        beacon.Status = HubBeaconStatus.StatusMirror;
                    }
                    else
                    {
                        beacon.Status = HubBeaconStatus.StatusExtend;
                    }
                    // the display is connected without the mouse: the lid status still relates to the connection
                    _connectedBeacon = beacon;
                    // Paired with AllowMonitorPowerdown in DisconnectConnectedHub.
                    _lidStatus.PreventMonitorPowerdown();
                    ListViewItem mouseFailureItem = FavoriteBeaconListListView.ItemContainerGenerator.ContainerFromItem(beacon) as ListViewItem;
                    if (mouseFailureItem != null)
                    {
                        mouseFailureItem.ContentTemplate = this.Resources["ActiveHubBeaconTemplate"] as DataTemplate;
                    }
                    break;
                case CastingError.ErrorSuccess:
                    if (outputMode == DockerApi.DisplayOutputMode.Mirror)
                    {
                        beacon.Status = HubBeaconStatus.StatusMirror;
                    }
                    else
                    {
                        beacon.Status = HubBeaconStatus.StatusExtend;
                    }
                    // Windocker use lid status to relate connection
                    _connectedBeacon = beacon;
                    _lidStatus.PreventMonitorPowerdown();

                    ListViewItem successListViewItem = FavoriteBeaconListListView.ItemContainerGenerator.ContainerFromItem(beacon) as ListViewItem;
                    if (successListViewItem != null)
                    {
                        successListViewItem.ContentTemplate = this.Resources["ActiveHubBeaconTemplate"] as DataTemplate;
                    } 
                    break;
                // Any other result puts the beacon back to Available and resets both containers
                // before the modal error appears, so the list behind the dialog already shows the
                // failed state.
                default:
                    beacon.Status = HubBeaconStatus.StatusAvailable;
                    ListViewItem errorListViewItem = FavoriteBeaconListListView.ItemContainerGenerator.ContainerFromItem(beacon) as ListViewItem;
                    if (errorListViewItem != null)
                    {
                        errorListViewItem.ContentTemplate = this.Resources["InactiveHubBeaconTemplate"] as DataTemplate;
                    }
                    errorListViewItem = InActiveBeaconListListView.ItemContainerGenerator.ContainerFromItem(beacon) as ListViewItem;
                    if (errorListViewItem != null)
                    {
                        errorListViewItem.ContentTemplate = this.Resources["InactiveHubBeaconTemplate"] as DataTemplate;
                    }

                    DisplayErrorMessage(checkConnection);
                    break;
            }
            return checkConnection;
        }

        /// <summary>
        /// The busy check returns before anything is hidden, so a refused request leaves the window
        /// in place. Otherwise the window is hidden and parked at the origin while the display is
        /// extended, then placed at the bottom-right of the working area as read after the
        /// connection and shown again.
        /// </summary>
        private async void ExtendButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button.DataContext != null)
            {
                if (ActiveBeaconListListView.HasItems)
                {
                    DisplayErrorMessage(CastingError.ErrorCastingInProgress);
                    return;
                }
                this.Hide();
                this.Left = 0;
                this.Top = 0;
                HubBeacon beacon = button.DataContext as HubBeacon;
                if (beacon != null)
                {
                    await StartDisplayConnectionAsync(beacon, DockerApi.DisplayOutputMode.Extend);
                }
                    
                InActiveBeaconListListView.UnselectAll();
                FavoriteBeaconListListView.UnselectAll();
                var workingRect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
                if (this.WpfDPI > 0)
                {
                    this.Left = workingRect.Right / (WpfDPI / 96.0) - this.ActualWidth;
                    this.Top = workingRect.Bottom / (WpfDPI / 96.0) - this.ActualHeight;
                }
                this.Show();
            }
        }
        /// <summary>
        /// Shrinks the lists as the active-hub border grows; e.g. a border 100 high gives max
        /// heights of 323.5 for the tab control and inactive list and 220 for the favorite list.
        /// </summary>
        private void ActiveBeaconListViewBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (this.FindName("BeaconListPivot") as TabControl).MaxHeight = 423.5 - (sender as Border).ActualHeight;
            (this.FindName("InActiveBeaconListListView") as ListView).MaxHeight = 423.5 - (sender as Border).ActualHeight;
            (this.FindName("FavoriteBeaconListListView") as ListView).MaxHeight = 320 - (sender as Border).ActualHeight;
        }
        /// <summary>
        /// Manually added beacons are reloaded from the registry on every click, even one that is
        /// then ignored. E.g. deactivated at tick 10000 and clicked at tick 10300: 300 &lt; 500, so
        /// the window stays hidden.
        /// </summary>
        private void DockerSysTrayIcon_OnClick(object sender, EventArgs e)
        {
            Trace.WriteLine(@"DockerSysTrayIcon_OnClick");
            _beaconManager.AddManualBeaconForRegistry();

            if (lastDeactivateValid && (Environment.TickCount - lastDeactivateTick) < 500) return;
            var workingRect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            //Last DPI record information may be missing, use filter 0 to ensure  window position is correct
            this.Show();
            if (this.WpfDPI > 0)
            {
                this.Left = workingRect.Right / (WpfDPI / 96.0) - this.ActualWidth;
                this.Top = workingRect.Bottom / (WpfDPI / 96.0) - this.ActualHeight;
            }
            ShowDpi();

            Trace.WriteLine(String.Format($@"Windows is NOT visible, show it at ({Left},{Top}), Current Primary Screen Rolustion: ({System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width} x {System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height}, Window Size: {this.Width} x {this.Height}), Working Area {workingRect.Width} x {workingRect.Height}"));
            // Activate gives the window focus, which is what lets a later click elsewhere raise
            // OnDeactivated and hide it again.
            this.Show();
            this.Activate();

            Trace.WriteLine(String.Format($"Current Window information After systray icon click : IsActive:{IsActive}, IsEnabled:{IsEnabled}, IsFocused: {IsFocused}, IsVisible:{IsVisible}, IsLoaded:{IsLoaded}"));
        }


        private void NotifyIcon_BalloonTipClicked(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// All casting is stopped before lid notifications are unregistered and the tray icon is
        /// removed; Shutdown comes last.
        /// </summary>
        private void ExitMenuItem_Click(object sender, EventArgs e)
        {
            DockerApi.StopAllDisplayConnections();
            _lidStatus.UnregisterLidEventNotifications();

            _systrayIcon.Dispose();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// The beacon comes from the original source's DataContext, while the checked state is read
        /// from sender. IsChecked == true treats a null (indeterminate) state as unchecked, so that
        /// state removes the favorite. A false return from AddFavorite or DeleteFavorite only shows
        /// an error box.
        /// </summary>
        private void FavoriteButton_OnClick(object sender, RoutedEventArgs e)
        {
            HubBeacon beacon = (e.OriginalSource as CheckBox).DataContext as HubBeacon;
            if (beacon != null)
            {

                if ((sender as CheckBox).IsChecked == true)
                {
                    if (!_beaconManager.AddFavorite(beacon))
                    {
                        MessageBox.Show(WinDocker.Properties.Resources.FavoritesAddError, @"Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    if (!_beaconManager.DeleteFavorite(beacon))
                        MessageBox.Show(WinDocker.Properties.Resources.FavoritesRemoveError, @"Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
