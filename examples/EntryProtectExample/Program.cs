using System;

// Drives the loaded App Protection module: enables protection, reads enable and version, and shows a module flag refused.
// Run with the module loaded first (LD_PRELOAD, see README).
static class Program
{
	static void Main()
	{
		EntryProtect.enable = true;
		Console.WriteLine("enable: {0}", EntryProtect.enable);
		Console.WriteLine("version: {0}", EntryProtect.version);
		try
		{
			EntryProtect.setModuleFlag(EntryProtect.Flag.AllowScreenCapture, "capture.exe", "Example Publisher");
		}
		catch (Exception e)
		{
			Console.WriteLine("setModuleFlag refused: {0}: {1}", e.GetType().Name, e.Message);
		}
	}
}
