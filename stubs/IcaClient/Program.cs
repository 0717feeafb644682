// Stand-in for the ICA client engine (the program that opens a session from an ICA file):
// IcaClient.exe <file.ica> reads the file and reports the session it would open. Exit code 0 when the
// file names a server for its application, 1 otherwise.
using System;
using System.Collections.Generic;
using System.IO;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 1 || !File.Exists(args[0]))
		{
			Console.Error.WriteLine("ICA client: no ICA file to open");
			return 1;
		}

		var sections = new Dictionary<string, Dictionary<string, string>>();
		Dictionary<string, string> section = null;
		foreach (string raw in File.ReadAllLines(args[0]))
		{
			string line = raw.Trim();
			if (line.StartsWith("[") && line.EndsWith("]"))
				sections[line.Trim('[', ']')] = section = new Dictionary<string, string>();
			else if (section != null && line.Contains("="))
				section[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
		}

		Dictionary<string, string> servers, application;
		string address;
		if (!sections.TryGetValue("ApplicationServers", out servers) || servers.Count == 0 ||
			!sections.TryGetValue(new List<string>(servers.Keys)[0], out application) ||
			!application.TryGetValue("Address", out address) || address.Length == 0)
		{
			Console.Error.WriteLine("ICA client: the ICA file names no server to connect to");
			return 1;
		}

		string program, hidden;
		application.TryGetValue("InitialProgram", out program);
		Console.WriteLine("ICA client: opening session \"{0}\" on {1}, InitialProgram={2}{3}",
			new List<string>(servers.Keys)[0], address, program,
			application.TryGetValue("HideStatusIndicator", out hidden) ? ", HideStatusIndicator=" + hidden : "");
		return 0;
	}
}
