// Stand-in for Microsoft.QueryStringDotNET (not served by any registry): QueryString, a list of name/value pairs
// written and parsed as "name=value&name=value", each part URL-escaped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.QueryStringDotNET
{
	public class QueryString : IEnumerable<KeyValuePair<string, string>>
	{
		readonly List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();

		public void Add(string name, string value)
		{
			pairs.Add(new KeyValuePair<string, string>(name, value));
		}

		// The first value of that name, null when there is none.
		public string this[string name]
		{
			get { return pairs.Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault(); }
		}

		public static QueryString Parse(string text)
		{
			var query = new QueryString();
			foreach (string part in (text ?? "").Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = part.IndexOf('=');
				string name = equals < 0 ? part : part.Substring(0, equals);
				query.Add(Uri.UnescapeDataString(name), equals < 0 ? null : Uri.UnescapeDataString(part.Substring(equals + 1)));
			}
			return query;
		}

		public override string ToString()
		{
			return string.Join("&", pairs.Select(p => Uri.EscapeDataString(p.Key) + (p.Value == null ? "" : "=" + Uri.EscapeDataString(p.Value))));
		}

		public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
		{
			return pairs.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
