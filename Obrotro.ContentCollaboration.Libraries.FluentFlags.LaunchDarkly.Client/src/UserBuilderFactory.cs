using LaunchDarkly.Sdk;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.LaunchDarkly.Client
{
    /// <summary>
    /// Interface to provide overrides for LaunchDarkly <see cref="User"/> construction with the given <see cref="UserContext"/>
    /// </summary>
    public interface IUserBuilderFactory
    {
        /// <summary>
        /// Provides the User builder for LaunchDarkly Client APIs
        /// </summary>
        /// <param name="context">User context provided to FluentFlags APIs</param>
        /// <returns>LaunchDarkly user builder for launchdarkly client api</returns>
        IUserBuilder GetUserBuilder(UserContext context);
    }


    /// <summary>
    /// Default UserBuilder
    /// </summary>
    public class UserBuilderFactory : IUserBuilderFactory
    {
        /// <summary>
        /// Context values under these keys are already set as built-in user fields, so they are
        /// skipped as custom attributes to avoid sending them twice.
        /// </summary>
        private static readonly ImmutableHashSet<string> _prebuiltKeys =
            ImmutableHashSet.Create("Identifier",
                "EmailAddress",
                "IPAddress",
                "Anonymous");


        /// <inheritdoc/>
        public IUserBuilder GetUserBuilder(UserContext context)
        {

            // AsPrivateAttribute applies to the Email call just before it, so the address is kept
            // private while IPAddress and Anonymous stay visible.
            var customUserBuilder = User.Builder(context.Identifier)
                .Email(context.EmailAddress)
                .AsPrivateAttribute()
                .IPAddress(context.IPAddress)
                .Anonymous(context.Anonymous);

            foreach (var keyPair in context.Values)
            {
                if (!_prebuiltKeys.Contains(keyPair.Key))
                {
                    // Every custom value is sent as its ToString text, so a number 5 arrives as
                    // "5"; a null value would throw here.
                    customUserBuilder.Custom(keyPair.Key, keyPair.Value.ToString());
                }
            }

            return customUserBuilder;
        }
    }
}
