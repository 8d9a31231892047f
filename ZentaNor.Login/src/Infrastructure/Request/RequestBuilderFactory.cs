/*
 * Gives out a new RequestBuilder on each call, so no URI parts or body parameters carry over from
 * one request to the next.
 */
using ZentaNor.Login.Contracts.Interfaces.Request;

namespace ZentaNor.Login.Infrastructure.Request
{
    public class RequestBuilderFactory : IRequestBuilderFactory
    {
        public IRequestBuilder Get() => new RequestBuilder();
    }
}
