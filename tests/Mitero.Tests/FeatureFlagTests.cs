using Obrotro.ContentCollaboration.Libraries.FluentFlags;
using Xunit;

namespace Mitero.Tests
{
    public class FeatureFlagTests
    {
        [Fact]
        public void OnOffFlagRunsTheActionOfItsProvidersState()
        {
            var ran = "";
            FeatureFlag.Switch("f").WithProvider(new AlwaysOnConfigurationProvider()).Off(() => ran = "off").On(() => ran = "on").Execute();
            Assert.Equal("on", ran);
            FeatureFlag.Switch("f").WithProvider(new AlwaysOffConfigurationProvider()).Off(() => ran = "off").On(() => ran = "on").Execute();
            Assert.Equal("off", ran);
        }
    }
}
