/*
 * Sends one prepared HTTP request on a client passed in by the caller, blocking until the whole
 * answer is read, and turns it into an OperationResult. A success status deserializes the JSON
 * body into T. Any other status gives a failure whose message holds the status code, the reason
 * phrase and the body text.
 */
using System.Net.Http;
using Newtonsoft.Json;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces.Request;
using ZentaNor.Login.Contracts.Models;

namespace ZentaNor.Login.Infrastructure.Request
{
    /// <summary>A JSON answer becomes the result; a failing status gives a failed result with its message.</summary>
    public class Request<T> : IRequest<T>
    {
        private readonly HttpMethod method;
        private readonly string relativeUri;
        private readonly HttpContent content;

        public Request(HttpMethod method, string relativeUri, HttpContent content)
        {
            this.method = method;
            this.relativeUri = relativeUri;
            this.content = content;
        }

        /// <summary>The client is used for this request only, and disposed.</summary>
        public OperationResult<T> Execute(HttpClient client)
        {
            // Disposing the client here means every Execute needs a client of its own, such as a
            // new one from OAuthClientProvider.GetClient.
            using (client)
            using (var response = client.SendAsync(new HttpRequestMessage(method, relativeUri) { Content = content }).GetAwaiter().GetResult())
            {
                // The body is read before the status is checked so that a failure can quote it; a
                // 404 with reason Not Found and body x gives the message 404 Not Found: x.
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return response.IsSuccessStatusCode
                    ? new OperationResult<T> { Status = OperationStatus.Success, Result = JsonConvert.DeserializeObject<T>(body) }
                    : new OperationResult<T> { Status = OperationStatus.Failure, StatusMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}: {body}" };
            }
        }
    }
}
