using System;
using System.IO;
using System.Runtime.InteropServices;
using FeatureFlagHelper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper;

namespace BrandingHelper
{
	/// <summary>
	/// The product's brand, and the branding helper library that holds its images.
	/// </summary>
	public static class BrandingHelper
	{
		/// <summary>
		/// The library's file name, looked for first under the given path and then in the install
		/// folder.
		/// </summary>
		public const string BrandingHelperDLL = "ObrotroBrandHelper.dll";

		[DllImport("kernel32", SetLastError = true)]
		static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpFileName);

		/// <summary>
		/// GetProcAddress takes only a narrow (ANSI) name and has no wide variant, so the name is
		/// marshalled as ANSI under its exact spelling.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		static extern IntPtr GetProcAddressByName(IntPtr hModule, string procName);

		public static string BrandName
		{
			get { return "Obrotro Workspace"; }
		}

		// Loads the branding helper library from path, else from the product's install folder (as the feature-flag helper finds it).
		public static IntPtr GetBrandingDLLHandle(string path)
		{
			// A null or empty path, or a failed load from it, falls through to the install folder.
			IntPtr handle = string.IsNullOrEmpty(path) ? IntPtr.Zero : LoadLibrary(Path.Combine(path, BrandingHelperDLL));
			if (handle == IntPtr.Zero)
			{
				// The parts are joined by plain concatenation, so the install path and Receiver
				// must supply their own separators; only the one before the file name is added
				// here.
				string installFolder = FeatureFlagHelper.GetInstallPath();
				if (!string.IsNullOrEmpty(installFolder))
					handle = LoadLibrary(installFolder + FeatureFlagHelper.Receiver + "\\" + BrandingHelperDLL);
			}
			return handle;
		}

		public static IntPtr GetProcAddress(IntPtr hModule, string procName)
		{
			// A zero module handle yields zero without a native call, so a failed load binds no
			// function.
			return hModule == IntPtr.Zero ? IntPtr.Zero : GetProcAddressByName(hModule, procName);
		}
	}
}
