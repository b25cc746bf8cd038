/*
 * Builders for flags configured with an int value, following the same pattern as the float
 * builders: the name comes first, then an optional provider and OnExecution, and WithDefaultState
 * returns the flag.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders;
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.NumericBuilder
{
    public class FeatureNumericBuilder : BaseFeatureBuilder
    {
        public FeatureNumericBuilder(string featureName) : base(featureName)
        {

        }

        /// <summary>
        /// The integer default goes straight to the FeatureFlag&lt;int&gt; constructor, and no
        /// provider check runs here.
        /// </summary>
        public FeatureFlag<int> WithDefaultState(int value)
        {
            return new FeatureFlag<int>(this, value);
        }

        public FeatureNumericBuilder WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        public FeatureNumericBuilder WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }
    }

    /// <summary>
    /// The generic form takes an int default yet produces a FeatureFlag&lt;TResult&gt;.
    /// </summary>
    public class FeatureNumericBuilder<TResult> : BaseFeatureBuilder
    {
        public FeatureNumericBuilder(string featureName) : base(featureName)
        {

        }

        public FeatureFlag<TResult> WithDefaultState(int value)
        {
            return new FeatureFlag<TResult>(this, value);
        }

        /// <summary>
        /// Repeated calls replace the callback; unlike the provider, it is not limited to one
        /// assignment.
        /// </summary>
        public FeatureNumericBuilder<TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        public FeatureNumericBuilder<TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }
    }
}
