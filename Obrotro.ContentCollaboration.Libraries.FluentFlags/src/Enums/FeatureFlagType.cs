/*
 * Five flag kinds, internal to the library; Experiment is one of them.
 */
namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Enums
{
    internal enum FeatureFlagType
    {
        OnOff,
        StringVariant,
        NumericVariant,
        Experiment,
        FloatNumericVariant
    }
}
