// Stand-in for the StoreFront server (the store the launcher talks to): a small HTTP server on 127.0.0.1 only,
// serving from a data folder: GET /identity (identity.json), GET /resources (resources.xml), GET /leaseproperties
// (leaseproperties.json) and POST /resources/{RID}/ica, an ICA file generated from the resource's data.
// A resource whose data has <UnavailableTimes>N</UnavailableTimes> answers "ResourceUnavailable" to its first N ICA
// requests; one with <RetryAfterSeconds>S</RetryAfterSeconds> answers "retry later" (503, Retry-After, X-Retry-Key)
// until the request quotes the key it was given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace StoreFront
{
	public class StoreFrontServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly string dataFolder;
		readonly Dictionary<string, int> icaRequests = new Dictionary<string, int>();
		readonly HashSet<string> retryKeys = new HashSet<string>();

		public StoreFrontServer(int port, string dataFolder)
		{
			this.dataFolder = dataFolder;
			Url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public string Url { get; }

		public void Dispose()
		{
			listener.Close();
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Answer(context);
				}
				catch (Exception e)
				{
					Reply(context, 500, "{\"errorId\":\"" + e.GetType().Name + "\"}", "application/json");
				}
			}
		}

		static void Reply(HttpListenerContext context, int status, string body, string contentType)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(body);
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		void Answer(HttpListenerContext context)
		{
			string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
			Console.WriteLine("StoreFront: {0} {1}", context.Request.HttpMethod, context.Request.Url.PathAndQuery);
			if (path.Length == 1 && path[0] == "identity")
				Reply(context, 200, File.ReadAllText(Path.Combine(dataFolder, "identity.json")), "application/json");
			else if (path.Length == 1 && path[0] == "leaseproperties")
				Reply(context, 200, File.ReadAllText(Path.Combine(dataFolder, "leaseproperties.json")), "application/json");
			else if (path.Length == 1 && path[0] == "resources")
				Reply(context, 200, File.ReadAllText(Path.Combine(dataFolder, "resources.xml")), "text/xml");
			else if (path.Length == 3 && path[0] == "resources" && path[2] == "ica" && context.Request.HttpMethod == "POST")
				AnswerIcaFile(context, path[1]);
			else
				Reply(context, 404, "{\"errorId\":\"NotFound\"}", "application/json");
		}

		void AnswerIcaFile(HttpListenerContext context, string rid)
		{
			var doc = new XmlDocument();
			doc.Load(Path.Combine(dataFolder, "resources.xml"));
			var resource = doc.DocumentElement.ChildNodes.OfType<XmlElement>().FirstOrDefault(r => r["RID"]?.InnerText == rid);
			if (resource == null)
			{
				Reply(context, 404, "{\"errorId\":\"NoSuchResource\"}", "application/json");
				return;
			}

			int requests;
			lock (icaRequests)
			{
				icaRequests.TryGetValue(rid, out requests);
				icaRequests[rid] = ++requests;
			}
			if (resource["UnavailableTimes"] != null && requests <= int.Parse(resource["UnavailableTimes"].InnerText))
			{
				Reply(context, 500, "{\"errorId\":\"ResourceUnavailable\"}", "application/json");
				return;
			}

			string retryKey = context.Request.QueryString["retryKey"];
			lock (retryKeys)
			{
				if (resource["RetryAfterSeconds"] != null && (retryKey == null || !retryKeys.Remove(retryKey)))
				{
					retryKey = Guid.NewGuid().ToString("N");
					retryKeys.Add(retryKey);
					context.Response.Headers["Retry-After"] = resource["RetryAfterSeconds"].InnerText;
					context.Response.Headers["X-Retry-Key"] = retryKey;
					Reply(context, 503, "{\"errorId\":\"RetryLater\"}", "application/json");
					return;
				}
			}

			string name = resource["FriendlyName"].InnerText;
			var ica = new StringBuilder();
			ica.Append("[WFClient]\r\nVersion=2\r\n[ApplicationServers]\r\n").Append(name).Append("=\r\n");
			ica.Append("[").Append(name).Append("]\r\n");
			ica.Append("Address=").Append(resource["Address"]?.InnerText).Append("\r\n");
			ica.Append("TransportDriver=TCP/IP\r\nTitle=").Append(name).Append("\r\n");
			ica.Append("StartIFDCD=").Append(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()).Append("\r\n");
			ica.Append("LaunchReference=").Append(context.Request.QueryString["transactionId"]).Append("\r\n");
			ica.Append("InitialProgram=#").Append(name).Append("\r\n");
			Reply(context, 200, ica.ToString(), "application/x-ica");
		}
	}

	static class Program
	{
		// StoreFront.exe <port> [data folder]: serves until Enter is pressed or standard input ends.
		static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("Usage: StoreFront.exe <port> [data folder]");
				return 2;
			}
			string data = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleData");
			using (var server = new StoreFrontServer(int.Parse(args[0]), data))
			{
				Console.WriteLine("StoreFront stand-in serving {0} at {1}", data, server.Url);
				Console.ReadLine();
			}
			return 0;
		}
	}
}
