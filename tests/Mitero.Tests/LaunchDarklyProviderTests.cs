/*
 * Checks the LaunchDarkly provider through the library's base provider type. Values put on a
 * client with SetValue come back from IsEnabled, GetVariant, GetInt and GetFloat. Metrics turn
 * into tracked events. The user builder factory maps a UserContext to a LaunchDarkly user.
 */
using System.Collections.Generic;
using System.Linq;
using LaunchDarkly.Sdk.Client;
using Obrotro.ContentCollaboration.Libraries.FluentFlags;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.LaunchDarkly.Client;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.MetricEmitter;
using Xunit;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Tests
{
    public class LaunchDarklyProviderTests
    {
        private readonly LdClient _client = new LdClient("key", null);

        [Fact]
        public void ProviderReadsEachVariationKindOrItsDefault()
        {
            FeatureConfigurationProvider provider = new LaunchDarklyProvider(_client);
            _client.SetValue("b", true);
            _client.SetValue("s", "x");
            _client.SetValue("i", 4);
            _client.SetValue("f", 0.25f);
            var user = UserContext.Default();
            Assert.True(provider.IsEnabled("b", user));
            Assert.Equal("x", provider.GetVariant("s", user));
            Assert.Equal(4, provider.GetInt("i", 1, user));
            Assert.Equal(0.25f, provider.GetFloat("f", 1f, user));
            // "unset" was never given a value, so the passed default 1 comes back.
            Assert.Equal(1, provider.GetInt("unset", 1, user));
        }

        [Fact]
        public void MetricsThroughTheBaseTypeAreTracked()
        {
            FeatureConfigurationProvider provider = new LaunchDarklyProvider(_client);
            provider.EmitMetric("load", UserContext.Default(), new FlagNumeric(1.5));
            provider.EmitMetric("mode", UserContext.Default(), new FlagString("dark"));
            // Events are recorded in emit order, each with its key and the metric's inner value:
            // the number 1.5 and the string "dark".
            Assert.Equal(new[] { ("load", (object)1.5), ("mode", "dark") }, _client.TrackedEvents.Select(e => (e.Key, e.Value.Value)));
        }

        [Fact]
        public void UserBuilderMapsTheContextAndKeepsEmailPrivate()
        {
            var context = UserContext.Builder("u1").WithEmailAddress("a@b.c").WithIPAddress("127.0.0.1").WithAnonymous(true).WithCustom("plan", 5).Build();
            var user = new UserBuilderFactory().GetUserBuilder(context).Build();
            Assert.Equal(new object[] { "u1", "a@b.c", "127.0.0.1", true }, new object[] { user.Key, user.Email, user.IPAddress, user.Anonymous });
            // Only email is listed as private; key, IP address and the anonymous flag are not.
            Assert.Equal(new[] { "email" }, user.PrivateAttributes);
            // The custom int 5 is stored as the string "5".
            Assert.Equal(new Dictionary<string, string> { ["plan"] = "5" }, user.Custom);
        }
    }
}
