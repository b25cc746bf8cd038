/*
 * Shapes that the workspace app's ShareFile data JSON is deserialized into. The token provider
 * requires CwcCustomer and DsAuthTokenUrl, and reads the customer Id and GeoId.
 */
namespace Mitero.Auth.WorkspaceSSO
{
    public class WorkspaceShareFileData
    {
        public string Version { get; set; }

        public string TicketUrl { get; set; }

        public string DsAuthTokenUrl { get; set; }

        public Customer CwcCustomer { get; set; }

        public SsoTicket SsoTicket { get; set; }
    }

    public class Customer
    {
        public string Id { get; set; }

        public string GeoId { get; set; }
    }
}
