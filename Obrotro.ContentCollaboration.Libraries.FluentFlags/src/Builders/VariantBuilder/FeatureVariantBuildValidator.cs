/*
 * Shared checks for every variant builder; each builder passes its own dictionary's ContainsKey,
 * so the checks work for any delegate type.
 */
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder
{
    internal static class FeatureVariantBuildValidator
    {
        public static void AddVariantValidation(Func<string, bool> containsKey, string variantValue)
        {
            if(containsKey(variantValue))
            {
                throw new ArgumentException("Variant value can only be configured once.", nameof(variantValue));
            }
        }
        /// <summary>
        /// The variant check runs before the provider check, so a missing default is reported even
        /// when no provider is set.
        /// </summary>
        public static void DefaultVariantValidation(Func<string, bool> containsKey, string defaultVariant, FeatureConfigurationProvider configurationProvider)
        {
            if (!containsKey(defaultVariant))
            {
                throw new ArgumentException("Default Variant Not Found.", nameof(defaultVariant));
            }

            if (configurationProvider == null)
            {
                throw new ArgumentException("You must specify a Configuration Provider.", nameof(configurationProvider));
            }
        }
    }
}
