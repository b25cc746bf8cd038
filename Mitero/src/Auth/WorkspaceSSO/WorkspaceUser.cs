/*
 * Saved after a workspace token exchange and later compared with the workspace app's signed-in
 * user.
 */
namespace Mitero.Auth.WorkspaceSSO
{
    public class WorkspaceUser
    {
        public string DomainAndUserName { get; set; }

        public string CustomerID { get; set; }
    }
}
