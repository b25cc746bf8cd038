/*
 * Builders for flags whose configured value is a float. The feature name is given up front, the
 * provider and OnExecution are set fluently, and WithDefaultState ends the chain by creating a
 * FeatureFlag from the builder and the default value.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders;
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.FloatNumericBuilder
{
    public class FeatureFloatNumericBuilder : BaseFeatureBuilder
    {
        public FeatureFloatNumericBuilder(string featureName) : base(featureName)
        {

        }

        /// <summary>
        /// No provider check runs here, unlike the variant builders' WithDefaultState.
        /// </summary>
        public FeatureFlag<float> WithDefaultState(float value)
        {
            return new FeatureFlag<float>(this, value);
        }

        public FeatureFloatNumericBuilder WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        /// <summary>
        /// A second provider throws, because SetProvider allows only one.
        /// </summary>
        public FeatureFloatNumericBuilder WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }
    }

    /// <summary>
    /// The generic form still takes a float default but passes it to a FeatureFlag&lt;TResult&gt;
    /// constructor.
    /// </summary>
    public class FeatureFloatNumericBuilder<TResult> : BaseFeatureBuilder
    {
        public FeatureFloatNumericBuilder(string featureName) : base(featureName)
        {

        }

        public FeatureFlag<TResult> WithDefaultState(float value)
        {
            return new FeatureFlag<TResult>(this, value);
        }

        public FeatureFloatNumericBuilder<TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        public FeatureFloatNumericBuilder<TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }
    }
}
