/*
 * Declares a factory that creates an HttpWebRequest for a given URI string.
 */
using System.Net;

namespace Mitero.Services
{
    public interface IHttpWebRequestService
    {
        HttpWebRequest CreateWebRequest(string uri);
    }
}
