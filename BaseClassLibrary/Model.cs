/*
 * Declares the store model contracts: interfaces for providers, ICA providers, settings and
 * resources; lease properties; and the subscription enums, with small predicates over those enums.
 * NullProgressInfo is one shared no-op progress object that still shows up in an XML dump.
 * OrderMarker is a display order that compares as an ordinal string.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;

namespace Dazzle.Model
{
	public interface IProvider
	{
		string ID { get; }
		string UserGuid { get; }
		string StoreGuid { get; }
		string UserName { get; }
		string ConfigURL { get; }
		string ServiceRecordId { get; }
		LeasePropertiesResponseModel GetLeasePropertiesResponse(bool forceRefresh);
	}

	public interface IICAProvider
	{
		void SetLaunchParam(string jsonLaunchParam);
		string GetICAFile(string resourceId, string retryKey, bool allowCredUI, out string url, bool isRequestForPreLaunch, string transactionId);
	}

	public interface IGlobalState
	{
	}

	public class LeasePropertiesResponseModel
	{
		public LeaseProperties properties { get; set; }

		public class LeaseProperties
		{
			public bool telemetryHeadlessLaunchEnabled { get; set; }
			public double telemetryLaunchShadowDelayMins { get; set; }
			public double telemetryLaunchMinTimeIntervalMins { get; set; }
		}
	}

	public enum StoreConfigurationStatus
	{
		configDone,
		configPending
	}

	public interface IProviderSettings
	{
		bool IsLoaded { get; }
		void ReInit(string regkey);
		bool AutoRemoveUnsubscribedApps { get; set; }
		bool AutoInstallSubscribedApps { get; set; }
		bool UnsubscribeOnUninstall { get; set; }
		bool UseCategoryAsStartMenuPath { get; }
		bool UseCategoryAsDesktopPath { get; }
		bool UseDifferentPathsforStartmenuAndDesktop { get; }
		bool UseLegacyIconForFTA { get; }
		string StartMenuRootUnderPrograms { get; }
		string DesktopRoot { get; }
		string DesktopNameFormatString { get; }
		string StartMenuNameFormatString { get; }
		bool HideStore { get; set; }
		bool PutShortcutsInStartMenu { get; }
		/// <summary>
		/// This is the only nullable switch here, so an implementation can report "not set"
		/// separately from false.
		/// </summary>
		bool? PutShortcutsOnDesktop { get; }
		bool SilentlyUninstallRemovedResources { get; }
		bool DontWarnOfRemovedResources { get; }
		bool DontCreateAddRemoveEntry { get; }
		bool AutoReinstallModifiedApps { get; }
		bool TreatAsMandatory { get; }
		bool UseLegacyStore { get; }
		bool IsMandatory { get; set; }
		bool EnableStartMenuFolder { get; }
		TimeSpan LaunchTimeout { get; }
		bool ConnectionLeasingEnabled { get; }
		StoreConfigurationStatus StoreConfigurationStatus { get; set; }
	}

	public interface IResource
	{
		string FriendlyName { get; }
		string Description { get; }
		ServerSubscriptionState ServerState { get; }
		RecommendedMode Recommended { get; }
		bool ShowOnDesktop { get; }
		bool ShowOnStartmenu { get; }
		string StartmenuFolder { get; }
		string SubscriptionResponseReason { get; }
		string LaunchCommandLine { get; }
		IComparable DisplayOrder { get; }
		IComparable ServerSideDisplayOrder { get; }
		ObservableCollection<string> PublishedCategories { get; }
		ObrotroOnlinePromptMode? ObrotroOnlinePromptMode { get; }
		string Keywords { get; }
	}

	public interface IResourceViewModel
	{
	}

	public interface IDbDump
	{
		void DbDumpChild(XmlElement parent, string options);
	}

	public interface IProgressInfo
	{
	}

	public sealed class NullProgressInfo : IProgressInfo, IDbDump
	{
		/// <summary>
		/// The private constructor keeps this the only instance.
		/// </summary>
		public static readonly NullProgressInfo Singleton = new NullProgressInfo();

		NullProgressInfo()
		{
		}

		public void DbDumpChild(XmlElement parent, string options)
		{
			// Dumps as an empty NullProgressInfo element, so a dump shows that this placeholder
			// was attached.
			Utils.AppendChild(parent, "NullProgressInfo");
		}
	}

	public interface IMarker
	{
	}

	public sealed class OrderMarker : IComparable
	{
		readonly string order;

		public OrderMarker(string order)
		{
			this.order = order;
		}

		public int CompareTo(object obj)
		{
			// Compares ordinally against the other object's string form, so any IComparable
			// display order can be compared with it. For example, "10" sorts before "9" because
			// '1' < '9'. A null obj gives a positive result unless order is null too.
			return string.CompareOrdinal(order, obj?.ToString());
		}

		public override string ToString()
		{
			return order;
		}
	}

	public interface ISubscriptionData
	{
	}

	public class SubscriptionData : ISubscriptionData
	{
	}

	public enum SubscriptionState
	{
		Unsubscribed,
		Subscribing,
		Subscribed,
		Unsubscribing
	}

	public enum ServerSubscriptionState
	{
		Unapproved,
		Approved,
		Pending,
		Denied,
		Revoked
	}

	public enum RecommendedMode
	{
		Optional,
		AlwaysSubscribed
	}

	public enum ResourceType
	{
		Application,
		Desktop,
		File
	}

	public enum ObrotroOnlinePromptMode
	{
		DontPrompt,
		Prompt
	}

	public static class InstallerJob
	{
		public enum Status
		{
			Succeeded,
			Failed
		}
	}

	public static class SubscriptionStateUtils
	{
		public static bool IsLogicallySubscribed(SubscriptionState state)
		{
			// A subscribe in progress counts as subscribed; an unsubscribe in progress does not.
			return state == SubscriptionState.Subscribed || state == SubscriptionState.Subscribing;
		}

		public static bool IsATranssitionState(SubscriptionState state)
		{
			return state == SubscriptionState.Subscribing || state == SubscriptionState.Unsubscribing;
		}

		public static bool CanSubscribe(SubscriptionState state)
		{
			// Only a settled state allows a change. A resource in Subscribing can neither be
			// subscribed again nor unsubscribed until it reaches Subscribed.
			return state == SubscriptionState.Unsubscribed;
		}

		public static bool CanUnsubscribe(SubscriptionState state)
		{
			return state == SubscriptionState.Subscribed;
		}
	}

	public static class ServerSubscriptionStateUtils
	{
		public static bool IsApprovedPendingDeniedOrRevoked(ServerSubscriptionState state)
		{
			// Every state except Unapproved gives true, including Denied and Revoked.
			return state != ServerSubscriptionState.Unapproved;
		}
	}

	public static class CommonResource
	{
		public const string ToolTipWorksOffline = "Works offline";
	}
}
