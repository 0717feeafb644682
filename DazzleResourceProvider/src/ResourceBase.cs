/*
 * Abstract base for a subscribable resource that keeps its server metadata, local subscription
 * state, launch settings and lease details, and raises change notifications through
 * ObservableBase. Server-side data is written by SaveServerStateToXml and read back by the
 * XmlElement constructor, so element names, text formats and which elements are optional must stay
 * in step between the two. State and ServerState are linked: a Revoked server state is reported as
 * Unapproved while the resource is logically subscribed, and a State change re-applies that rule.
 * Newer copies of a resource are folded in through MergeFromNewerVersion, and LaunchCommandLine is
 * looked up lazily in the current user's registry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Globalization;
using Dazzle.Model;
using Dazzle.Logger;

namespace Dazzle.ResourceProvider
{
	public abstract class ResourceBase : ObservableBase, IResource, IResourceViewModel, IDbDump
	{
		private string friendlyName;
		private string description;
		private bool supportsFallbackFromOffline;
		/// <summary>
		/// Readonly and owned by this resource; merges replace its contents instead of swapping the
		/// collection, so bindings to PublishedCategories stay valid.
		/// </summary>
		private readonly OwnedObservableCollection<IResource,String> publishedCategories;
		private RecommendedMode recommendedMode;
		private SubscriptionState state;
		private ServerSubscriptionState serverState;

		protected string localRegistryKey;
		private bool isPrelaunchResource;

		private bool showOnDesktop;
		private bool showOnStartmenu;
		private string startmenufolder;
		/// <summary>
		/// Backs VPrefer; it is not written by SaveServerStateToXml, so it does not survive a save
		/// and reload.
		/// </summary>
		bool vPrefer;
		private string appLimit;
		private string path;
		private string commandLineArgument;
		private string workingDirectory;
		private bool isLocalLaunchSuccessfull;

		private string resourceKey;
		private string launchPreference;

		private bool leaseSupported;
		private string leaseType;
		private double leaseVersion;

		/// <summary>
		/// Local display order; only _ServerSideDisplayOrder is persisted, under the element name
		/// "DisplayOrder".
		/// </summary>
		private IComparable _DisplayOrder;
		private IComparable _ServerSideDisplayOrder;

		/// <summary>
		/// Null means SupportsOfflineUse falls back to the value derived from Config; it is cleared
		/// again when the resource stops being logically subscribed.
		/// </summary>
		protected bool? supportsOfflineUseOverride;
		private string subscriptionResponseReason;

		public abstract String RID { get; }

		public abstract IProvider Provider { get; }
		public abstract bool HaveSuitableClient { get; }

		public abstract String ImageFile16 { get; protected set; }
		public abstract String ImageFile32 { get; protected set; }
		public abstract String ImageFile48 { get; protected set; }
		public abstract String ImageFile256 { get; protected set; }

		public abstract String ExtensionClientTypes { get; }

		public abstract InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI);

		public abstract String GetThumbprint();

        public bool IsPreLaunchResource
        {
            get { return isPrelaunchResource; }
            set { isPrelaunchResource = value; }
        }

		/// <summary>
		/// Enums and bools are written with ToString so the constructor can read them back with
		/// Enum.Parse and Convert.ToBoolean. Optional elements are written only when they carry a
		/// value, and the constructor gives each missing one a default.
		/// </summary>
		public virtual void SaveServerStateToXml(XmlElement e)
		{
			Utils.AppendChild(e, "FriendlyName").InnerText = friendlyName;
			Utils.AppendChild(e, "Description").InnerText  = description;
			Utils.AppendChild(e, "ServerState").InnerText  = serverState.ToString();
			Utils.AppendChild(e, "resourceType").InnerText = _resourceType.ToString();

			// Only an empty element is written, and the constructor checks for the element being
			// present, not for its text.
			if (supportsFallbackFromOffline)
				Utils.AppendChild(e, "SupportsFallbackFromOffline");

			foreach (string category in publishedCategories)
				Utils.AppendChild(e, "Category").InnerText = category;

			Utils.AppendChild(e, "startmenupath").InnerText = startmenufolder;
			Utils.AppendChild(e, "RecommendedMode").InnerText = recommendedMode.ToString();
			Utils.AppendChild(e, "showondesktop").InnerText = this.showOnDesktop.ToString();
			Utils.AppendChild(e, "showonstartmenu").InnerText = this.showOnStartmenu.ToString();
			Utils.AppendChild(e, "SubscriptionResponseReason").InnerText = this.SubscriptionResponseReason;

            // Omitted when false; on reload a missing element leaves isPrelaunchResource at its
            // default of false.
            if (this.isPrelaunchResource)
            {
                Utils.AppendChild(e, "IsPrelaunchResource").InnerText = "true" ;
            }

			// Reading LaunchCommandLine here can trigger the registry lookup in its getter when no
			// value is cached yet.
			Utils.AppendChild(e, "LaunchCommandLine").InnerText = this.LaunchCommandLine;

			if (this.ObrotroOnlinePromptMode != null)
				Utils.AppendChild(e, "ObrotroOnlinePromptMode").InnerText = this.ObrotroOnlinePromptMode.ToString();

			if (this.Keywords != null)
				Utils.AppendChild(e, "Keywords").InnerText = this.Keywords;

			// The server-side order is stored as "DisplayOrder" and rebuilt as an OrderMarker from
			// its text, so its ToString output must be text OrderMarker can parse.
			if (this.ServerSideDisplayOrder != null)
				Utils.AppendChild(e, "DisplayOrder").InnerText = this.ServerSideDisplayOrder.ToString();

			// Empty and null keys are both skipped, and the constructor turns a missing element
			// into string.Empty, so a null key comes back as empty after a save and reload.
			if (!string.IsNullOrEmpty(this.ResourceKey))
				Utils.AppendChild(e, "ResourceKey").InnerText = this.ResourceKey;

			if (!string.IsNullOrEmpty(this.LaunchPreference))
				Utils.AppendChild(e, "LaunchPreference").InnerText = this.LaunchPreference;

			Utils.AppendChild(e, "LeaseSupported").InnerText = this.LeaseSupported.ToString();

			if(!string.IsNullOrEmpty(this.LeaseType))
				Utils.AppendChild(e, "LeaseType").InnerText = this.LeaseType;

			// Zero or negative versions are not written; on reload they become 0.0.
			if (this.LeaseVersion > 0) 
			{
				// Invariant culture keeps the decimal point stable: 1.5 is written as "1.5" even
				// under a culture that would produce "1,5", matching the invariant parse in the
				// constructor.
				String leaseVersion = this.LeaseVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
				if(!string.IsNullOrEmpty(leaseVersion))
					Utils.AppendChild(e, "LeaseVersion").InnerText = leaseVersion;
			}
		}

		/// <summary>
		/// Chains to the protected constructor first so publishedCategories exists before
		/// categories are added below. The required elements are read without a null check and are
		/// expected to be present; the optional ones are checked one by one.
		/// </summary>
		public ResourceBase(XmlElement e)
			: this()
		{
            friendlyName = Utils.GetChildByTagName(e, "FriendlyName").InnerText;
			description  = Utils.GetChildByTagName(e, "Description").InnerText;
			// Enum.Parse throws on a name the enum does not define, so a stored state name the
			// enum lacks fails the whole load.
			serverState  = (ServerSubscriptionState)Enum.Parse(typeof(ServerSubscriptionState), Utils.GetChildByTagName(e, "ServerState").InnerText);
			// Presence of the element alone sets the flag, matching the empty element written by
			// SaveServerStateToXml.
			supportsFallbackFromOffline = null != Utils.GetChildByTagName(e, "SupportsFallbackFromOffline");
			SubscriptionResponseReason = Utils.GetChildByTagName(e, "SubscriptionResponseReason").InnerText;

			XmlElement resourceTypeElement = Utils.GetChildByTagName(e, "resourceType");
			this._resourceType = (ResourceType)Enum.Parse(typeof(ResourceType), resourceTypeElement.InnerText);

			string recommendationStr = Utils.GetChildByTagName(e, "RecommendedMode").InnerText;
			this.startmenufolder = Utils.GetChildByTagName(e, "startmenupath").InnerText;
			recommendedMode = (RecommendedMode)Enum.Parse(typeof(RecommendedMode), recommendationStr);

			showOnDesktop = Convert.ToBoolean(Utils.GetChildByTagName(e, "showondesktop").InnerText);
			showOnStartmenu = Convert.ToBoolean(Utils.GetChildByTagName(e, "showonstartmenu").InnerText);


			foreach (String category in Utils.GetChildListByTagName(e, "Category"))
				publishedCategories.Add(category);

			XmlElement child = Utils.GetChildByTagName(e, "ObrotroOnlinePromptMode");
			if (child != null)
				this.ObrotroOnlinePromptMode = (ObrotroOnlinePromptMode)Enum.Parse(typeof(ObrotroOnlinePromptMode), child.InnerText);

            child = Utils.GetChildByTagName(e, "IsPrelaunchResource");
            if(child != null)
            {
                this.isPrelaunchResource = Convert.ToBoolean(child.InnerText);
            }

			child = Utils.GetChildByTagName(e, "LaunchCommandLine");
			if (child != null)
				this.LaunchCommandLine = child.InnerText;

			child = Utils.GetChildByTagName(e, "Keywords");
			if (child != null)
				this.Keywords = child.InnerText;

			child = Utils.GetChildByTagName(e, "DisplayOrder");
			if (child != null)
				this.ServerSideDisplayOrder = new OrderMarker(child.InnerText);

			child = Utils.GetChildByTagName(e, "ResourceKey");
			this.resourceKey = child != null ? child.InnerText : string.Empty;

			child = Utils.GetChildByTagName(e, "LaunchPreference");
			this.launchPreference = child != null ? child.InnerText : string.Empty;

			// A missing or unparsable value leaves leaseSupported at its current value instead of
			// throwing.
			child = Utils.GetChildByTagName(e, "LeaseSupported");
			if (child != null)
			{
				bool leaseSupportedTemp = false;
				if (bool.TryParse(child.InnerText, out leaseSupportedTemp))
					this.leaseSupported = leaseSupportedTemp;
			}

			child = Utils.GetChildByTagName(e, "LeaseType");
			this.leaseType = child != null ? child.InnerText : string.Empty;

			child = Utils.GetChildByTagName(e, "LeaseVersion");
			// Reset before parsing so a missing or malformed element gives 0.0, which
			// SaveServerStateToXml then omits.
			this.leaseVersion = 0.0d;
			if (child != null)
			{
				double leaseVersionTemp = 0.0d;
				if(double.TryParse(child.InnerText, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out leaseVersionTemp))
					this.leaseVersion = leaseVersionTemp;
			}
		}

		/// <summary>
		/// Starts as the shared null-object instance, so Progress is not null unless a caller sets
		/// it to null.
		/// </summary>
		IProgressInfo progress = NullProgressInfo.Singleton;

		protected ResourceBase()
		{
			publishedCategories = new OwnedObservableCollection<IResource,string>(this);
		}

		public override String ToString()
		{
			return RID;
		}

		private System.Collections.Generic.List<string> _WhiteListURL = new System.Collections.Generic.List<string>();
		public System.Collections.Generic.List<string> WhiteListURL
		{
			get
			{
				return _WhiteListURL;
			}
			set
			{
				_WhiteListURL = value;
			}
		}

		/// <summary>
		/// Raises the properties that depend on the one that changed, then passes the name to the
		/// base class.
		/// </summary>
		protected override void OnPropertyChanges(ref PropertyChangeBlock block, string name)
		{
			if (Eq(name, "State"))
			{
				NotifyPropertyChanged(ref block, "CanSubscribe");
				NotifyPropertyChanged(ref block, "CanUnSubscribe");
				// Once the resource is no longer logically subscribed, any manual offline override
				// is dropped, so SupportsOfflineUse returns to its Config-derived value and
				// listeners are told.
				if (!SubscriptionStateUtils.IsLogicallySubscribed(State) && supportsOfflineUseOverride != null)
				{
					supportsOfflineUseOverride = null;
					NotifyPropertyChanged(ref block, "SupportsOfflineUse");
				}
			}
			if (Eq(name, "FriendlyName"))
			{
				NotifyPropertyChanged(ref block, "StoreToolTip");
                NotifyPropertyChanged(ref block, "MyAppToolTip");
			}
			if (Eq(name, "SupportsOfflineUse"))
			{
				// Only MyAppToolTip depends on SupportsOfflineUse; StoreToolTip depends on
				// ShowAsOfflineInUI instead.
				NotifyPropertyChanged_NoCheck("MyAppToolTip");
			}

			base.OnPropertyChanges(ref block, name);
		}

		public override void DbDumpChild(XmlElement parent, string options)
		{
			XmlElement us = Utils.AppendChild(parent, "ResourceBase");
			DbDumpSelf(us, options);
		}

		/// <summary>
		/// Any exception while dumping is caught and its message is written as an "Exception"
		/// element, so one failing property does not abort the rest of the dump.
		/// </summary>
		public override void DbDumpSelf(XmlElement e, string options)
		{
			try
			{
				Utils.AppendChild(e, "RID").InnerText = RID;
				Utils.AppendChild(e, "State").InnerText = Enum.GetName(typeof(SubscriptionState), state);
				Utils.AppendChild(e, "FriendlyName").InnerText = FriendlyName;
				Utils.AppendChild(e, "Description").InnerText = Description;
				foreach (String category in PublishedCategories)
					Utils.AppendChild(e, "Category").InnerText = category;

				if (Progress != null)
					((IDbDump)Progress).DbDumpChild(e, options + ",!presource");

				Utils.AppendChild(e, "SubscriptionResponseReason").InnerText = SubscriptionResponseReason;

				base.DbDumpSelf(e, options);
			}
			catch (Exception exc)
			{
				Utils.AppendChild(e, "Exception").InnerText = exc.Message;

			}
		}

		public bool VPrefer
		{
			get { return vPrefer; }
			set
			{
				if (this.vPrefer != value)
				{
					this.vPrefer = value;
					NotifyPropertyChanged("VPrefer");
				}
			}
		}

		public string AppLimit
		{
			get { return appLimit; }
			set
			{
				if (appLimit != value)
				{
					appLimit = value;
					NotifyPropertyChanged("AppLimit");
				}
			}
		}

		public string Path
		{
			get { return path; }
			set
			{
				if (path != value)
				{
					path = value;
					NotifyPropertyChanged("Path");
				}
			}
		}

		public string CommandLineArgument
		{
			get { return commandLineArgument; }
			set
			{
				if (commandLineArgument != value)
				{
					commandLineArgument = value;
					NotifyPropertyChanged("CommandLineArgument");
				}
			}
		}

		public string WorkingDirectory
		{
			get { return workingDirectory; }
			set
			{
				if (workingDirectory != value)
				{
					workingDirectory = value;
					NotifyPropertyChanged("WorkingDirectory");
				}
			}
		}

		public bool IsLocalLaunchSuccessfull
		{
			get { return isLocalLaunchSuccessfull; }
			set
			{
				if (isLocalLaunchSuccessfull != value)
				{
					isLocalLaunchSuccessfull = value;
					NotifyPropertyChanged("IsLocalLaunchSuccessfull");
				}
			}
		}

		public string LocalRegistryKey
		{
			get { return localRegistryKey; }
			set
			{
				if (localRegistryKey != value)
				{
					localRegistryKey = value;
					NotifyPropertyChanged("LocalRegistryKey");
				}
			}
		}

		public String FriendlyName
		{
			get { return friendlyName; }
			protected set
			{
				if (friendlyName != value)
				{
					friendlyName = value;
					NotifyPropertyChanged("FriendlyName");
				}
			}
		}

		public bool ShowOnDesktop
		{
			get { return showOnDesktop; }
			protected set
			{
				if (showOnDesktop != value)
				{
					showOnDesktop = value;
					NotifyPropertyChanged("ShowOnDesktop");
				}
			}
		}

		public bool ShowOnStartmenu
		{
			get { return showOnStartmenu; }
			protected set
			{
				if (showOnStartmenu != value)
				{
					showOnStartmenu = value;
					NotifyPropertyChanged("ShowOnStartmenu");
				}
			}
		}

		public string StartmenuFolder
		{
			get { return startmenufolder; }
			protected set
			{
				if (startmenufolder != value)
				{
					startmenufolder = value;
					NotifyPropertyChanged("StartmenuFolder");
				}
			}
		}

		public string StoreToolTip
		{
			get
			{
				if (ShowAsOfflineInUI)
					return FriendlyName + " - " + CommonResource.ToolTipWorksOffline;
				else
					return FriendlyName;
			}
		}
		public string MyAppToolTip
		{
			get
			{
				if (SupportsOfflineUse)
					return FriendlyName + " - " + CommonResource.ToolTipWorksOffline;
				else
					return FriendlyName;
			}
		}

		/// <summary>
		/// Unlike most setters here, this one raises a notification even when the value has not
		/// changed.
		/// </summary>
		public IComparable DisplayOrder
		{
			get { return _DisplayOrder; }
			set
			{
				_DisplayOrder = value;
				NotifyPropertyChanged("DisplayOrder");
			}
		}

		public IComparable ServerSideDisplayOrder
		{
			get { return _ServerSideDisplayOrder; }
			set
			{
				_ServerSideDisplayOrder = value;
				NotifyPropertyChanged("ServerSideDisplayOrder");
			}
		}


		public String Description
		{
			get { return description; }
			protected set
			{
				if (description != value)
				{
					description = value;
					NotifyPropertyChanged("Description");
				}
			}
		}

		/// <summary>
		/// Used only by StoreToolTip; subclasses may override it to show the offline suffix on a
		/// different condition.
		/// </summary>
		protected virtual bool ShowAsOfflineInUI
		{
			get { return !Config.TreatOfflineAppsAsOnline; }
		}

		/// <summary>
		/// An override set through the setter wins; otherwise the value is true only when Config
		/// does not treat offline apps as online and ObrotroRadeProg is not empty.
		/// </summary>
		public virtual bool SupportsOfflineUse
		{
			get { 
				if (supportsOfflineUseOverride != null)
					return supportsOfflineUseOverride.Value;

				return !Config.TreatOfflineAppsAsOnline &&
					(!(String.IsNullOrEmpty(Config.ObrotroRadeProg)));
			}
			set
			{
				// The value is compared with the effective value, so setting what Config already
				// gives stores no override. For example, if Config yields false, setting false
				// leaves the override null, while setting true stores true.
				if (value != SupportsOfflineUse)
				{
					supportsOfflineUseOverride = value;
					NotifyPropertyChanged("SupportsOfflineUse");
				}
			}
		}

		public virtual bool SupportsFallbackFromOffline
		{
			get { return supportsFallbackFromOffline; }
			protected set
			{
				if (supportsFallbackFromOffline != value)
				{
					supportsFallbackFromOffline = value;
					NotifyPropertyChanged("SupportsFallbackFromOffline");
				}
			}
		}

		public ObservableCollection<String> PublishedCategories
		{
			get { return publishedCategories; }
		}

		public RecommendedMode Recommended
		{
			get { return recommendedMode; }
			set
			{
				if (value != recommendedMode)
				{
					recommendedMode = value;
					NotifyPropertyChanged("Recommended");
				}
			}
		}

		public ServerSubscriptionState ServerState
		{
			get
			{
				return serverState;
			}
			set
			{
				// A Revoked value is first passed through OverrideStateForRevokeApp, so a
				// subscribed resource records Unapproved instead.
				ServerSubscriptionState overriddenServerState = OverrideStateForRevokeApp(value);
				if (overriddenServerState != serverState)
				{
					serverState = overriddenServerState;
					NotifyPropertyChanged("ServerState");
				}
			}
		}

		private ServerSubscriptionState OverrideStateForRevokeApp(ServerSubscriptionState newServerState)
		{
		 	// Example: with State logically subscribed, Revoked maps to Unapproved; with State not
		 	// subscribed, Revoked is kept unchanged. Every other value passes through as is.
		 	if (newServerState == ServerSubscriptionState.Revoked && SubscriptionStateUtils.IsLogicallySubscribed(State))
				return ServerSubscriptionState.Unapproved;
			return newServerState;
		}

		public string SubscriptionResponseReason
		{
			get
			{
				return subscriptionResponseReason;
			}
			set
			{
				if (value != subscriptionResponseReason)
				{
					subscriptionResponseReason = value;
					NotifyPropertyChanged("SubscriptionResponseReason");
				}
			}
		}
		public bool CanSubscribe
		{
			get { return SubscriptionStateUtils.CanSubscribe(State); }
		}

        /// <summary>
        /// AlwaysSubscribed resources can never be unsubscribed. Otherwise unsubscribing is allowed
        /// if either the local State allows it or the server state is approved, pending, denied or
        /// revoked.
        /// </summary>
        public bool CanUnSubscribe
        {
            get 
            {
                if (this.Recommended == RecommendedMode.AlwaysSubscribed)
                    return false;

                if (SubscriptionStateUtils.CanUnsubscribe(this.State))
                    return true;

				if (ServerSubscriptionStateUtils.IsApprovedPendingDeniedOrRevoked(ServerState))
					return true;

				return false;
            }
        }

		/// <summary>
		/// State is assigned before ServerState is re-evaluated, so the revoke override sees the
		/// new State. For example, a stored Revoked becomes Unapproved as soon as State turns
		/// subscribed, and the ServerState notification is raised before the State one.
		/// </summary>
		public virtual SubscriptionState State
		{
			get { return state; }
			set
			{
				if (value != state)
				{
					state = value;
					this.ServerState = OverrideStateForRevokeApp(ServerState);
					NotifyPropertyChanged("State");
				}
			}
		}

		public IProgressInfo Progress
		{
			get { return progress; }
			set
			{
				if (!Object.ReferenceEquals(progress, value))
				{
					progress = value;
					NotifyPropertyChanged("Progress");
				}
			}
		}

		bool _showBorder = false;

		public bool ShowBorder { 
			get { return _showBorder; }
			set
			{
				if (value != _showBorder)
				{
					_showBorder = value;
					NotifyPropertyChanged("ShowBorder");
				}
			}
		}

		bool _IsLaunching = false;

		public bool IsLaunching
		{
			get { return _IsLaunching; }
			set
			{
				if (value != _IsLaunching)
				{
					_IsLaunching = value;
					NotifyPropertyChanged("IsLaunching");
				}
			}
		}

		IMarker _Marker = null;

		public IMarker Marker
		{
			get
			{
				return _Marker;
			}
			set
			{
				if (!Object.ReferenceEquals(value, _Marker))
				{
					_Marker = value;
					NotifyPropertyChanged("Marker");
				}
			}
		}

		public virtual bool SupportsServerSideSubscription {
			get { return false; }
		}

		/// <summary>
		/// A local State that is mid-transition is kept instead of being overwritten. The registry
		/// key and thumbprint are taken from the newer copy because they are not part of the server
		/// data, and the key is assigned to the field directly, so no LocalRegistryKey notification
		/// is raised. Inputs that are not a ResourceBase are ignored.
		/// </summary>
		public virtual void MergeFromNewerVersion(IResource newVersion)
		{
			ResourceBase newResource = newVersion as ResourceBase;
			if (newResource != null)
			{
				if (!SubscriptionStateUtils.IsATranssitionState(State))
					State = newResource.State;

				localRegistryKey = newResource.localRegistryKey;
				LocalThumbprint = newResource.LocalThumbprint;

				MergeFromServerVersion(newResource);
			}
		}

		/// <summary>
		/// Copies the server-owned fields through their setters, so each real change raises a
		/// notification.
		/// </summary>
		protected void MergeFromServerVersion(IResource newVersion)
		{
			try
			{
				FriendlyName = newVersion.FriendlyName;
				Description = newVersion.Description;
                // In demo mode, demo resources keep their local ServerState and only other
                // resources take the server's value.
                if (Config.DemoMode)
                {
                    if (!Utils.IsDemoResource(RID))
                    {
                        this.ServerState = newVersion.ServerState;
                    }
                }
                else
                {
                    this.ServerState = newVersion.ServerState;
                }
				Recommended = newVersion.Recommended;
				ShowOnDesktop = newVersion.ShowOnDesktop;
				ShowOnStartmenu = newVersion.ShowOnStartmenu;
				StartmenuFolder = newVersion.StartmenuFolder;
				SubscriptionResponseReason = newVersion.SubscriptionResponseReason;
				// The launch command line is taken from the server only for File resources; other
				// types keep the locally resolved value.
				if (this.ResourceType == ResourceType.File)
            		LaunchCommandLine = newVersion.LaunchCommandLine;

				// A null order in the newer version does not clear an existing one.
				if (newVersion.DisplayOrder != null)
					DisplayOrder = newVersion.DisplayOrder;

				if (newVersion.ServerSideDisplayOrder != null)
					ServerSideDisplayOrder = newVersion.ServerSideDisplayOrder;

				// Categories are replaced in place so the owned collection instance is kept.
				ListUtils.ReplaceContents(PublishedCategories, newVersion.PublishedCategories);

				// Unlike the display orders, these two are copied even when null, so a null in the
				// newer version clears the local value.
				ObrotroOnlinePromptMode = newVersion.ObrotroOnlinePromptMode;

				Keywords = newVersion.Keywords;
			}
			catch (Exception)
			{
				throw;
			}
		}


		protected string _LaunchCommandLine = null;

		/// <summary>
		/// The lookup is cached in _LaunchCommandLine, and a null result is not cached, so the
		/// registry is searched again on every get until a value is found or set. The setter raises
		/// no change notification.
		/// </summary>
		public string LaunchCommandLine
		{
			get
			{
				if (_LaunchCommandLine == null)
				{
					// Searches the current user's Uninstall entries for one whose ObrotroID value
					// equals RID and whose LaunchString holds the command line.
					using (Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
					{
						if (rkey != null)
						{
							string[] subkeys = rkey.GetSubKeyNames();
							if (subkeys != null)
							{
								foreach (String subkey in subkeys)
								{
									using (Microsoft.Win32.RegistryKey skey = rkey.OpenSubKey(subkey))
									{
										String obrotroId = skey.GetValue("ObrotroID") as String;
										if (this.RID == obrotroId)
										{
											String launchString = skey.GetValue("LaunchString") as String;
											if (launchString != null)
											{
												_LaunchCommandLine = launchString;
												return _LaunchCommandLine;
											}
											else
											{
												// If we've found an entry with this RID, we can't reasonably expect this function
												// to work - so no point to continue searching.
												break;
											}
										}
									}

								}
							}
						}
					}

					// If we didn't find the launchString in above we check in this registry location:
					using (Microsoft.Win32.RegistryKey rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Obrotro\Dazzle\Native\" + this.RID))
					{
						// Second location, keyed directly by RID under the current user's Software
						// hive.
						if (rkey != null)
						{
							String launchString = rkey.GetValue("LaunchString") as String;
							if (launchString != null)
							{
								_LaunchCommandLine = launchString;
								return launchString;
							}
						}
					}

					if (_LaunchCommandLine != null)
						Tracer.Misc.Trace("WARNING found launchCommandLine in registry, but not set on object {0}", _LaunchCommandLine);
				}
				return _LaunchCommandLine;
			}
			set
			{
				if (_LaunchCommandLine != value)
				{
					_LaunchCommandLine = value;
				}
			}
		}

		public virtual bool RequiresReinstall()
		{
			return false;
		}

		/// <summary>
		/// Nullable so SaveServerStateToXml can omit it and the constructor can leave it null when
		/// the element is absent.
		/// </summary>
		public ObrotroOnlinePromptMode? ObrotroOnlinePromptMode { get; set; }

		string _Keywords = null;

		public string Keywords
		{
			get { return _Keywords; }
			set
			{
				if (_Keywords != value)
				{
					_Keywords = value;
					NotifyPropertyChanged("Keywords");
				}
			}
		}

		ResourceType _resourceType;

		public ResourceType ResourceType
		{
			get { return _resourceType; }
			set
			{
				if (_resourceType != value)
				{
					_resourceType = value;
					NotifyPropertyChanged("ResourceType");
				}
			}
		}

		public abstract IEnumerable<string> FileExtensions { get; }

		/// <summary>
		/// The default subscribe returns a new SubscriptionData without contacting any server;
		/// SupportsServerSideSubscription is false here as well.
		/// </summary>
		public virtual ISubscriptionData Subscribe(ISubscriptionData workflowData, bool allowCredUi) 
		{
			return new SubscriptionData();

		}

		public virtual void Unsubscribe(bool allowCredUi)
		{
		}

		public virtual void SetServerDisplayOrder(bool allowCredUi)
		{
		}

		/// <summary>
		/// Always raises a notification, even when the value has not changed.
		/// </summary>
		public string LocalThumbprint
		{
			get 
			{
				return _LocalThumbprint;
			}
			set
			{
				_LocalThumbprint = value; 
				NotifyPropertyChanged("LocalThumbprint");
			}
		}

		string _LocalThumbprint;

		/// <summary>
		/// ResourceKey, LaunchPreference, LeaseSupported, LeaseType and LeaseVersion raise no
		/// change notifications; they are persisted by SaveServerStateToXml and restored by the
		/// XmlElement constructor.
		/// </summary>
		public string ResourceKey
		{
			get { return resourceKey; }
			set
			{
				if (resourceKey != value)
				{
					resourceKey = value;
				}
			}
		}

		public string LaunchPreference
		{
			get { return launchPreference; }
			set
			{
				if (launchPreference != value)
				{
					launchPreference = value;
				}
			}
		}

		public bool LeaseSupported
		{
			get { return leaseSupported; }
			set
			{
				this.leaseSupported = value;
			}
		}

		public string LeaseType
		{
			get { return leaseType; }
			set
			{
				if (leaseType != value)
				{
					leaseType = value;
				}
			}
		}

		/// <summary>
		/// SaveServerStateToXml writes this only when it is above zero, so zero or a negative
		/// version is lost on save and reload.
		/// </summary>
		public double LeaseVersion
		{
			get { return leaseVersion; }
			set
			{
				if (leaseVersion != value)
				{
					leaseVersion = value;
				}
			}
		}

		public bool IsFromWebCache { get; set; }
	}
}
