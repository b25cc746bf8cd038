/*
 * Two options button states; Normal is 0, hence the default.
 */
namespace Mitero.Enums
{
    public enum OptionsButtonState
    {
        Normal,
        Info
    }
}
