/*
 * Four environments; by declaration order Production is 0 and Dev is 3.
 */
namespace Mitero.Auth
{
    public enum ShareFileEnvironment
    {
        Production,
        Test,
        Staging,
        Dev
    }
}
