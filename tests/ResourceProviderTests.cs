/*
 * Tests registry-backed provider settings and the store resource model. ProviderSettings reads
 * each value from layered current-user keys in a fixed order: the shared policy key, then the
 * store key, then the primary store, then the user key, then a built-in default. Its setters write
 * back to the store key. StoreResource is built from a Resource XML element and can write its
 * server state back to XML. It also merges newer versions and raises change notifications for
 * dependent properties.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Win32;
using Dazzle.Model;
using Dazzle.ResourceProvider;
using Xunit;

namespace Dazzle.Tests
{
	public class ProviderSettingsTests
	{
		/// <summary>
		/// Creates a uniquely named store key under the current user's Sites key. It returns the
		/// path relative to the current user, which is what ProviderSettings takes.
		/// </summary>
		static string NewStoreKey(params (string name, string value)[] values)
		{
			string path = @"Software\Obrotro\Dazzle\Sites\test-" + Guid.NewGuid().ToString("N");
			using (var key = Registry.CurrentUser.CreateSubKey(path))
				foreach (var v in values)
					key.SetValue(v.name, v.value);
			return path;
		}

		/// <summary>
		/// A null value deletes the name, with no error if it is absent, so the same helper both
		/// sets and clears the shared keys.
		/// </summary>
		static void SetValues(string path, params (string name, string value)[] values)
		{
			using (var key = Registry.CurrentUser.CreateSubKey(path))
				foreach (var v in values)
					if (v.value == null)
						key.DeleteValue(v.name, false);
					else
						key.SetValue(v.name, v.value);
		}

		[Fact]
		public void LayeredKeysAreReadInOrderAndSharedPolicyComesFirst()
		{
			string primary = NewStoreKey(("LegacyFtaIcons", "True"), ("HideStore", "False"));
			string store = NewStoreKey(("HideStore", "True"), ("putShortcutsInStartMenu", "True"), ("LaunchTimeoutMs", "1500"));
			// PrimaryStoreConfigRegistryKey in the user key points the settings at the primary
			// store key made above.
			SetValues(@"Software\Obrotro\Dazzle", ("PrimaryStoreConfigRegistryKey", primary), ("LegacyFtaIcons", "False"), ("UseLegacyStore", "True"));
			SetValues(@"Software\Policies\Obrotro\Dazzle", ("putShortcutsInStartMenu", "False"));
			try
			{
				var settings = new ProviderSettings(store);
				Assert.True(settings.HideStore);                 // store key before the primary store
				Assert.True(settings.UseLegacyIconForFTA);       // primary store before the user key
				Assert.True(settings.UseLegacyStore);            // user key
				Assert.False(settings.PutShortcutsInStartMenu);  // shared policy before the store key
				Assert.True(settings.AutoInstallSubscribedApps); // default
				Assert.Equal(TimeSpan.FromMilliseconds(1500), settings.LaunchTimeout);
			}
			finally
			{
				// Every ProviderSettings reads these shared keys, so the values set here are
				// removed even when an assertion fails.
				SetValues(@"Software\Obrotro\Dazzle", ("PrimaryStoreConfigRegistryKey", null), ("LegacyFtaIcons", null), ("UseLegacyStore", null));
				SetValues(@"Software\Policies\Obrotro\Dazzle", ("putShortcutsInStartMenu", null));
			}
		}

		[Fact]
		public void SettersWriteBackToTheStoreKey()
		{
			string store = NewStoreKey();
			var settings = new ProviderSettings(store);
			settings.HideStore = true;
			settings.AutoRemoveUnsubscribedApps = false;
			settings.StoreConfigurationStatus = StoreConfigurationStatus.configPending;
			Assert.Equal(StoreConfigurationStatus.configPending, new ProviderSettings(store).StoreConfigurationStatus);   // read first
			var reread = new ProviderSettings(store);
			Assert.True(reread.HideStore);
			Assert.False(reread.AutoRemoveUnsubscribedApps);
			// LaunchTimeout was never set on this key, so the positive value comes from the
			// default.
			Assert.True(reread.LaunchTimeout > TimeSpan.Zero);
			Assert.Equal(StoreConfigurationStatus.configPending, reread.StoreConfigurationStatus);
		}

		[Fact]
		public void StartMenuFolderIsMovedOutOfStartupAndCleaned()
		{
			// An underscore is added only when the first segment is Startup, in any case.
			// Startupper is left alone.
			Assert.Equal(@"_Startup\Apps", ProviderSettings.EnsureDirectoryIsNotUnderStartup(@"Startup\Apps"));
			Assert.Equal("_startup", ProviderSettings.EnsureDirectoryIsNotUnderStartup("startup"));
			Assert.Equal("Startupper", ProviderSettings.EnsureDirectoryIsNotUnderStartup("Startupper"));
			// The leading space, trailing tab, NUL character and .. segments are dropped, leaving
			// Apps\Tools. startMenuDir goes through both steps, so ..\Startup\Apps becomes
			// _Startup\Apps.
			Assert.Equal(@"Apps\Tools", ProviderSettings.RemoveSpecialCharacters(" \\..\\Apps\0\\..\\Tools\t"));
			Assert.Equal(@"_Startup\Apps", new ProviderSettings(NewStoreKey(("startMenuDir", @"..\Startup\Apps"))).StartMenuRootUnderPrograms);
		}

		[Fact]
		public void ConnectionLeasingNeedsTheStoreSettingAndTheFeatureFlag()
		{
			// With the store setting True, the result follows the Config feature value. False or a
			// missing value turns leasing off.
			Assert.Equal(Config.ConnectionLeasingEnabled, new ProviderSettings(NewStoreKey(("AdvancedWorkspaceResiliencyEnabled", "True"))).ConnectionLeasingEnabled);
			Assert.False(new ProviderSettings(NewStoreKey(("AdvancedWorkspaceResiliencyEnabled", "False"))).ConnectionLeasingEnabled);
			Assert.False(new ProviderSettings(NewStoreKey()).ConnectionLeasingEnabled);
		}
	}

	public class ResourceTests
	{
		/// <summary>
		/// Builds a resource with two categories, A and B, and parses it with a null second
		/// argument. extra is inserted just before the closing tag.
		/// </summary>
		internal static StoreResource Load(string rid, string extra = "", string serverState = "Approved", string name = "Notepad")
		{
			var doc = new XmlDocument();
			doc.LoadXml("<Resource><RID>" + rid + "</RID><FriendlyName>" + name + "</FriendlyName><Description>Editor</Description>" +
				"<ServerState>" + serverState + "</ServerState><resourceType>Application</resourceType><SubscriptionResponseReason>r</SubscriptionResponseReason>" +
				"<startmenupath>Tools</startmenupath><RecommendedMode>Optional</RecommendedMode><showondesktop>True</showondesktop>" +
				"<showonstartmenu>False</showonstartmenu><Category>A</Category><Category>B</Category>" + extra + "</Resource>");
			return new StoreResource(doc.DocumentElement, null);
		}

		/// <summary>
		/// Writes only the server state into an empty Resource element, the form the round-trip
		/// test reads back.
		/// </summary>
		static XmlElement Save(ResourceBase resource)
		{
			var doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("Resource"));
			resource.SaveServerStateToXml(doc.DocumentElement);
			return doc.DocumentElement;
		}

		[Fact]
		public void ServerStateSurvivesAnXmlRoundTrip()
		{
			var resource = Load("App.1", "<IsPrelaunchResource>true</IsPrelaunchResource><DisplayOrder>b</DisplayOrder><Keywords>k</Keywords>" +
				"<ResourceKey>key1</ResourceKey><LaunchPreference>LeaseOnly</LaunchPreference><LeaseSupported>True</LeaseSupported>" +
				"<LeaseType>app</LeaseType><LeaseVersion>2.5</LeaseVersion><ObrotroOnlinePromptMode>Prompt</ObrotroOnlinePromptMode>");
			var copy = new StoreResource(Save(resource), null);
			// Saving, reloading and saving again must give the same XML and the same thumbprint.
			Assert.Equal(Save(resource).OuterXml, Save(copy).OuterXml);
			Assert.Equal("App.1", copy.RID);
			Assert.True(copy.IsPreLaunchResource);
			Assert.Equal(new[] { "A", "B" }, copy.PublishedCategories);
			Assert.Equal(2.5, copy.LeaseVersion);
			Assert.Equal(ObrotroOnlinePromptMode.Prompt, copy.ObrotroOnlinePromptMode);
			Assert.Equal(resource.GetThumbprint(), copy.GetThumbprint());
		}

		[Fact]
		public void MergeFromNewerVersionKeepsATransitionState()
		{
			var resource = Load("App.2");
			resource.State = SubscriptionState.Subscribing;
			var newer = Load("App.2", "<Category>C</Category>", "Pending", "Notepad 2");
			newer.State = SubscriptionState.Subscribed;
			// The local Subscribing state is kept over the newer Subscribed one. Name, server
			// state and categories come from the newer copy. A resource left in its loaded state
			// takes Subscribed instead.
			resource.MergeFromNewerVersion(newer);
			Assert.Equal(SubscriptionState.Subscribing, resource.State);
			Assert.Equal("Notepad 2", resource.FriendlyName);
			Assert.Equal(ServerSubscriptionState.Pending, resource.ServerState);
			Assert.Equal(new[] { "A", "B", "C" }, resource.PublishedCategories);

			var settled = Load("App.2");
			settled.MergeFromNewerVersion(newer);
			Assert.Equal(SubscriptionState.Subscribed, settled.State);
		}

		[Fact]
		public void RevokeAndUnsubscribeRules()
		{
			var subscribed = Load("App.3");
			subscribed.State = SubscriptionState.Subscribed;
			// Revoking a subscribed resource leaves it Unapproved. An unsubscribed resource keeps
			// Revoked and can still subscribe. AlwaysSubscribed removes the right to unsubscribe.
			subscribed.ServerState = ServerSubscriptionState.Revoked;
			Assert.Equal(ServerSubscriptionState.Unapproved, subscribed.ServerState);
			Assert.True(subscribed.CanUnSubscribe);
			Assert.False(subscribed.CanSubscribe);

			var unsubscribed = Load("App.4");
			unsubscribed.ServerState = ServerSubscriptionState.Revoked;
			Assert.Equal(ServerSubscriptionState.Revoked, unsubscribed.ServerState);
			Assert.True(unsubscribed.CanUnSubscribe);
			Assert.True(unsubscribed.CanSubscribe);
			Assert.False(Load("App.5", "", "Unapproved").CanUnSubscribe);

			subscribed.Recommended = RecommendedMode.AlwaysSubscribed;
			Assert.False(subscribed.CanUnSubscribe);
		}

		[Fact]
		public void PropertyChangesRaiseTheirDependentNamesOnce()
		{
			var resource = Load("App.6");
			var names = new List<string>();
			resource.PropertyChanged += (s, e) => names.Add(e.PropertyName);
			resource.State = SubscriptionState.Subscribed;
			// One State change raises CanSubscribe and CanUnSubscribe after it, each once.
			Assert.Equal(new[] { "State", "CanSubscribe", "CanUnSubscribe" }, names);

			var renamed = Load("App.6", "", "Approved", "Renamed");
			renamed.State = SubscriptionState.Subscribed;
			names.Clear();
			// Both copies are Subscribed, so the merge raises no State change. It raises only the
			// thumbprint, the name and the two tooltip names.
			resource.MergeFromNewerVersion(renamed);
			Assert.Equal(new[] { "LocalThumbprint", "FriendlyName", "StoreToolTip", "MyAppToolTip" }, names);

			var doc = new XmlDocument();
			doc.AppendChild(doc.CreateElement("Dump"));
			// The dump writes a ResourceBase element holding the merged name and a
			// NullProgressInfo node.
			resource.DbDumpChild(doc.DocumentElement, "");
			Assert.Equal("Renamed", doc.SelectSingleNode("/Dump/ResourceBase/FriendlyName").InnerText);
			Assert.NotNull(doc.SelectSingleNode("/Dump/ResourceBase/NullProgressInfo"));
		}

		[Fact]
		public void LaunchCommandLineIsFoundInTheRegistry()
		{
			string rid = "App." + Guid.NewGuid().ToString("N");
			// The launch string is found under the resource's Native subkey. Failing that, it
			// comes from an Uninstall subkey whose ID value names the resource. With neither,
			// LaunchCommandLine is null.
			using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Obrotro\Dazzle\Native\" + rid))
				key.SetValue("LaunchString", "notepad.exe /a");
			Assert.Equal("notepad.exe /a", Load(rid).LaunchCommandLine);

			string uninstalled = "App." + Guid.NewGuid().ToString("N");
			using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + uninstalled))
			{
				key.SetValue("ObrotroID", uninstalled);
				key.SetValue("LaunchString", "app.exe");
			}
			Assert.Equal("app.exe", Load(uninstalled).LaunchCommandLine);
			Assert.Null(Load("App.none").LaunchCommandLine);
		}
	}
}
