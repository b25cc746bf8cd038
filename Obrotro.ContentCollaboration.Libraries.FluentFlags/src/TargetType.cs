/*
 * Two target kinds, with User as the zero value.
 */
namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    public enum TargetType
    {
        User,
        Tenant
    }
}
