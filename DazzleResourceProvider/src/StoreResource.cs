/*
 * A store resource built from one resource-list element: it keeps the element's RID and the
 * provider that read it. It serializes its server state with the RID first. The thumbprint is a
 * hash of that same serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Dazzle.Model;

namespace Dazzle.ResourceProvider
{
	/// <summary>
	/// A resource of a store, as its resource list (or the list saved last time) describes it.
	/// </summary>
	public class StoreResource : ResourceBase
	{
		readonly string rid;
		readonly IProvider provider;

		public StoreResource(XmlElement e, IProvider provider)
			: base(e)
		{
			// The RID is required; it is read from the element once here.
			rid = Utils.GetChildByTagName(e, "RID").InnerText;
			this.provider = provider;
		}

		public override string RID { get { return rid; } }
		public override IProvider Provider { get { return provider; } }
		public override bool HaveSuitableClient { get { return true; } }

		public override string ImageFile16 { get; protected set; }
		public override string ImageFile32 { get; protected set; }
		public override string ImageFile48 { get; protected set; }
		public override string ImageFile256 { get; protected set; }

		public override string ExtensionClientTypes { get { return string.Empty; } }
		public override IEnumerable<string> FileExtensions { get { return Enumerable.Empty<string>(); } }

		// Nothing is installed locally for a hosted resource.
		public override InstallerJob.Status Install(bool isInitialSubscribe, bool allowCredUI)
		{
			return InstallerJob.Status.Succeeded;
		}

		public override string GetThumbprint()
		{
			var doc = new XmlDocument();
			var e = doc.CreateElement("Resource");
			// The same serialization that the saved state file uses, so equal server states give
			// equal thumbprints.
			SaveServerStateToXml(e);
			// SHA-1 gives 20 bytes; BitConverter writes them as uppercase hex, so with the dashes
			// removed the result is 40 characters.
			using (var sha = SHA1.Create())
				return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(e.OuterXml))).Replace("-", "");
		}

		public override void SaveServerStateToXml(XmlElement e)
		{
			// Written before the base state, so a saved element can be read back by the
			// constructor.
			Utils.AppendChild(e, "RID").InnerText = rid;
			base.SaveServerStateToXml(e);
		}
	}
}
