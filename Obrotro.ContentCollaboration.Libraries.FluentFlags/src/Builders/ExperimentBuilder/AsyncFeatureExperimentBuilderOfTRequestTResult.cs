/*
 * Configures an asynchronous experiment in which a control and a candidate both take a TRequest
 * and return a Task of TResult, and produces an AsyncFeatureFlag from it. Each fluent method
 * stores one setting in state held by the base builder and returns the same instance so calls can
 * be chained. Build fills the defaults first, then checks that every required piece is present,
 * and then passes the whole builder to the flag's constructor.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder.Internal;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments;
using System;
using System.Threading.Tasks;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder
{
    public class AsyncFeatureExperimentBuilder<TRequest, TResult> : BaseFeatureExperimentBuilder<Func<TRequest, Task<TResult>>, TResult>
    {
        /// <summary>
        /// Throws ArgumentException if a candidate is already stored. Passing null leaves the slot
        /// empty, so a later call is still accepted, but Build then fails on CandidateAction.
        /// </summary>
        public AsyncFeatureExperimentBuilder<TRequest, TResult> TryCandidate(Func<TRequest, Task<TResult>> candidate)
        {
            FeatureExperimentBuildValidator.MultipleValidation(CandidateAction, nameof(TryCandidate));

            this.CandidateAction = candidate;
            return this;
        }

        public AsyncFeatureExperimentBuilder<TRequest, TResult> UseControl(Func<TRequest, Task<TResult>> control)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ControlAction, nameof(UseControl));

            this.ControlAction = control;
            return this;
        }

        public AsyncFeatureFlag<TRequest, TResult> Build()
        {
            // Defaults must come first. After SetDefaults, Match is always set, so the Match check
            // in BuildValidation cannot fail, and any later MatchingBy call on this builder
            // throws.
            SetDefaults();

            FeatureExperimentBuildValidator.BuildValidation(this);

            return new AsyncFeatureFlag<TRequest, TResult>(this);
        }

        /// <summary>
        /// Optional, because the shared build check never reads it, so a flag can be built without
        /// a cleaner.
        /// </summary>
        public Func<TResult, TResult> Cleaner { get; protected set; }

        public AsyncFeatureExperimentBuilder(string featureName) : base(featureName) { }

        public AsyncFeatureExperimentBuilder<TRequest, TResult> MatchingBy(Func<TResult, TResult, IExperimentContext, bool> match)
        {
            FeatureExperimentBuildValidator.MultipleValidation(Match, nameof(MatchingBy));

            this.Match = match;
            return this;
        }

        /// <summary>
        /// DefaultState is an enum, so MultipleValidation, which throws on any non-null value, is
        /// not applied. Each call replaces the last value, and the base constructor starts it at
        /// Off.
        /// </summary>
        public AsyncFeatureExperimentBuilder<TRequest, TResult> WithDefaultState(ExperimentState defaultState)
        {
            this.DefaultState = defaultState;
            return this;
        }

        public AsyncFeatureExperimentBuilder<TRequest, TResult> WithExperimentName(string experimentName)
        {
            // A null, empty or blank name such as "   " throws ArgumentNullException before the
            // once-only check runs. Otherwise surrounding spaces are trimmed, so " beta " is
            // stored as "beta".
            FeatureExperimentBuildValidator.NullOrWhiteSpaceValidation(experimentName, nameof(experimentName));
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentName, nameof(WithExperimentName));

            this.ExperimentName = experimentName.Trim();
            return this;
        }

        public AsyncFeatureExperimentBuilder<TRequest, TResult> WithExperimentProvider(IExperimentProvider experimentProvider)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentProvider, nameof(WithExperimentProvider));

            this.ExperimentProvider = experimentProvider;
            return this;
        }

        public AsyncFeatureExperimentBuilder<TRequest, TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            this.OnExecution = onExecution;
            return this;
        }

        public AsyncFeatureExperimentBuilder<TRequest, TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);
            return this;
        }

        public AsyncFeatureExperimentBuilder<TRequest, TResult> WithResultCleaner(Func<TResult, TResult> cleaner)
        {
            FeatureExperimentBuildValidator.MultipleValidation(Cleaner, nameof(WithResultCleaner));

            this.Cleaner = cleaner;
            return this;
        }

        public AsyncFeatureExperimentBuilder<TRequest, TResult> WithResultPublisher(IExperimentResultPublisher resultPublisher)
        {
            this.ResultPublisher = resultPublisher;
            return this;
        }
    }
}
