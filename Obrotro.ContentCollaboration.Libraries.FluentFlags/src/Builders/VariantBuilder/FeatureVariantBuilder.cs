/*
 * Synchronous counterparts of the async variant builders, in three forms: a plain Action, a
 * Func<TResult> and a Func<TRequest, TResult>. Each takes over the name, provider and OnExecution
 * from an InitialFeatureVariantBuilder and gathers unique variant values with their delegates.
 * WithDefaultState checks the default and the provider before creating the matching FeatureFlag.
 * The delegates are stored during building, not run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder
{
    public class FeatureVariantBuilder : BaseFeatureBuilder
    {
        /// <summary>
        /// Maps each variant value to the action for it; keys use the dictionary's default
        /// case-sensitive comparer.
        /// </summary>
        private Dictionary<string, Action> _variants;

        public FeatureVariantBuilder AddVariant(string variantValue, Action variantAction)
        {
            // Example: adding "blue" twice fails on the second call with "Variant value can only
            // be configured once.", and the first delegate for "blue" remains.
            FeatureVariantBuildValidator.AddVariantValidation(_variants.ContainsKey, variantValue);

            // Insertion happens only after the duplicate check has passed.
            _variants.Add(variantValue, variantAction);

            return this;
        }

        /// <summary>
        /// The base constructor checks the source builder's FeatureName again; the provider and
        /// callback are copied as they are, including null.
        /// </summary>
        public FeatureVariantBuilder(InitialFeatureVariantBuilder builder) : base(builder.FeatureName) 
        {
            ConfigurationProvider = builder.ConfigurationProvider;
            OnExecution = builder.OnExecution;
            _variants = new Dictionary<string, Action>();
        }

        /// <summary>
        /// Returns a new read-only wrapper over the same dictionary on every call, and the wrapper
        /// reflects later additions.
        /// </summary>
        public ReadOnlyDictionary<string, Action> Variants
        {
            get
            {
                return new ReadOnlyDictionary<string, Action>(_variants);
            }
        }

        /// <summary>
        /// Terminal step: once the default is among the registered values and a provider is set, it
        /// returns a FeatureFlag built from this builder and the chosen default.
        /// </summary>
        public FeatureFlag WithDefaultState(string defaultVariant)
        {
            FeatureVariantBuildValidator.DefaultVariantValidation(_variants.ContainsKey, defaultVariant, ConfigurationProvider);

            return new FeatureFlag(this, defaultVariant);
        }

        public FeatureVariantBuilder WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        /// <summary>
        /// Throws if a provider was already copied from the initial builder or set earlier.
        /// </summary>
        public FeatureVariantBuilder WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }
    }

    /// <summary>
    /// Variants return a TResult value; otherwise identical to the Action form.
    /// </summary>
    public class FeatureVariantBuilder<TResult> : BaseFeatureBuilder
    {
        private Dictionary<string, Func<TResult>> _variants;

        public FeatureVariantBuilder<TResult> AddVariant(string variantValue, Func<TResult> variantAction)
        {
            FeatureVariantBuildValidator.AddVariantValidation(_variants.ContainsKey, variantValue);

            _variants.Add(variantValue, variantAction);

            return this;
        }

        public FeatureVariantBuilder(InitialFeatureVariantBuilder<TResult> builder) : base(builder.FeatureName) 
        {
            ConfigurationProvider = builder.ConfigurationProvider;
            OnExecution = builder.OnExecution;
            _variants = new Dictionary<string, Func<TResult>>();
        }

        public ReadOnlyDictionary<string, Func<TResult>> Variants
        {
            get
            {
                return new ReadOnlyDictionary<string, Func<TResult>>(_variants);
            }
        }

        /// <summary>
        /// Same checks as the Action form, producing a FeatureFlag&lt;TResult&gt;.
        /// </summary>
        public FeatureFlag<TResult> WithDefaultState(string defaultVariant)
        {
            FeatureVariantBuildValidator.DefaultVariantValidation(_variants.ContainsKey, defaultVariant, ConfigurationProvider);

            return new FeatureFlag<TResult>(this, defaultVariant);
        }

        public FeatureVariantBuilder<TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        public FeatureVariantBuilder<TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }
    }

    /// <summary>
    /// Variants take a TRequest and return a TResult.
    /// </summary>
    public class FeatureVariantBuilder<TRequest, TResult> : BaseFeatureBuilder
    {
        private Dictionary<string, Func<TRequest, TResult>> _variants;

        public FeatureVariantBuilder<TRequest, TResult> AddVariant(string variantValue, Func<TRequest, TResult> variantAction)
        {
            FeatureVariantBuildValidator.AddVariantValidation(_variants.ContainsKey, variantValue);

            _variants.Add(variantValue, variantAction);

            return this;
        }

        public FeatureVariantBuilder(InitialFeatureVariantBuilder<TRequest, TResult> builder) : base(builder.FeatureName) 
        {
            ConfigurationProvider = builder.ConfigurationProvider;
            OnExecution = builder.OnExecution;
            _variants = new Dictionary<string, Func<TRequest, TResult>>();
        }

        public ReadOnlyDictionary<string, Func<TRequest, TResult>> Variants
        {
            get
            {
                return new ReadOnlyDictionary<string, Func<TRequest, TResult>>(_variants);
            }
        }

        /// <summary>
        /// Runs the checks, then creates a FeatureFlag&lt;TRequest, TResult&gt; that carries the
        /// default variant.
        /// </summary>
        public FeatureFlag<TRequest, TResult> WithDefaultState(string defaultVariant)
        {
            FeatureVariantBuildValidator.DefaultVariantValidation(_variants.ContainsKey, defaultVariant, ConfigurationProvider);

            return new FeatureFlag<TRequest, TResult>(this, defaultVariant);
        }

        public FeatureVariantBuilder<TRequest, TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        public FeatureVariantBuilder<TRequest, TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }
    }
}
