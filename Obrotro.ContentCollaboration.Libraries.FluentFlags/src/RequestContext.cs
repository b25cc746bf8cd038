using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    /// <summary>
    /// <seealso cref="UserContext"/>
    /// </summary>
    public class RequestContext
    {
        /// <summary>
        /// The Default well known keys for <see cref="RequestContext"/>.
        /// </summary>
        public static class DefaultKeys
        {
            /// <summary>
            /// Uses to store the Trace Id in the <see cref="RequestContext"/>.
            /// </summary>
            public const string TraceId = nameof(TraceId);

            /// <summary>
            /// Used to store the Span Id in the <see cref="RequestContext"/>
            /// </summary>
            public const string SpanId = nameof(SpanId);

            /// <summary>
            /// Used to store the Request Uri in the <see cref="RequestContext"/>
            /// </summary>
            public const string RequestUri = nameof(RequestUri);

            /// <summary>
            /// Used to store the Caller IP Address in the <see cref="RequestContext"/>
            /// </summary>
            public const string CallerIPAddress = nameof(CallerIPAddress);
        }

        /// <summary>
        /// The Reserved well known keys for <see cref="RequestContext"/>.
        /// </summary>
        /// <remarks>
        /// <para>
        /// These values are stored in the <see cref="RequestContext"/>,
        /// but we reserver the right to use/modify them in the future.
        /// Their existence just makes it easier in testing as well as
        /// make the build require you to use the various withXXX() methods
        /// when building a reserved value, rather than using the generic
        /// withCustom() method.
        /// </para>
        /// </remarks>
        public static class ReservedKeys
        {
            /// <summary>
            /// Uses to store state (experimental) in the <see cref="RequestContext"/>.
            /// </summary>
            public const string State = nameof(State);
        }
        
        /// <summary>
        /// The default custom values for <see cref="RequestContext"/>.
        /// </summary>
        private static RequestContext _default;

        /// <summary>
        /// Values assoicate with this request's context.
        /// </summary>
        public ImmutableDictionary<string, Object> Values { get;  }
        /// <summary>
        /// Current trace id.
        /// </summary>
        public string TraceId { get; }
        /// <summary>
        /// Current span id.
        /// </summary>
        public string SpanId { get; }
        /// <summary>
        /// Currest request's Uri.
        /// </summary>
        public Uri RequestUri { get; }
        /// <summary>
        /// Caller's IP address.
        /// </summary>
        public string CallerIPAddress { get; }

        /// <summary>
        /// Constructor (private). Uses the <see cref="ContextBuilder"/> to construct properly.
        /// </summary>
        /// <param name="builder"></param>
        private RequestContext(RequestContext.ContextBuilder builder)
        {
            // Values are taken as set on the builder; fields never set stay null.
            TraceId = builder.TraceId;
            SpanId = builder.SpanId;
            RequestUri = builder.RequestUri;
            CallerIPAddress = builder.CallerIPAddress;
            // The snapshot is copied into an immutable dictionary, so later builder calls do not
            // change a context already built.
            Values = builder.Values.ToImmutableDictionary();
        }

        /// <summary>
        /// Create a builder for <see cref="RequestContext"/>.
        /// </summary>
        /// <returns>a builder for this object.</returns>
        public static RequestContext.ContextBuilder Builder()
        {
            // Each call returns a fresh, empty builder.
            return new ContextBuilder();
        }

        /// <summary>
        /// Gets the default <see cref="RequestContext"/>                             
        /// </summary>
        /// <returns></returns>
        public static RequestContext Default()
        {
            // return the default object with no custom context values.
            return _default ?? (_default = Builder().Build());
        }

        /// <summary>
        /// Builder for <see cref="RequestContext"/>
        /// </summary>
        public class ContextBuilder
        {
            /// <summary>
            /// The "default" list of values that are contained in the <see cref="_contextValues"/> object.
            /// </summary>
            internal static readonly ImmutableList<string> DefaultKeysList = ImmutableList.Create(
                    RequestContext.DefaultKeys.TraceId,
                    RequestContext.DefaultKeys.SpanId,
                    RequestContext.DefaultKeys.RequestUri,
                    RequestContext.DefaultKeys.CallerIPAddress);

            /// <summary>
            /// The "reserved" list of values that are contained in the <see cref="_contextValues"/> object.
            /// </summary>
            internal static readonly ImmutableList<string> ReservedKeysList = ImmutableList.Create(
                    RequestContext.ReservedKeys.State);

            /// <summary>
            /// Private - only makes sense. If we really need it I'll expose it via reflection semantics.
            /// </summary>
            private readonly IDictionary<string, Object> _contextValues;

            /// <summary>
            /// These properties mirror entries in _contextValues, so each first-class value appears
            /// both as a property and in Values.
            /// </summary>
            internal string TraceId { get; private set; }

            internal string SpanId { get; private set; }

            internal Uri RequestUri { get; private set; }

            internal string CallerIPAddress { get; private set; }

            /// <summary>
            ///  Values from this context.
            /// </summary>
            internal IReadOnlyDictionary<string, Object> Values => new ReadOnlyDictionary<string, Object>(_contextValues);

            /// <summary>
            /// Ctor - create a new context builder.
            /// </summary>
            public ContextBuilder()
            {
                // Unlike the user builder, this starts with no entries, so a default request
                // context has an empty Values dictionary.
                _contextValues = new Dictionary<string, object>
                {

                };
            }

            /// <summary>
            /// Constructor - creates a builder with <paramref name="traceId"/> set. 
            /// </summary>
            /// <param name="traceId">Unique ID of the trace associated with this request. (<see cref="DefaultKeys.TraceId"/>)</param>
            /// <returns></returns>
            public RequestContext.ContextBuilder WithTraceId(String traceId)
            {
                // Dictionary.Add throws ArgumentException on a duplicate key, so calling
                // WithTraceId twice on one builder fails the second time.
                TraceId = traceId ?? throw new ArgumentNullException(nameof(traceId));
                _contextValues.Add(DefaultKeys.TraceId, traceId);
                return this;
            }

            /// <summary>
            /// Constructor - creates a builder with <paramref name="spanId"/> set. 
            /// </summary>
            /// <param name="spanId">Unique ID of the span associated with this request. (<see cref="DefaultKeys.SpanId"/>)</param>
            /// <returns></returns>
            public RequestContext.ContextBuilder WithSpanId(String spanId)
            {
                // A second call throws on the duplicate key, as with the trace id.
                SpanId = spanId ?? throw new ArgumentNullException(nameof(spanId));
                _contextValues.Add(DefaultKeys.SpanId, spanId);
                return this;
            }

            /// <summary>
            /// Constructor - creates a builder with <paramref name="requestUri"/> set. 
            /// </summary>
            /// <param name="requestUri"> <see cref="DefaultKeys.RequestUri"/>/</param>
            /// <returns></returns>
            public RequestContext.ContextBuilder WithRequestUri(Uri requestUri)
            {
                // The Uri object itself is stored in Values, not its string form.
                RequestUri = requestUri ?? throw new ArgumentNullException(nameof(requestUri));
                _contextValues.Add(DefaultKeys.RequestUri, requestUri);
                return this;
            }

            /// <summary>
            /// Constructor - creates a builder with <paramref name="callerIPAddress"/>. 
            /// </summary>
            /// <param name="callerIPAddress">IP Address of the Remote machine that made the request. (<see cref="DefaultKeys.CallerIPAddress"/>)</param>
            /// <returns></returns>
            public RequestContext.ContextBuilder WithCallerIPAddress(String callerIPAddress)
            {
                // A second call throws on the duplicate key, as with the other first-class values.
                CallerIPAddress = callerIPAddress ?? throw new ArgumentNullException(nameof(callerIPAddress));
                _contextValues.Add(DefaultKeys.CallerIPAddress, callerIPAddress);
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
            /// class members in this builder. (e.g. <see cref="WithRequestUri(Uri)"/> , <see cref="WithCallerIPAddress(string)"/> , <see cref="WithSpanId(string)"/>, <see cref="WithTraceId(string)"/>)</exception>
            public RequestContext.ContextBuilder WithCustom(String customValueKey, Object customValue)
            {
                // Default keys must go through their own With methods, so the typed property and
                // the Values entry stay in step. The list match is case-sensitive.
                if (RequestContext.ContextBuilder.DefaultKeysList.Contains(customValueKey))
                {
                    throw new ArgumentException($"{customValueKey} is first class property. Use With{customValueKey}() to initialize.",
                            nameof(customValueKey));
                }
                // Reserved keys cannot be set at all through this builder.
                if (ContextBuilder.ReservedKeysList.Contains(customValueKey))
                {
                    throw new ArgumentException(
                        $"{customValueKey} is a reserved property name and cannot be used.",
                        nameof(customValueKey));

                }

                // A null key is not checked here; Dictionary.Add throws ArgumentNullException for
                // it. Duplicate custom keys throw ArgumentException from Add.
                if (customValue == null)
                {
                    throw new ArgumentNullException(nameof(customValue));
                }

                // add to context
                _contextValues.Add(customValueKey, customValue);
                return this;
            }

            /// <summary>
            /// Builds the <see cref="RequestContext"/>
            /// </summary>
            /// <returns></returns>
            public RequestContext Build()
            {
                // Building does not consume the builder; later calls can change it and build
                // again, but a repeated key still throws.
                return new RequestContext(this);
            }
        }
    }
}
