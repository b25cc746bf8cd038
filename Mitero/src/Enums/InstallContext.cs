/*
 * Per-user versus per-machine install; PerUser is 0 and so the default.
 */
namespace Mitero.Enums
{
    public enum InstallContext
    {
        PerUser,
        PerMachine,
    }
}
