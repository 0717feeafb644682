/*
 * Tests two wrappers around native code. The feature flag helper falls back to fixed defaults
 * until Init finds a helper library, and after that it reads flags through the library.
 * EntryProtect's static members throw until its module is loaded into the process, and after that
 * they pass calls through to it. Each test makes its own helper, so no loaded state carries over
 * between tests.
 */
using System;
using System.Runtime.InteropServices;
using Xunit;
using Helper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper;

namespace Dazzle.Tests
{
	public class FeatureFlagTests
	{
		/// <summary>
		/// The helper's constructor is not public, so it is created by reflection with nonPublic
		/// set to true. A fresh instance per test keeps a failed Init in one test from affecting
		/// the other.
		/// </summary>
		static Helper NewHelper()
		{
			return (Helper)Activator.CreateInstance(typeof(Helper), true);
		}

		[Fact]
		public void DocumentedDefaultsWhenNoHelperCanBeLoaded()
		{
			var helper = NewHelper();
			// Init returns false for a folder that has no helper. Every query below then returns
			// its fallback: true for the lease and lite checks, false for the others, an empty
			// string, and zero.
			Assert.False(helper.Init("/nonexistent"));
			var status = Helper.FEATURE_FLAG_STATUS.FLAG_FOUND;
			Assert.False(helper.isFeatureEnabled("any", ref status));
			Assert.True(helper.isConnectionLeaseEnabled());
			Assert.True(helper.isAuthmanLiteEnabled());
			Assert.False(helper.isIcaFileInMemoryEnabled());
			Assert.False(helper.isSoftwareRenderingEnabledforSelfService());
			Assert.Equal("", helper.getFeatureFlagStringValue("any", ref status));
			Assert.Equal(0, helper.getFeatureFlagDwordValue("any", ref status));
			Assert.Equal(0, helper.GetUpdaterChannelingConfig());
		}

		[Fact]
		public void FlagsAreReadThroughTheLoadedHelper()
		{
			var helper = NewHelper();
			Assert.True(helper.Init(TestPaths.Receiver));
			// Status starts as FLAG_NOTFOUND, so the FLAG_FOUND check below passes only if the
			// lookup writes it. The unknown flag then sets it back to FLAG_NOTFOUND.
			var status = Helper.FEATURE_FLAG_STATUS.FLAG_NOTFOUND;
			Assert.True(helper.isFeatureEnabled("isNewLaunchExpEnabled", ref status));
			Assert.Equal(Helper.FEATURE_FLAG_STATUS.FLAG_FOUND, status);
			Assert.False(helper.isFeatureEnabled("NoSuchFlag", ref status));
			Assert.Equal(Helper.FEATURE_FLAG_STATUS.FLAG_NOTFOUND, status);
			Assert.False(helper.isLongLivedTokenEnabled());
			Assert.True(helper.isIcaFileInMemoryEnabled());
			Assert.False(helper.isSoftwareRenderingEnabledforSelfService());
			Assert.Equal("Native", helper.getFeatureFlagStringValue("StoreBrowsingMode", ref status));
			Assert.Equal(3, helper.getFeatureFlagDwordValue("LaunchRetryCount", ref status));
			Assert.Equal(2, helper.GetUpdaterChannelingConfig());
		}
	}

	public class EntryProtectTests
	{
		[DllImport("kernel32")]
		static extern IntPtr LoadLibrary(string path);

		[Fact]
		public void CallsReachTheLoadedModule()
		{
			// Before the module is in the process, even setting enable fails with a
			// Win32Exception. Loading the module by path with LoadLibrary lets the later calls
			// resolve to it.
			Assert.Throws<System.ComponentModel.Win32Exception>(() => EntryProtect.enable = true);

			Assert.NotEqual(IntPtr.Zero, LoadLibrary(System.IO.Path.Combine(TestPaths.Bin, "epclient64.dll")));
			EntryProtect.enable = true;
			Assert.True(EntryProtect.enable);
#pragma warning disable CS0618
			// protect is marked obsolete, hence the suppressed warning. Called this way, it leaves
			// enable off.
			EntryProtect.protect(false, true);
#pragma warning restore CS0618
			Assert.False(EntryProtect.enable);
			Assert.Equal("0.1-standin", EntryProtect.version);
			EntryProtect.showScrambler = true;
			EntryProtect.disableScreenshots(true, false);
			EntryProtect.startLogging();
			EntryProtect.stopLogging();
			EntryProtect.noSWDA = true;
			EntryProtect.apiKey = "any-key";
			EntryProtect.icon = System.Drawing.SystemIcons.Shield;

			// No API key is accepted: access denied reaches the caller (as Win32Exception under Mono).
			var refused = Record.Exception(() => EntryProtect.setModuleFlag(EntryProtect.Flag.AllowScreenCapture, "capture.exe", "Publisher"));
			Assert.True(refused is ApiKeyCheckException || refused is System.ComponentModel.Win32Exception);
			Assert.NotNull(Record.Exception(() => EntryProtect.unsetModuleFlag(EntryProtect.Flag.AllowBitBlt, "capture.exe")));
		}
	}
}
