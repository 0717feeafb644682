/*
 * Client for a store's HTTP endpoints, all built on Request, which turns HTTP error responses into
 * CommsError or RetryException. Connect reads identity and resources, builds a StoreResource for
 * each, and saves them to a per-store XML file. When the store cannot be reached at the network
 * level, Connect reloads that file instead. GetICAFile posts the launch parameter set by
 * SetLaunchParam. Lease properties are fetched once and cached until a forced refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
	/// <summary>
	/// The store client: talks HTTP to a store for its identity, resource list, ICA files and lease properties,
	/// and keeps the resource list it read last, for when the store cannot be reached (cloud offline).
	/// </summary>
	public class StoreProvider : IProvider, IICAProvider
	{
		/// <summary>
		/// The per-site registry key; Connect writes it and ProviderSettings reads from it.
		/// </summary>
		const string SitesKey = @"Software\Obrotro\Dazzle\Sites\";

		readonly string baseUrl;
		/// <summary>
		/// EscapeDataString escapes '/' and ':', so the whole store URL becomes a single file name.
		/// </summary>
		readonly string savedStateFile;
		/// <summary>
		/// Sent as the body of every ICA file request; an empty string still writes a zero-byte
		/// JSON body.
		/// </summary>
		string launchParam = string.Empty;
		LeasePropertiesResponseModel leaseProperties;

		public StoreProvider(string storeUrl)
		{
			ConfigURL = storeUrl;
			// Trailing slashes are trimmed so that paths such as "/identity" join with exactly one
			// slash.
			baseUrl = storeUrl.TrimEnd('/');
			savedStateFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"Obrotro", "Dazzle", "Stores", Uri.EscapeDataString(baseUrl) + ".xml");
		}

		public string ID { get; private set; }
		public string UserGuid { get; private set; }
		public string StoreGuid { get; private set; }
		public string UserName { get; private set; }
		public string ConfigURL { get; }
		public string ServiceRecordId { get; private set; }

		public ProviderSettings Settings { get; private set; }
		public List<StoreResource> Resources { get; private set; }


		// Reads the store's identity and resources, and saves them. When the store cannot be reached,
		// uses the ones saved last time (Resources stays null without any) and answers false.
		public bool Connect()
		{
			var doc = new XmlDocument();
			bool online = true;
			try
			{
				var identity = JObject.Parse(Request("GET", "/identity", null));
				doc.LoadXml(Request("GET", "/resources", null));
				// Copies the identity onto the list's root element, so the saved file carries it
				// for offline use.
				foreach (var name in new[] { "ID", "StoreGuid", "UserGuid", "UserName", "ServiceRecordId" })
					doc.DocumentElement.SetAttribute(name, (string)identity[name]);
				// Written only when the identity includes the field.
				if (identity["AdvancedWorkspaceResiliencyEnabled"] != null)
					using (var siteKey = Registry.CurrentUser.CreateSubKey(SitesKey + (string)identity["ID"]))
						siteKey.SetValue("AdvancedWorkspaceResiliencyEnabled", (string)identity["AdvancedWorkspaceResiliencyEnabled"]);
			}
			catch (WebException e) when (e.Response == null)
			{
				Tracer.Misc.Error(e, "Store " + ConfigURL + " cannot be reached, using its saved resources");
				// Returns without touching the properties, so on a first call ID, Settings and
				// Resources stay null.
				if (!File.Exists(savedStateFile))
					return false;
				doc.Load(savedStateFile);
				online = false;
			}

			XmlElement store = doc.DocumentElement;
			ID = store.GetAttribute("ID");
			StoreGuid = store.GetAttribute("StoreGuid");
			UserGuid = store.GetAttribute("UserGuid");
			UserName = store.GetAttribute("UserName");
			ServiceRecordId = store.GetAttribute("ServiceRecordId");
			Settings = new ProviderSettings(SitesKey + ID);
			Resources = store.ChildNodes.OfType<XmlElement>().Select(e => new StoreResource(e, this)).ToList();
			// Only online reads are saved, so an offline reload never rewrites the file.
			if (online)
				SaveState(store);
			return online;
		}

		// Saves the identity (the attributes of the list read) and each resource's server state.
		void SaveState(XmlElement read)
		{
			// Rebuilt from Resources rather than copied from the read document, keeping only each
			// resource's server state.
			var doc = new XmlDocument();
			XmlElement store = (XmlElement)doc.AppendChild(doc.CreateElement("Resources"));
			foreach (XmlAttribute attribute in read.Attributes)
				store.SetAttribute(attribute.Name, attribute.Value);
			foreach (var resource in Resources)
				resource.SaveServerStateToXml(Utils.AppendChild(store, "Resource"));
			Directory.CreateDirectory(Path.GetDirectoryName(savedStateFile));
			doc.Save(savedStateFile);
		}

		// A store error becomes CommsError with the store's errorId; "retry later" (503 with Retry-After) becomes RetryException.
		string Request(string method, string path, string body)
		{
			var request = (HttpWebRequest)WebRequest.Create(baseUrl + path);
			request.Method = method;
			if (body != null)
			{
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				request.ContentType = "application/json";
				using (var stream = request.GetRequestStream())
					stream.Write(bytes, 0, bytes.Length);
			}
			try
			{
				using (var response = request.GetResponse())
				using (var reader = new StreamReader(response.GetResponseStream()))
					return reader.ReadToEnd();
			}
			catch (WebException e) when (e.Response is HttpWebResponse)
			{
				var response = (HttpWebResponse)e.Response;
				string retryAfter = response.Headers["Retry-After"];
				if (response.StatusCode == HttpStatusCode.ServiceUnavailable && retryAfter != null)
					throw new RetryException { retryKey = response.Headers["X-Retry-Key"], retrySpan = TimeSpan.FromSeconds(int.Parse(retryAfter)) };
				// The status name, such as "NotFound", is used when the body has no errorId.
				string errorId = response.StatusCode.ToString();
				using (var reader = new StreamReader(response.GetResponseStream()))
				{
					try
					{
						// A body that is not JSON throws a JsonException, which leaves the status
						// name in place.
						errorId = (string)JObject.Parse(reader.ReadToEnd())["errorId"] ?? errorId;
					}
					catch (JsonException)
					{
					}
				}
				throw new CommsError(this, errorId);
			}
		}

		public void SetLaunchParam(string jsonLaunchParam)
		{
			launchParam = jsonLaunchParam ?? string.Empty;
		}

		public string GetICAFile(string resourceId, string retryKey, bool allowCredUI, out string url, bool isRequestForPreLaunch, string transactionId)
		{
			// The bool is formatted as "True" or "False"; retryKey is added only when one is
			// given.
			string path = "/resources/" + Uri.EscapeDataString(resourceId) + "/ica?transactionId=" + Uri.EscapeDataString(transactionId ?? "") +
				"&prelaunch=" + isRequestForPreLaunch + (retryKey == null ? "" : "&retryKey=" + Uri.EscapeDataString(retryKey));
			url = baseUrl + path;
			try
			{
				return Request("POST", path, launchParam);
			}
			catch (WebException e)
			{
				// Request converts HTTP errors itself, so this catches only network failures,
				// which are reported by status name, for example "Timeout".
				throw new CommsError(this, e.Status.ToString());
			}
		}

		public LeasePropertiesResponseModel GetLeasePropertiesResponse(bool forceRefresh)
		{
			// A failed fetch keeps the previous value, which is null before any success, so
			// callers may get a stale value or null.
			if (leaseProperties == null || forceRefresh)
			{
				try
				{
					leaseProperties = JsonConvert.DeserializeObject<LeasePropertiesResponseModel>(Request("GET", "/leaseproperties", null));
				}
				catch (Exception e)
				{
					Tracer.ConnectionLeasing.Error(e, "Lease properties of " + ConfigURL + " not available");
				}
			}
			return leaseProperties;
		}
	}
}
