using Xunit;
using Helper = FeatureFlagDotNetHelper.FeatureFlagDotNetHelper;

namespace Dazzle.Tests
{
	public class FeatureFlagTests
	{
		[Fact]
		public void DocumentedDefaultsWhenNoHelperCanBeLoaded()
		{
			var helper = Helper.GetFeatureFlagHelper();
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
	}
}
