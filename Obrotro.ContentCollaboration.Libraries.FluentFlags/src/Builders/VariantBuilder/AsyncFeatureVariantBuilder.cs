/*
 * Asynchronous variant builders in three shapes: no result, Task<TResult>, and a request-taking
 * Func<TRequest, Task<TResult>>. Each is created from the matching InitialFeatureVariantBuilder,
 * from which it copies the feature name, provider and OnExecution. It then collects variant
 * delegates keyed by variant value in a private dictionary. AddVariantAsync rejects a value that
 * is already present. WithDefaultState checks that the default is a registered value and that a
 * provider exists, then passes the builder and the default to the flag constructor, so every
 * variant must be added before it is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder
{
    public class AsyncFeatureVariantBuilder : BaseFeatureBuilder
    {
        /// <summary>
        /// Keys are variant values compared with the dictionary's default case-sensitive comparer,
        /// so "On" and "on" are separate variants.
        /// </summary>
        private Dictionary<string, Func<Task>> _variants;

        public AsyncFeatureVariantBuilder AddVariantAsync(string variantValue, Func<Task> variantAction)
        {
            // The duplicate check runs before Add, so a repeated value raises the validator's
            // message rather than Dictionary.Add's; a null value makes ContainsKey throw
            // ArgumentNullException.
            FeatureVariantBuildValidator.AddVariantValidation(_variants.ContainsKey, variantValue);

            _variants.Add(variantValue, variantAction);

            return this;
        }

        /// <summary>
        /// The base constructor checks the name again. The provider is copied directly rather than
        /// through SetProvider, so it may be null here and can still be set once later with
        /// WithProvider.
        /// </summary>
        public AsyncFeatureVariantBuilder(InitialFeatureVariantBuilder builder) : base(builder.FeatureName)
        {
            ConfigurationProvider = builder.ConfigurationProvider;
            OnExecution = builder.OnExecution;
            _variants = new Dictionary<string, Func<Task>>();
        }

        /// <summary>
        /// Each read wraps the live dictionary in a new read-only view, so variants added later
        /// show through it, but callers cannot add or remove entries.
        /// </summary>
        public ReadOnlyDictionary<string, Func<Task>> Variants
        {
            get
            {
                return new ReadOnlyDictionary<string, Func<Task>>(_variants);
            }
        }

        /// <summary>
        /// Example: after "a" and "b" are added, WithDefaultState("c") throws "Default Variant Not
        /// Found."; with "a" as the default but no provider, it throws the provider error instead.
        /// This ends the chain and returns a flag rather than the builder.
        /// </summary>
        public AsyncFeatureFlag WithDefaultState(string defaultVariant)
        {
            FeatureVariantBuildValidator.DefaultVariantValidation(_variants.ContainsKey, defaultVariant, ConfigurationProvider);

            return new AsyncFeatureFlag(this, defaultVariant);
        }

        public AsyncFeatureVariantBuilder WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        /// <summary>
        /// If the initial builder already had a provider, it was copied in, and this call throws.
        /// </summary>
        public AsyncFeatureVariantBuilder WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }
    }

    /// <summary>
    /// Same as the no-result builder, except that each variant yields Task&lt;TResult&gt;.
    /// </summary>
    public class AsyncFeatureVariantBuilder<TResult> : BaseFeatureBuilder
    {
        private Dictionary<string, Func<Task<TResult>>> _variants;

        public AsyncFeatureVariantBuilder<TResult> AddVariantAsync(string variantValue, Func<Task<TResult>> variantAction)
        {
            FeatureVariantBuildValidator.AddVariantValidation(_variants.ContainsKey, variantValue);

            _variants.Add(variantValue, variantAction);

            return this;
        }

        public AsyncFeatureVariantBuilder(InitialFeatureVariantBuilder<TResult> builder) : base(builder.FeatureName)
        {
            ConfigurationProvider = builder.ConfigurationProvider;
            OnExecution = builder.OnExecution;
            _variants = new Dictionary<string, Func<Task<TResult>>>();
        }

        public ReadOnlyDictionary<string, Func<Task<TResult>>> Variants
        {
            get
            {
                return new ReadOnlyDictionary<string, Func<Task<TResult>>>(_variants);
            }
        }

        public AsyncFeatureFlag<TResult> WithDefaultState(string defaultVariant)
        {
            FeatureVariantBuildValidator.DefaultVariantValidation(_variants.ContainsKey, defaultVariant, ConfigurationProvider);

            return new AsyncFeatureFlag<TResult>(this, defaultVariant);
        }

        public AsyncFeatureVariantBuilder<TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        public AsyncFeatureVariantBuilder<TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }
    }

    /// <summary>
    /// Variants take a TRequest argument and return Task&lt;TResult&gt;; validation and default
    /// handling match the other two forms.
    /// </summary>
    public class AsyncFeatureVariantBuilder<TRequest, TResult> : BaseFeatureBuilder
    {
        private Dictionary<string, Func<TRequest, Task<TResult>>> _variants;

        public AsyncFeatureVariantBuilder<TRequest, TResult> AddVariantAsync(string variantValue, Func<TRequest, Task<TResult>> variantAction)
        {
            FeatureVariantBuildValidator.AddVariantValidation(_variants.ContainsKey, variantValue);

            _variants.Add(variantValue, variantAction);

            return this;
        }

        public AsyncFeatureVariantBuilder(InitialFeatureVariantBuilder<TRequest, TResult> builder) : base(builder.FeatureName)
        {
            ConfigurationProvider = builder.ConfigurationProvider;
            OnExecution = builder.OnExecution;
            _variants = new Dictionary<string, Func<TRequest, Task<TResult>>>();
        }

        public ReadOnlyDictionary<string, Func<TRequest, Task<TResult>>> Variants
        {
            get
            {
                return new ReadOnlyDictionary<string, Func<TRequest, Task<TResult>>>(_variants);
            }
        }

        public AsyncFeatureFlag<TRequest, TResult> WithDefaultState(string defaultVariant)
        {
            FeatureVariantBuildValidator.DefaultVariantValidation(_variants.ContainsKey, defaultVariant, ConfigurationProvider);

            return new AsyncFeatureFlag<TRequest, TResult>(this, defaultVariant);
        }

        public AsyncFeatureVariantBuilder<TRequest, TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }
        public AsyncFeatureVariantBuilder<TRequest, TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }
    }
}
