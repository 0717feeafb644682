namespace WinDocker.Properties {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WinDocker.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Available.
        /// </summary>
        public static string Available {
            get {
                return ResourceManager.GetString("Available", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hold down CTRL + ALT to show/hide Desktop.
        /// </summary>
        public static string BalloonTipDesc {
            get {
                return ResourceManager.GetString("BalloonTipDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to capture screen. Make sure hub is awake.
        /// </summary>
        public static string CaptureError {
            get {
                return ResourceManager.GetString("CaptureError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error initializing compressor.
        /// </summary>
        public static string CodecInitializationError {
            get {
                return ResourceManager.GetString("CodecInitializationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connecting.
        /// </summary>
        public static string Connecting {
            get {
                return ResourceManager.GetString("Connecting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection error. Please try again.
        /// </summary>
        public static string ConnectionError {
            get {
                return ResourceManager.GetString("ConnectionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disconnect.
        /// </summary>
        public static string Disconnect {
            get {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disconnected.
        /// </summary>
        public static string Disconnected {
            get {
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disconnecting.
        /// </summary>
        public static string Disconnecting {
            get {
                return ResourceManager.GetString("Disconnecting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exit.
        /// </summary>
        public static string Exit {
            get {
                return ResourceManager.GetString("Exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extend.
        /// </summary>
        public static string Extend {
            get {
                return ResourceManager.GetString("Extend", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unavailable.
        /// </summary>
        public static string ExtendUnavailable {
            get {
                return ResourceManager.GetString("ExtendUnavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Favorites.
        /// </summary>
        public static string Favorites {
            get {
                return ResourceManager.GetString("Favorites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to add current connection to favorites.
        /// </summary>
        public static string FavoritesAddError {
            get {
                return ResourceManager.GetString("FavoritesAddError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clicking on a favorite will start a new connection to that workspace when the host is available.
        /// </summary>
        public static string FavoritesDesc {
            get {
                return ResourceManager.GetString("FavoritesDesc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to An error occured while removing connection from favorites.
        /// </summary>
        public static string FavoritesRemoveError {
            get {
                return ResourceManager.GetString("FavoritesRemoveError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to open keyboard connection to selected hub.
        /// </summary>
        public static string KeyboardConnectionFailureError {
            get {
                return ResourceManager.GetString("KeyboardConnectionFailureError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Manage Beacon manually.
        /// </summary>
        public static string ManageBeaconManually {
            get {
                return ResourceManager.GetString("ManageBeaconManually", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The host already exists in your list..
        /// </summary>
        public static string ManageHubAddAlready {
            get {
                return ResourceManager.GetString("ManageHubAddAlready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Addition failed. Please try again..
        /// </summary>
        public static string ManageHubAddFailed {
            get {
                return ResourceManager.GetString("ManageHubAddFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add Hub.
        /// </summary>
        public static string ManageHubAddNew {
            get {
                return ResourceManager.GetString("ManageHubAddNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Addition successful..
        /// </summary>
        public static string ManageHubAddSuccess {
            get {
                return ResourceManager.GetString("ManageHubAddSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel.
        /// </summary>
        public static string ManageHubCancel {
            get {
                return ResourceManager.GetString("ManageHubCancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Name.
        /// </summary>
        public static string ManageHubListHubName {
            get {
                return ResourceManager.GetString("ManageHubListHubName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to IP Address.
        /// </summary>
        public static string ManageHubListIpAddress {
            get {
                return ResourceManager.GetString("ManageHubListIpAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Please supply your Hub IP address.
        /// </summary>
        public static string ManageHubMessage {
            get {
                return ResourceManager.GetString("ManageHubMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hub Name cannot be empty or wrongly addressed.
        /// </summary>
        public static string ManageHubNullText {
            get {
                return ResourceManager.GetString("ManageHubNullText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save.
        /// </summary>
        public static string ManageHubSave {
            get {
                return ResourceManager.GetString("ManageHubSave", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add a Hub.
        /// </summary>
        public static string ManageHubTitle {
            get {
                return ResourceManager.GetString("ManageHubTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mirror.
        /// </summary>
        public static string Mirror {
            get {
                return ResourceManager.GetString("Mirror", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to open mouse connection to selected hub.
        /// </summary>
        public static string MouseConnectionFailureError {
            get {
                return ResourceManager.GetString("MouseConnectionFailureError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stopping session...
        ///Please restart.
        /// </summary>
        public static string Restarting {
            get {
                return ResourceManager.GetString("Restarting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to start in extend mode. Primary display not found.
        /// </summary>
        public static string SecondaryDisplayError {
            get {
                return ResourceManager.GetString("SecondaryDisplayError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unable to start session due to conflicting process. Please close any other casting applications and try again.
        /// </summary>
        public static string SessionBusyError {
            get {
                return ResourceManager.GetString("SessionBusyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status.
        /// </summary>
        public static string StatusError {
            get {
                return ResourceManager.GetString("StatusError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error getting status.
        /// </summary>
        public static string UnexpectedError {
            get {
                return ResourceManager.GetString("UnexpectedError", resourceCulture);
            }
        }

        public static string WorkspaceHubTitle
        {
            get
            {
                return ResourceManager.GetString("WorkspaceHubTitle", resourceCulture);
            }
        }
    }
}
