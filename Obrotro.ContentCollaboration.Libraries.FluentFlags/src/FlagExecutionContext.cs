using System;
using System.Collections.Immutable;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    /// <summary>
    /// Represents a possible execution of a <see cref="FeatureFlag{TResult}"/>.
    /// </summary>
    /// <remarks>
    /// This object is private create via an internal <see cref="Builder"/>.
    /// 
    /// The various values stored allow the emitting of various metrics back 
    /// through various I<see cref="MetricEmitter.IMetricEmitter"/> types.
    /// </remarks>
    public class FlagExecutionContext
    {
        /// <summary>
        /// The name of the feature flag.
        /// </summary>
        public string FlagName { get; }

        /// <summary>
        /// Execution time in milliseconds.
        /// </summary>
        public long ExecutionTimeInMs { get; }

        /// <summary>
        /// Indicates if the result is successful.
        /// </summary>
        public bool IsSuccess { get; }

        /// <summary>
        /// If not successful, this will be the exceptoin from the exeuction. If successful, will be null.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// Represents the flag's variant.  This might or might not be null.
        /// </summary>
        public string Variant { get; }

        /// <summary>
        /// Indicates if the flag is enabled.  This might or might not be null.
        /// </summary>
        public bool? IsEnabled { get; }
        
        /// <summary>
        /// Represents a flag's variant as a number.  This might or might not be null.
        /// </summary>
        public int? NumericVariant { get; }
        
        /// <summary>
        /// Represents a flag's variant as a float. This might or might not be null.
        /// </summary>
        public float? FloatNumericVariant { get; }

        /// <summary>
        /// Current user's context (if found)
        /// </summary>
        public UserContext UserContext { get; }

        /// <summary>
        /// Current request's context
        /// </summary>
        public RequestContext RequestContext { get; }
        
        /// <summary>
        /// Constructor (private). Uses the <see cref="Builder"/> to construct properly.
        /// </summary>
        /// <param name="builder"></param>
        private FlagExecutionContext(FlagExecutionContext.Builder builder)
        {
            // Flag name, user context and request context are required; a missing one throws
            // ArgumentNullException naming the builder plus the property, for example
            // "builder.FlagName".
            FlagName = builder.FlagName ?? throw new ArgumentNullException(nameof(builder), $"{nameof(builder)}.{nameof(builder.FlagName)}");
            // Execution time is copied as given; zero or negative values are not rejected.
            ExecutionTimeInMs = builder.ExecutionTimeInMs;
            IsSuccess = builder.IsSuccess;
            Exception = builder.Exception;
            Variant = builder.Variant;
            IsEnabled = builder.IsEnabled;
            NumericVariant = builder.NumericVariant;
            FloatNumericVariant = builder.FloatNumericVariant;
            UserContext = builder.UserContext ?? throw new ArgumentNullException(nameof(builder), $"{nameof(builder)}.{nameof(builder.UserContext)}"); ;
            RequestContext = builder.RequestContext ?? throw new ArgumentNullException(nameof(builder), $"{nameof(builder)}.{nameof(builder.RequestContext)}"); ;

            // validation consistency of the various optional results to make sure 
            // we got in here with what we think we should have.

            if (builder.IsSuccess && builder.Exception != null)
            {
                // Success and exception must agree: a successful run carries no exception.
                throw new ArgumentException($"If {nameof(IsSuccess)}=true, then {nameof(Exception)} must be null.");
            }

            // A failed run must carry its exception, so a builder that never called
            // WithSuccessfulStatus or WithException fails here, since IsSuccess defaults to false.
            if (!builder.IsSuccess && builder.Exception == null)
            {
                throw new ArgumentException($"If {nameof(IsSuccess)}=false, then {nameof(Exception)} must be set.");
            }

            // At least one result shape must be set; an empty-string Variant counts as not set.
            if (string.IsNullOrEmpty(builder.Variant) && builder.IsEnabled == null && builder.NumericVariant == null && builder.FloatNumericVariant == null)
            {
                throw new ArgumentException($"Either {nameof(Variant)}, {nameof(IsEnabled)}, {nameof(NumericVariant)}, or {nameof(FloatNumericVariant)} must be provided.");
            }

            // An XOR chain is true for an odd count of set values, so this rejects exactly two or
            // four set values; three set values would pass. The With methods normally keep only
            // one set.
            if ((!string.IsNullOrEmpty(builder.Variant) ^ builder.IsEnabled.HasValue ^ builder.NumericVariant.HasValue ^ builder.FloatNumericVariant.HasValue) == false)
            {
                throw new ArgumentException($"Only one of {nameof(Variant)}, {nameof(IsEnabled)}, {nameof(NumericVariant)}, and {nameof(FloatNumericVariant)} can be provided.");
            }
        }



        /// <summary>
        /// Provides a type-safe way to create an execution context.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// The name of the feature flag.
            /// </summary>
            public string FlagName { get; private set; }
                 
            /// <summary>
            /// Execution time in milliseconds.
            /// </summary>
            public long ExecutionTimeInMs { get; private set; }

            /// <summary>
            /// Indicates if the result is successful.
            /// </summary>
            public bool IsSuccess { get; private set; }

            /// <summary>
            /// If not successful, this will be the exceptoin from the exeuction. If successful, will be null.
            /// </summary>
            public Exception Exception { get; private set; }

            /// <summary>
            /// Represents the flag's variant.  This might or might not be null.
            /// </summary>
            public string Variant { get; private set; }

            /// <summary>
            /// Indicates if the flag is enabled.  This might or might not be null.
            /// </summary>
            public bool? IsEnabled { get; private set; }

            /// <summary>
            /// Represents a flag's variant as a number.  This might or might not be null.
            /// </summary>
            public int? NumericVariant { get; private set; }

            /// <summary>
            /// Represents a flag's variant as a float. This might or might not be null.
            /// </summary>
            public float? FloatNumericVariant { get; private set; }

            /// <summary>
            /// Current user's context (if found)
            /// </summary>
            public UserContext UserContext { get; private set; }

            /// <summary>
            /// Current request's context
            /// </summary>
            public RequestContext RequestContext { get; private set; }

            /// <summary>
            /// Return the context that was created.
            /// </summary>
            /// <returns></returns>
            public FlagExecutionContext ToContext()
            {
                // just create it with this builder.
                return new FlagExecutionContext(this);
            }

            /// <summary>
            /// Initialize the default flagname
            /// </summary>
            /// <param name="flagName"></param>
            /// <returns></returns>
            public FlagExecutionContext.Builder WithFlagName(string flagName)
            {
                // Null is accepted here; the missing name is only caught when ToContext builds the
                // context.
                FlagName = flagName;
                return this;
            }
       
            /// <summary>
            /// Initialize the default ExecutionTimeInMs
            /// </summary>
            /// <param name="executionTimeInMs"></param>
            /// <returns></returns>
            public FlagExecutionContext.Builder WithExecutionTimeInMs(long executionTimeInMs)
            {
                ExecutionTimeInMs = executionTimeInMs;
                return this;
            }

            /// <summary>
            /// Initialize the default IsSuccess with true.
            /// </summary>
            /// <returns></returns>
            public FlagExecutionContext.Builder WithSuccessfulStatus()
            {
                // Clearing the exception keeps a later ToContext from failing the
                // success-with-exception check when an earlier WithException was called.
                IsSuccess = true;
                Exception = null;

                return this;
            }

            /// <summary>
            /// Initialize the default Exception.
            /// </summary>
            /// <param name="exception"></param>
            /// <returns></returns>
            public FlagExecutionContext.Builder WithException(Exception exception)
            {
                // Passing a null exception still marks failure, and ToContext then throws because
                // a failed run needs an exception.
                IsSuccess = false;
                Exception = exception;

                return this;
            }

            /// <summary>
            /// Clears other values (if any) and sets Variant.
            /// </summary>
            /// <param name="variant"></param>
            /// <returns></returns>
            public FlagExecutionContext.Builder WithVariant(string variant)
            {
                // IsEnabled is always cleared, but the numeric values are kept when variant is
                // null, so WithVariant(null) clears only the enabled value.
                Variant = variant;
                IsEnabled = null;
                NumericVariant = (variant != null) ? null : NumericVariant;
                FloatNumericVariant = (variant != null) ? null : FloatNumericVariant;
                return this;
            }

            /// <summary>
            /// Clears other values (if any) and sets IsEnabled.
            /// </summary>
            /// <param name="isEnabled"></param>
            /// <returns></returns>
            public FlagExecutionContext.Builder WithIsEnabled(bool? isEnabled)
            {
                // A non-null value clears the other three result shapes; null clears only
                // IsEnabled and keeps the rest.
                IsEnabled = isEnabled;
                Variant = (isEnabled != null) ? null : Variant;
                NumericVariant = (isEnabled != null) ? null : NumericVariant;
                FloatNumericVariant = (isEnabled != null) ? null : FloatNumericVariant;
                return this;
            }

            /// <summary>
            /// Clears other values (if any) and sets NumericVariant.
            /// </summary>
            /// <param name="number"></param>
            /// <returns></returns>
            public FlagExecutionContext.Builder WithNumericVariant(int? number)
            {
                // IsEnabled is cleared even when number is null, while Variant and
                // FloatNumericVariant are only cleared for a non-null number.
                IsEnabled = null;
                Variant = (number != null) ? null : Variant;
                NumericVariant = number;
                FloatNumericVariant = (number != null) ? null : FloatNumericVariant;

                return this;
            }

            /// <summary>
            /// Clears other values (if any) and sets FloatNumericVariant.
            /// </summary>
            /// <param name="number"></param>
            /// <returns></returns>
            public FlagExecutionContext.Builder WithFloatNumericVariant(float? number)
            {
                // Same pattern as WithNumericVariant: IsEnabled is always cleared, and the others
                // only when a number is given.
                IsEnabled = null;
                Variant = (number != null) ? null : Variant;
                NumericVariant = (number != null) ? null : NumericVariant;
                FloatNumericVariant = number;

                return this;
            }

            /// <summary>
            /// Sets an existing <see cref="UserContext"/>
            /// </summary>
            /// <param name="userContext"></param>
            /// <remarks>
            /// Use a builder via <see cref="UserContext.Builder(string)"/>
            /// </remarks>
            /// <returns></returns>
            public FlagExecutionContext.Builder WithUserContext(UserContext userContext)
            {
                // Null is stored as given; ToContext throws if no user context was set.
                this.UserContext = userContext;
                return this;
            }

            /// <summary>
            /// Sets an existing <see cref="RequestContext"/>
            /// </summary>
            /// <param name="requestContext"></param>
            /// <remarks>
            /// Use a builder via <see cref="RequestContext.Builder"/>
            /// </remarks>
            /// <returns></returns>
            public FlagExecutionContext.Builder WithRequestContext(RequestContext requestContext)
            {
                // Null is stored as given; ToContext throws if no request context was set.
                this.RequestContext = requestContext;
                return this;
            }
        }
    }
}
