/*
 * Loads the feature-flag helper from the folder given as the first argument, or otherwise from the
 * Receiver folder beside the program, and prints Init's result. It then reads a few flags. One
 * status variable is passed by ref to each typed lookup and printed after it.
 */
using System;
using System.IO;
using Helper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper;

// Loads the feature-flag helper from a folder (default: Receiver beside this program) and prints flags from its flags file.
static class Program
{
	static void Main(string[] args)
	{
		string folder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Receiver");
		var helper = Helper.GetFeatureFlagHelper();
		Console.WriteLine("Init({0}): {1}", folder, helper.Init(folder));
		Console.WriteLine("isConnectionLeaseEnabled: {0}", helper.isConnectionLeaseEnabled());
		Console.WriteLine("isLongLivedTokenEnabled: {0}", helper.isLongLivedTokenEnabled());
		Console.WriteLine("GetUpdaterChannelingConfig: {0}", helper.GetUpdaterChannelingConfig());
		var status = Helper.FEATURE_FLAG_STATUS.FLAG_FOUND;
		Console.WriteLine("StoreBrowsingMode: {0} ({1})", helper.getFeatureFlagStringValue("StoreBrowsingMode", ref status), status);
		Console.WriteLine("LaunchRetryCount: {0} ({1})", helper.getFeatureFlagDwordValue("LaunchRetryCount", ref status), status);
		Console.WriteLine("isFeatureEnabled(NoSuchFlag): {0} ({1})", helper.isFeatureEnabled("NoSuchFlag", ref status), status);
	}
}
