using System;
using System.IO;

namespace Dazzle.Tests
{
	static class TestPaths
	{
		// The test assembly's folder, and the repository root found upwards from it.
		public static readonly string Bin = Path.GetDirectoryName(typeof(TestPaths).Assembly.Location);
		public static readonly string Root = FindRoot(Bin);

		// Where the native stand-ins' installed helpers are built (stubs/native/build.sh).
		public static readonly string Receiver = Path.Combine(Root, "stubs", "native", "bin", "Receiver");

		static string FindRoot(string dir)
		{
			// Walks up until Dazzle.sln is found; it throws once the filesystem root is passed.
			// TrimEnd stops a trailing slash from returning the same folder.
			while (!File.Exists(Path.Combine(dir, "Dazzle.sln")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			return dir;
		}
	}
}
