namespace ToastNotificationLibrary.Resources {
    
    
    /// <summary>
    ///   The toast texts (NotificationResource.resx).
    /// </summary>
    internal class NotificationResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ToastNotificationLibrary.Resources.NotificationResource", typeof(NotificationResource).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string StoreDeletionTitle {
            get {
                return ResourceManager.GetString("StoreDeletionTitle", resourceCulture);
            }
        }

        internal static string StoreDeletionMessage {
            get {
                return ResourceManager.GetString("StoreDeletionMessage", resourceCulture);
            }
        }

        internal static string ToastMessageContent {
            get {
                return ResourceManager.GetString("ToastMessageContent", resourceCulture);
            }
        }

        internal static string ToastMessageSubContent {
            get {
                return ResourceManager.GetString("ToastMessageSubContent", resourceCulture);
            }
        }

        internal static string Storename {
            get {
                return ResourceManager.GetString("Storename", resourceCulture);
            }
        }

        internal static string StoreUrl {
            get {
                return ResourceManager.GetString("StoreUrl", resourceCulture);
            }
        }

        internal static string StaySignedIn {
            get {
                return ResourceManager.GetString("StaySignedIn", resourceCulture);
            }
        }

        internal static string SignOut {
            get {
                return ResourceManager.GetString("SignOut", resourceCulture);
            }
        }

        internal static string TimerProgressTitle {
            get {
                return ResourceManager.GetString("TimerProgressTitle", resourceCulture);
            }
        }
    }
}
