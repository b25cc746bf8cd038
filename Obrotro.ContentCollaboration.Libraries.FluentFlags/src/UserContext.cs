using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    /// <summary>
    /// <see cref="UserContext"/> represents custom context that will be passed to a {configuration} provider.
    /// Think of this as a "custom dictionary" mechansim that will pass values along while also allowing developers
    /// to have "intellisense" help them make the most optimal choices (e.g. have well known context) but also 
    /// provide a flexable place to store arbitratary info.
    /// </summary>
    public class UserContext
    {
        /// <summary>
        /// The Default well known keys for <see cref="UserContext"/>.
        /// </summary>
        public static class DefaultKeys
        {
            /// <summary>
            /// Uses to store the User's unique identifier in the <see cref="UserContext"/>.
            /// </summary>
            public const string Identifier = nameof(Identifier);

            /// <summary>
            /// Used to store the User's name in the <see cref="UserContext"/>
            /// </summary>
            public const string Name = nameof(Name);

            /// <summary>
            /// Used to store the User's email address in the <see cref="UserContext"/>
            /// </summary>
            public const string EmailAddress = nameof(EmailAddress);
            /// <summary>
            /// These keys have first-class With methods and are in DefaultKeysList, so WithCustom
            /// rejects them.
            /// </summary>
            public const string TenantId = nameof(TenantId);
            public const string TenantGeo = nameof(TenantGeo);
            public const string TenantName = nameof(TenantName);

            /// <summary>
            /// Used to store the User's IP address in the <see cref="UserContext"/>
            /// </summary>
            public const string IPAddress = nameof(IPAddress);

            /// <summary>
            /// Used to store the User's UserAgent in the <see cref="UserContext"/>
            /// </summary>
            public const string UserAgent = nameof(UserAgent);
            /// <summary>
            /// Anonymous and TargetType are written to Values by their own With methods but are not
            /// in DefaultKeysList, so WithCustom can also claim these keys; whichever is added
            /// second throws as a duplicate.
            /// </summary>
            public const string Anonymous = nameof(Anonymous);
            public const string TargetType = nameof(TargetType);
        }

        /// <summary>
        /// The default custom values for <see cref="UserContext"/>.
        /// </summary>
        private static UserContext _default;

        /// <summary>
        /// Values assoicate with this user's unique context.
        /// </summary>
        public ImmutableDictionary<string, Object> Values { get; }

        /// <summary>
        /// Unique identifier based on an external (to this context) user or tenant identity. ( <see cref="DefaultKeys.Identifier"/>)
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Display name of user or tenant. (<see cref="DefaultKeys.Name"/>)
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Email address of user. (<see cref="DefaultKeys.EmailAddress"/>)
        /// </summary>
        public string EmailAddress { get; }

        /// <summary>
        /// If on a tenant, this is the tenant id (<see cref="DefaultKeys.TenantId"/>)
        /// </summary>
        public string TenantId { get; }
        /// <summary>
        /// If on a tenant, this is the tenant geo (<see cref="DefaultKeys.TenantGeo"/>)
        /// </summary>
        public string TenantGeo { get; }
        /// <summary>
        /// If on a tenant, this is the tenant name (<see cref="DefaultKeys.TenantName"/>)
        /// </summary>
        public string TenantName { get; }

        /// <summary>
        /// User's remote IP address. (<see cref="DefaultKeys.IPAddress"/>)
        /// </summary>
        public string IPAddress { get; }

        /// <summary>
        /// User's remote useragent value (<see cref="DefaultKeys.UserAgent"/>)
        /// </summary>
        public string UserAgent { get; }

        /// <summary>
        /// Flag to indicate if this value is an anonymous context.
        /// </summary>
        public bool Anonymous { get; }
        /// <summary>
        /// When WithTargetType is never called, this is the enum's default value.
        /// </summary>
        public TargetType TargetType { get; }

        /// <summary>
        /// <seealso cref="ContextBuilder"/>
        /// </summary>
        /// <param name="identifier"><see cref="UserContext.Identifier"/></param>
        /// <returns></returns>
        public static UserContext.ContextBuilder Builder(String identifier)
        {
            return new UserContext.ContextBuilder(identifier);

        }

        /// <summary>
        /// The tenant id is both the identifier and TenantId, and the name fills both Name and
        /// TenantName. Each With may be called only once per builder, so calling WithName or
        /// WithTenantName again on the result throws on the duplicate key.
        /// </summary>
        public static UserContext.ContextBuilder TenantBuilder(string tenantId, string name)
        {
            // A null tenantId fails in the constructor before any With call runs, and a null name
            // fails in WithTenantName.
            return new UserContext.ContextBuilder(tenantId)
                .WithTenantId(tenantId)
                .WithTargetType(TargetType.Tenant)
                .WithTenantName(name)
                .WithName(name);
        }

        /// <summary>
        /// Constructor (private). Uses the <see cref="ContextBuilder"/> to construct properly.
        /// </summary>
        /// <param name="builder"></param>
        private UserContext(UserContext.ContextBuilder builder)
        {
            // Values is copied separately from the typed fields, so both reflect the builder state
            // at Build time.
            Identifier = builder.Identifier;
            Name = builder.Name;
            EmailAddress = builder.EmailAddress;
            TenantId = builder.TenantId;
            TenantGeo = builder.TenantGeo;
            TenantName = builder.TenantName;
            IPAddress = builder.IPAddress;
            UserAgent = builder.UserAgent;
            Anonymous = builder.Anonymous;
            // The immutable copy isolates this context from later changes to the builder.
            Values = builder.Values.ToImmutableDictionary();
            TargetType = builder.TargetType;
        }

        /// <summary>
        /// Gets the default <see cref="UserContext"/>                             
        /// </summary>
        /// <returns></returns>
        public static UserContext Default()
        {
            // return the default anonymous object with no custom context values.
            return _default ?? (_default = UserContext.Builder("anon")
                                                        .WithAnonymous(true)
                                                        .Build());
        }


        /// <summary>
        /// Builder for <see cref="UserContext"/>
        /// </summary>
        public class ContextBuilder
        {
            /// <summary>
            /// The "default" list of values that are contained in the <see cref="_contextValues"/> object.
            /// </summary>
            internal static readonly ImmutableList<string> DefaultKeysList = ImmutableList.Create(
                    UserContext.DefaultKeys.Identifier,
                    UserContext.DefaultKeys.Name,
                    UserContext.DefaultKeys.EmailAddress,
                    UserContext.DefaultKeys.TenantId,
                    UserContext.DefaultKeys.TenantGeo,
                    UserContext.DefaultKeys.TenantName,
                    UserContext.DefaultKeys.IPAddress,
                    UserContext.DefaultKeys.UserAgent);

            /// <summary>
            /// Private - only makes sense. If we really need it I'll expose it via reflection semantics.
            /// </summary>
            private readonly IDictionary<string, Object> _contextValues;
            
            #region Properties 
            
            internal string Identifier { get; private set; }

            internal string Name { get; private set; }

            internal string EmailAddress { get; private set; }

            internal string TenantId { get; private set; }

            internal string TenantGeo { get; private set; }

            internal string TenantName { get; private set; }

            internal string IPAddress { get; private set; }

            internal string UserAgent { get; private set; }

            internal bool Anonymous { get; private set; }

            internal TargetType TargetType { get; private set; }

            /// <summary>
            ///  Values from this context.
            /// </summary>
            internal ReadOnlyDictionary<string, Object> Values => new ReadOnlyDictionary<string, Object>(_contextValues);

            #endregion

            /// <summary>
            /// Ctor - create a new context builder with <paramref name="identifier"/> set.
            /// </summary>
            /// <param name="identifier">The unique identifier (if any) from an external user or tenant (not in this context).</param>
            /// <exception cref="ArgumentNullException"> if <paramref name="identifier"/> is null.</exception>
            public ContextBuilder(string identifier)
            {
                // A null identifier throws; an empty string is accepted.
                Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
                _contextValues = new Dictionary<string, Object>()
                {
                    { UserContext.DefaultKeys.Identifier, identifier }
                };
            }

            /// <summary>
            /// TargetType is stored in Values as the enum value itself, not as a string.
            /// </summary>
            public UserContext.ContextBuilder WithTargetType(TargetType targetType)
            {
                TargetType = targetType;
                // A second call throws on the duplicate key.
                _contextValues.Add(DefaultKeys.TargetType, targetType);
                return this;
            }

            /// <summary>
            /// Adds a display <paramref name="name"/> to the {user|tenant} context.
            /// </summary>
            /// <param name="name">Display name of user or tenant. (<see cref="DefaultKeys.Name"/>)</param>
            /// <returns>this</returns>
            /// <exception cref="ArgumentNullException">if <paramref name="name"/> is null.</exception>
            public UserContext.ContextBuilder WithName(String name)
            {
                Name = name ?? throw new ArgumentNullException(nameof(name));
                // A duplicate key from a second call throws ArgumentException from Dictionary.Add.
                _contextValues.Add(DefaultKeys.Name, name);
                return this;

            }

            /// <summary>
            /// Adds an email address to the context.
            /// </summary>
            /// <param name="email">Email address of user. (<see cref="DefaultKeys.EmailAddress"/>)</param>
            /// <returns>this</returns>
            /// <exception cref="ArgumentNullException">if <paramref name="email"/> is null.</exception>
            public UserContext.ContextBuilder WithEmailAddress(String email)
            {
                EmailAddress = email ?? throw new ArgumentNullException(nameof(email));
                _contextValues.Add(DefaultKeys.EmailAddress, email);
                return this;

            }

            /// <summary>
            /// Adds an tenant id to the context.
            /// </summary>
            /// <param name="tenantId"> the tenant independent of geo (<see cref="DefaultKeys.TenantId"/>)</param>
            /// <returns>this</returns>
            /// <exception cref="ArgumentNullException">if <paramref name="tenantId"/> is null.</exception>
            public UserContext.ContextBuilder WithTenantId(String tenantId)
            {
                TenantId = tenantId ?? throw new ArgumentNullException(nameof(tenantId));
                _contextValues.Add(DefaultKeys.TenantId, tenantId);
                return this;
            }

            /// <summary>
            /// Adds an tenant geo to the context.
            /// </summary>
            /// <param name="tenantGeo">the assigned geo for a tenant (<see cref="DefaultKeys.TenantGeo"/>)</param>
            /// <returns>this</returns>
            /// <exception cref="ArgumentNullException">if <paramref name="tenantGeo"/> is null.</exception>
            public UserContext.ContextBuilder WithTenantGeo(String tenantGeo)
            {
                TenantGeo = tenantGeo ?? throw new ArgumentNullException(nameof(tenantGeo));
                _contextValues.Add(DefaultKeys.TenantGeo, tenantGeo);
                return this;
            }

            /// <summary>
            /// Adds an tenant name to the context.
            /// </summary>
            /// <param name="tenantName"> the tenant's name (<see cref="DefaultKeys.TenantName"/>)</param>
            /// <returns>this</returns>
            /// <exception cref="ArgumentNullException">if <paramref name="tenantName"/> is null.</exception>
            public UserContext.ContextBuilder WithTenantName(String tenantName)
            {
                this.TenantName = tenantName ?? throw new ArgumentNullException(nameof(tenantName));
                _contextValues.Add(DefaultKeys.TenantName, tenantName);
                return this;
            }

            /// <summary>
            /// Adds the IP address to the context.
            /// </summary>
            /// <param name="ipAddress"> the user or API's origin IP address (<see cref="DefaultKeys.IPAddress"/>)</param>
            /// <returns>this</returns>
            /// <exception cref="ArgumentNullException">if <paramref name="ipAddress"/> is null.</exception>
            public UserContext.ContextBuilder WithIPAddress(String ipAddress)
            {
                this.IPAddress = ipAddress ?? throw new ArgumentNullException(nameof(ipAddress));
                _contextValues.Add(DefaultKeys.IPAddress, ipAddress);
                return this;
            }

            /// <summary>
            /// Adds the user agent to the context.
            /// </summary>
            /// <param name="userAgent"> the user or API's origin useragent value. (<see cref="DefaultKeys.UserAgent"/>)</param>
            /// <returns>this</returns>
            /// <exception cref="ArgumentNullException">if <paramref name="userAgent"/> is null.</exception>
            public UserContext.ContextBuilder WithUserAgent(String userAgent)
            {
                this.UserAgent = userAgent ?? throw new ArgumentNullException(nameof(userAgent));
                _contextValues.Add(DefaultKeys.UserAgent, userAgent);
                return this;
            }

            /// <summary>
            /// Adds a custom (<paramref name="customValueKey"/> and <paramref name="customValue"/>) "string" key=>value entry in the context.
            /// </summary>
            /// <param name="customValueKey">The "name" for this value in the custom context.</param>
            /// <param name="customValue">The customer's pass-through context.</param>
            /// <returns>the builder</returns>
            /// <exception cref="ArgumentNullException">if either key or value are null.</exception>
            /// <exception cref="ArgumentException">if { <paramref name="customValueKey"/> } matches any of the first
            /// class members in this builder. (e.g. <see cref="WithEmailAddress(string)"/> , <see cref="WithName(string)"/> ,
            /// <see cref="WithTenantId(string)"/>, <see cref="WithIPAddress(string)"/> )</exception>
            public UserContext.ContextBuilder WithCustom(String customValueKey, Object customValue)
            {
                // Only DefaultKeysList is checked, with case-sensitive matching; the Identifier
                // key is always present already, so it is rejected both here and by Add.
                if (UserContext.ContextBuilder.DefaultKeysList.Contains(customValueKey))
                {
                    throw new ArgumentException($"{customValueKey} is first class property. Use With{customValueKey}() to initialize.",
                        nameof(customValueKey));
                }

                // A null key is not checked here; Dictionary.Add throws ArgumentNullException for
                // it.
                if (customValue == null)
                {
                    throw new ArgumentNullException(nameof(customValue));
                }

                // add to context
                _contextValues.Add(customValueKey, customValue);
                return this;
            }

            /// <summary>
            /// Mark the context with the Anonymous tag.
            /// </summary> 
            /// <returns>this builder</returns>
            public UserContext.ContextBuilder WithAnonymous(bool anonymous)
            {
                Anonymous = anonymous;
                // Like the other With methods, this adds the key only once, so a second call
                // throws.
                _contextValues.Add(DefaultKeys.Anonymous, anonymous);
                return this;
            }

            /// <summary>
            /// Convert this builder into a <see cref="UserContext"/>
            /// </summary>
            /// <returns> a newly built user context.</returns>
            public UserContext Build()
            {
                // Each Build makes a new, independent snapshot of the current builder state.
                return new UserContext(this);
            }
        }
    }

}
