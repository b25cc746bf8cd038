/*
 * Three blocking levels: none, infected only, or unscanned and infected.
 */
namespace Mitero.Enums
{
    public enum VirusStrictness
    {
        DontBlockUnscannedAndInfected,
        BlockInfected,
        BlockUnscannedAndInfected
    }
}
