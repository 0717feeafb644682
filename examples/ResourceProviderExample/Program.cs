/*
 * Writes three settings under a store key in the current-user hive, loads ProviderSettings from
 * that key and prints what it read. It then builds a StoreResource from inline XML, marks it
 * subscribed and revoked by the server, prints the outcome, and saves its server state into a
 * fresh Resource element.
 */
using System;
using System.Xml;
using Microsoft.Win32;
using Dazzle.Model;
using Dazzle.ResourceProvider;

// Reads a store's settings from a registry key written first, loads a resource from XML,
// revokes it while subscribed and saves it back.
static class Program
{
	const string StoreKey = @"Software\Obrotro\Dazzle\Sites\ExampleStore";

	const string ResourceXml = @"<Resource><RID>Example.Notepad</RID><FriendlyName>Notepad</FriendlyName>
<Description>Text editor</Description><ServerState>Approved</ServerState><resourceType>Application</resourceType>
<SubscriptionResponseReason></SubscriptionResponseReason><Category>Tools</Category><startmenupath>Tools</startmenupath>
<RecommendedMode>Optional</RecommendedMode><showondesktop>False</showondesktop><showonstartmenu>True</showonstartmenu>
<ResourceKey>notepad-key</ResourceKey><LaunchPreference>IcaFallbackToLease</LaunchPreference><LeaseSupported>True</LeaseSupported></Resource>";

	static void Main()
	{
		// CreateSubKey opens the key when it already exists, so a second run overwrites the same
		// values.
		using (RegistryKey key = Registry.CurrentUser.CreateSubKey(StoreKey))
		{
			// The values are written as strings, not DWORDs, so whatever reads them has to parse
			// text.
			key.SetValue("LaunchTimeoutMs", "45000");
			key.SetValue("startMenuDir", @"Startup\Dazzle Apps");
			key.SetValue("HideStore", "True");
		}

		var settings = new ProviderSettings(StoreKey);
		Console.WriteLine("LaunchTimeout: {0}", settings.LaunchTimeout);
		Console.WriteLine("StartMenuRootUnderPrograms: {0}", settings.StartMenuRootUnderPrograms);
		Console.WriteLine("HideStore: {0}", settings.HideStore);
		Console.WriteLine("AutoInstallSubscribedApps (default): {0}", settings.AutoInstallSubscribedApps);

		var doc = new XmlDocument();
		doc.LoadXml(ResourceXml);
		var resource = new StoreResource(doc.DocumentElement, null);
		// State is set before ServerState, so the revocation meets a resource that is already
		// subscribed.
		resource.State = SubscriptionState.Subscribed;
		resource.ServerState = ServerSubscriptionState.Revoked;
		Console.WriteLine("{0} revoked while subscribed: ServerState = {1}, CanUnSubscribe = {2}", resource.RID, resource.ServerState, resource.CanUnSubscribe);

		var saved = new XmlDocument();
		saved.AppendChild(saved.CreateElement("Resource"));
		resource.SaveServerStateToXml(saved.DocumentElement);
		Console.WriteLine(saved.OuterXml);
	}
}
