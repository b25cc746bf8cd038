/*
 * Entry builders for variant flags, one per delegate shape, holding only the feature name,
 * provider and OnExecution. The first AddVariant or AddVariantAsync call chooses the synchronous
 * or asynchronous path: it creates the matching variant builder from this one and adds the first
 * variant to it. Later variants, the default and any further settings are made on that returned
 * builder.
 */
using System;
using System.Threading.Tasks;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder
{
    public class InitialFeatureVariantBuilder : BaseFeatureBuilder
    {
        public InitialFeatureVariantBuilder(string featureName) : base(featureName)
        {

        }

        /// <summary>
        /// Settings made here are copied when the first variant is added; changes made to this
        /// builder afterwards do not reach the variant builder already created.
        /// </summary>
        public InitialFeatureVariantBuilder WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        /// <summary>
        /// A provider set here is carried to the variant builder, where a further WithProvider call
        /// throws because the provider is no longer null.
        /// </summary>
        public InitialFeatureVariantBuilder WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }

        /// <summary>
        /// Each call creates a new variant builder, so calling AddVariant twice on this builder
        /// gives two independent builders with one variant each.
        /// </summary>
        public FeatureVariantBuilder AddVariant(string variantValue, Action variantAction) =>
            new FeatureVariantBuilder(this).AddVariant(variantValue, variantAction);

        public AsyncFeatureVariantBuilder AddVariantAsync(string variantValue, Func<Task> variantAction) =>
            new AsyncFeatureVariantBuilder(this).AddVariantAsync(variantValue, variantAction);
    }

    /// <summary>
    /// For variants that return TResult, either directly or as a Task.
    /// </summary>
    public class InitialFeatureVariantBuilder<TResult> : BaseFeatureBuilder
    {
        public InitialFeatureVariantBuilder(string featureName) : base(featureName)
        {

        }

        public InitialFeatureVariantBuilder<TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        public InitialFeatureVariantBuilder<TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }

        public FeatureVariantBuilder<TResult> AddVariant(string variantValue, Func<TResult> variantAction) =>
            new FeatureVariantBuilder<TResult>(this).AddVariant(variantValue, variantAction);

        public AsyncFeatureVariantBuilder<TResult> AddVariantAsync(string variantValue, Func<Task<TResult>> variantAction) =>
            new AsyncFeatureVariantBuilder<TResult>(this).AddVariantAsync(variantValue, variantAction);
    }

    /// <summary>
    /// For variants that take a TRequest argument.
    /// </summary>
    public class InitialFeatureVariantBuilder<TRequest, TResult> : BaseFeatureBuilder
    {
        public InitialFeatureVariantBuilder(string featureName) : base(featureName)
        {

        }

        public InitialFeatureVariantBuilder<TRequest, TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        public InitialFeatureVariantBuilder<TRequest, TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }

        public FeatureVariantBuilder<TRequest, TResult> AddVariant(string variantValue, Func<TRequest, TResult> variantAction) =>
            new FeatureVariantBuilder<TRequest, TResult>(this).AddVariant(variantValue, variantAction);

        public AsyncFeatureVariantBuilder<TRequest, TResult> AddVariantAsync(string variantValue, Func<TRequest, Task<TResult>> variantAction) =>
            new AsyncFeatureVariantBuilder<TRequest, TResult>(this).AddVariantAsync(variantValue, variantAction);
    }
}
