using System.Net.Http;
using System.Net.Http.Headers;

namespace ZentaNor.Login.Contracts.Interfaces
{
    public interface IOAuthClientProvider
    {
        /// <summary>A client for https://{host, or the current host}/ that sends the given Authorization header.</summary>
        HttpClient GetClient(AuthenticationHeaderValue authorization, string host = null);
    }
}
