using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    /// <summary>
    /// Holds the Off action for the given Feature.
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    public class FeatureOffBuilder<TResult>
    {
        /// <summary>
        /// The original builder for this off builder.
        /// </summary>
        public FeatureBuilder<TResult> FeatureBuilder { get; private set; }

        /// <summary>
        /// The Off action that is taken if the feature is not enabled based on the attached <see cref="FeatureConfigurationProvider"/>
        /// </summary>
        public Func<TResult> OffAction { get; private set; }

        /// <summary>
        /// Constructor: creates and off builder with an off action.
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="offAction"></param>
        public FeatureOffBuilder(FeatureBuilder<TResult> builder, Func<TResult> offAction)
        {
            // The builder is kept without a null check, so a null builder is stored as given; only
            // the off action is required here.
            FeatureBuilder = builder;
            // A null off action fails at construction, so a flag built from this builder always
            // has an action for the disabled path.
            OffAction = offAction ?? throw new ArgumentNullException(nameof(offAction));
        }

        /// <summary>
        /// Sets the On action to execute when the feature is enabled.
        /// </summary>
        /// <param name="onAction"></param>
        /// <returns></returns>
        public FeatureFlag<TResult> On(Func<TResult> onAction)
        {
            if (onAction == null)
            {
                throw new ArgumentNullException(nameof(onAction));
            }

            // The flag is built from this off builder and the on action, so each call to On yields
            // a new, separate flag sharing the same off action.
            return new FeatureFlag<TResult>(this, onAction);
        }
    }

    /// <summary>
    /// Holds the Off action for the given Feature.
    /// </summary>
    /// <typeparam name="TRequest"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    public class FeatureOffBuilder<TRequest, TResult>
    {
        /// <summary>
        /// The original builder for this off builder.
        /// </summary>
        public FeatureBuilder<TRequest, TResult> FeatureBuilder { get; private set; }

        /// <summary>
        /// The Off action that is taken if the feature is not enabled based on the attached <see cref="FeatureConfigurationProvider"/>
        /// </summary>
        public Func<TRequest, TResult> OffAction { get; private set; }

        /// <summary>
        /// Constructor: creates and off builder with an off action.
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="offAction"></param>
        public FeatureOffBuilder(FeatureBuilder<TRequest, TResult> builder, Func<TRequest, TResult> offAction)
        {
            FeatureBuilder = builder;
            // Same rule as the single-type form: the off action must be present, while the builder
            // itself is stored unchecked.
            OffAction = offAction ?? throw new ArgumentNullException(nameof(offAction));
        }

        /// <summary>
        /// Sets the On action to execute when the feature is enabled.
        /// </summary>
        /// <param name="onAction"></param>
        /// <returns></returns>
        public FeatureFlag<TRequest, TResult> On(Func<TRequest, TResult> onAction)
        {
            if (onAction == null)
            {
                // A null on action fails here rather than when the flag later runs on the enabled
                // path.
                throw new ArgumentNullException(nameof(onAction));
            }

            // create an execution object based on the current feature builder.
            return new FeatureFlag<TRequest, TResult>(this, onAction);
        }
    }
}
