/*
 * Tests the fluent feature-flag library. Each test builds a flag with Switch, SwitchMultiple,
 * Numeric, FloatNumeric or SwitchExperiment, gives it a configuration provider, executes it, and
 * asserts which branch or value came back. The fixed providers (always on, always off, always
 * default) pin the flag state. The LaunchDarkly provider reads values that the tests first put on
 * the shared client with SetValue. The nested Experiments class is both experiment provider and
 * result publisher, so one object runs both sides and collects what was published for the
 * assertions.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LaunchDarkly.Sdk.Client;
using Obrotro.ContentCollaboration.Libraries.FluentFlags;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.DefaultProviders;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.LaunchDarkly.Client;
using Xunit;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Tests
{
    // Mitero.FeatureFlag (the add-in's namespace) would otherwise hide the library class.
    using FeatureFlag = Obrotro.ContentCollaboration.Libraries.FluentFlags.FeatureFlag;

    public class FeatureFlagTests
    {
        /// <summary>
        /// xUnit makes a new test class instance for each test, so every test starts with its own
        /// client and sees no values set by another test.
        /// </summary>
        private readonly LdClient _client = new LdClient("key", null);
        /// <summary>
        /// A new provider is built over the same client on every read, and it sees whatever values
        /// were set on _client before that read.
        /// </summary>
        private FeatureConfigurationProvider Service => new LaunchDarklyProvider(_client);

        [Fact]
        public void OnOffFlagRunsTheActionOfItsProvidersState()
        {
            var ran = "";
            // The same builder chain runs under both fixed providers: the on provider runs the On
            // action, the off provider runs the Off action, and ran records which one ran.
            FeatureFlag.Switch("f").WithProvider(new AlwaysOnConfigurationProvider()).Off(() => ran = "off").On(() => ran = "on").Execute();
            Assert.Equal("on", ran);
            FeatureFlag.Switch("f").WithProvider(new AlwaysOffConfigurationProvider()).Off(() => ran = "off").On(() => ran = "on").Execute();
            Assert.Equal("off", ran);
        }

        [Fact]
        public void ValueFlagReturnsTheChosenResultAndDefaultWithoutAnOffBranch()
        {
            Assert.Equal("off", FeatureFlag<string>.Switch("f").WithProvider(new AlwaysOffConfigurationProvider()).Off(() => "off").On(() => "on").Execute());
            // With no Off branch, an off flag returns the result type's default, here null for
            // string.
            Assert.Null(FeatureFlag<string>.Switch("f").WithProvider(new AlwaysOffConfigurationProvider()).On(() => "on").Execute());
        }

        [Fact]
        public void RequestFlagHandsTheRequestToTheChosenFunction()
        {
            var flag = FeatureFlag<int, int>.Switch("f").WithProvider(new AlwaysOnConfigurationProvider()).Off(x => -x).On(x => x * 2);
            // The on state chooses x * 2, so the request 21 becomes 42; the off branch would have
            // given -21.
            Assert.Equal(42, flag.Execute(21));
        }

        [Fact]
        public async Task AsyncFlagsAwaitTheChosenBranch()
        {
            var ran = "";
            // Task.Yield makes each branch finish only after an asynchronous continuation, so ran
            // is "on" only if ExecuteAsync really awaited the chosen branch.
            await FeatureFlag.Switch("f").WithProvider(new AlwaysOnConfigurationProvider())
                .OffAsync(async () => { await Task.Yield(); ran = "off"; }).OnAsync(async () => { await Task.Yield(); ran = "on"; }).ExecuteAsync();
            Assert.Equal("on", ran);
            Assert.Equal(1, await FeatureFlag<int>.Switch("f").WithProvider(new AlwaysOffConfigurationProvider())
                .OffAsync(() => Task.FromResult(1)).OnAsync(() => Task.FromResult(2)).ExecuteAsync());
            // The request "a" is handed to the On branch, which appends "b" and returns "ab".
            Assert.Equal("ab", await FeatureFlag<string, string>.Switch("f").WithProvider(new AlwaysOnConfigurationProvider())
                .OnAsync(s => Task.FromResult(s + "b")).ExecuteAsync("a"));
        }

        [Theory]
        [InlineData("b", "B")]
        [InlineData("unknown", "A")]
        public void VariantFlagRunsTheConfiguredVariantOrElseTheDefault(string configured, string expected)
        {
            // "b" names a registered variant and runs it. "unknown" matches no variant, so the
            // flag falls back to the default state "a" and returns "A".
            _client.SetValue("v", configured);
            var flag = FeatureFlag<string>.SwitchMultiple("v").WithProvider(Service).AddVariant("a", () => "A").AddVariant("b", () => "B").WithDefaultState("a");
            Assert.Equal(expected, flag.Execute());
        }

        [Fact]
        public void NumericFlagsReturnTheConfiguredNumber()
        {
            _client.SetValue("n", 7);
            _client.SetValue("x", 2.5f);
            // The same stored 7 is read both as int and as long; the defaults 3 and 1f would only
            // show if the keys were unset.
            Assert.Equal(7, FeatureFlag.Numeric("n").WithProvider(Service).WithDefaultState(3).Execute());
            Assert.Equal(7L, FeatureFlag<long>.Numeric("n").WithProvider(Service).WithDefaultState(3).Execute());
            Assert.Equal(2.5f, FeatureFlag.FloatNumeric("x").WithProvider(Service).WithDefaultState(1f).Execute());
        }

        [Theory]
        [InlineData(ExperimentState.Off, 1, false)]
        [InlineData(ExperimentState.Running, 1, true)]
        [InlineData(ExperimentState.Confirming, 2, true)]
        [InlineData(ExperimentState.Successful, 2, false)]
        public void ExperimentRunsBothSidesOnlyWhileRunningOrConfirming(ExperimentState state, int expected, bool published)
        {
            var experiments = new Experiments();
            // AlwaysDefaultConfigurationProvider leaves the state at the one given in
            // WithDefaultState, so each theory row picks the experiment state directly.
            var flag = FeatureFlag<int>.SwitchExperiment("e").WithProvider(new AlwaysDefaultConfigurationProvider()).WithDefaultState(state)
                .WithExperimentProvider(experiments).WithResultPublisher(experiments).UseControl(() => 1).TryCandidate(() => 2).Build();
            // The rows expect the following: Off gives the control's 1 and publishes nothing.
            // Running publishes and still returns 1. Confirming publishes and returns 2.
            // Successful returns 2 without publishing.
            Assert.Equal(expected, flag.Execute());
            Assert.Equal(published, experiments.Results.Count == 1);
            if (published)
                Assert.False(experiments.Results[0].IsMatched);
        }

        [Fact]
        public void RegistryReturnsAddedFlagsAndRejectsUnknownOrDuplicateNames()
        {
            var registry = new FlagRegistry();
            var flag = FeatureFlag.Numeric("n").WithProvider(Service).WithDefaultState(3);
            Assert.True(registry.TryAdd(flag));
            // A second flag under the same name is refused even with another default, and the
            // first flag stays registered.
            Assert.False(registry.TryAdd(FeatureFlag.Numeric("n").WithProvider(Service).WithDefaultState(4)));
            // Get hands back the very instance that was added, typed by the caller's type
            // argument.
            Assert.Same(flag, registry.Get<FeatureFlag<int>>("n"));
            Assert.Throws<KeyNotFoundException>(() => registry.Get<FeatureFlag<int>>("missing"));
        }

        [Fact]
        public void ExecutionCallbackReportsOutcomeAndAThrowingBranchStillThrows()
        {
            var seen = new List<FlagExecutionContext>();
            // The builder is reused. The second On call sets the action that the second Execute
            // runs, and both executions report to the same list in order.
            var builder = FeatureFlag.Switch("f").WithProvider(new AlwaysOnConfigurationProvider()).WithOnExecution(seen.Add);
            builder.On(() => { }).Execute();
            // The callback sees the failure, but the exception still reaches the caller; seen[1]
            // holds that same exception object.
            var error = Assert.Throws<InvalidOperationException>(() => builder.On(() => throw new InvalidOperationException()).Execute());
            Assert.True(seen[0].IsSuccess && seen[0].IsEnabled == true);
            Assert.False(seen[1].IsSuccess);
            Assert.Same(error, seen[1].Exception);
        }

        [Fact]
        public void DefaultStateAppliesOnlyWhenTheProviderHasNoValue()
        {
            var memory = new InMemoryOnOffConfigurationProvider(new Dictionary<string, bool> { ["known"] = false });
            string Run(FeatureConfigurationProvider provider, string name) =>
                FeatureFlag<string>.Switch(name).WithProvider(provider).WithDefaultState(true).Off(() => "off").On(() => "on").Execute();
            Assert.Equal("on", Run(new AlwaysDefaultConfigurationProvider(), "f"));
            Assert.Equal("on", Run(memory, "missing"));
            // "KNOWN" finds the entry stored as "known", so the in-memory lookup ignores case.
            Assert.Equal("off", Run(memory, "KNOWN"));
        }

        /// <summary>The caller's part of an experiment: runs both sides, publishes the comparison, keeps the control's result.</summary>
        private class Experiments : IExperimentProvider, IExperimentResultPublisher
        {
            /// <summary>
            /// PublishAsync fills this list with one entry per experiment run that published.
            /// </summary>
            public List<ExperimentResult<int, int>> Results { get; } = new List<ExperimentResult<int, int>>();

            /// <summary>
            /// Each call of the returned function runs the control and then the candidate,
            /// publishes their comparison synchronously, and returns what config.Control gave.
            /// </summary>
            public Func<T> GetExperimentAction<T>(FeatureExperimentBuilder<T> control, ExperimentConfig<Func<T>> config, RequestContext requestContext = null) => () =>
            {
                T a = config.Control(), b = config.Candidate();
                // Both observations carry the value as result and as clean value, with zero
                // duration; Equals decides IsMatched.
                PublishAsync(new ExperimentResult<T, T>(config.State, Seen("control", a), Seen("candidate", b), Equals(a, b), null)).Wait();
                return a;
            };

            public Task PublishAsync<TResult, TClean>(ExperimentResult<TResult, TClean> result)
            {
                // The test flags are int experiments, so the cast keeps each published result as
                // it is.
                Results.Add(result as ExperimentResult<int, int>);
                return Task.CompletedTask;
            }

            private static ExperimentObservation<T, T> Seen<T>(string name, T value) => new ExperimentObservation<T, T>(name, value, value, TimeSpan.Zero, null);

            public Action GetExperimentAction(FeatureExperimentBuilder control, ExperimentConfig<Action> config, RequestContext requestContext = null) => throw new NotImplementedException();
            public Func<TRequest, TResult> GetExperimentAction<TRequest, TResult>(FeatureExperimentBuilder<TRequest, TResult> control, ExperimentConfig<Func<TRequest, TResult>> config, RequestContext requestContext = null) => throw new NotImplementedException();
            public Func<Task> GetExperimentActionAsync(AsyncFeatureExperimentBuilder builder, ExperimentConfig<Func<Task>> config, RequestContext requestContext = null) => throw new NotImplementedException();
            public Func<Task<TResult>> GetExperimentActionAsync<TResult>(AsyncFeatureExperimentBuilder<TResult> builder, ExperimentConfig<Func<Task<TResult>>> config, RequestContext requestContext = null) => throw new NotImplementedException();
            public Func<TRequest, Task<TResult>> GetExperimentActionAsync<TRequest, TResult>(AsyncFeatureExperimentBuilder<TRequest, TResult> builder, ExperimentConfig<Func<TRequest, Task<TResult>>> config, RequestContext requestContext = null) => throw new NotImplementedException();
        }
    }
}
