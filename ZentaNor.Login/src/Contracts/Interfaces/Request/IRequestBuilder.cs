/*
 * Fluent builder for an IRequest: controller metadata, HTTP method, content formatter, URI parts
 * and body parameters, each returning the builder so the calls chain; Build yields the request.
 */
using System.Collections.Generic;
using System.Net.Http;
using ZentaNor.Login.Contracts.Interfaces.ContentFormatters;
using ZentaNor.Login.Contracts.Interfaces.RequestParameters;

namespace ZentaNor.Login.Contracts.Interfaces.Request
{
    public interface IRequestBuilder
    {
        IRequestBuilder SetInitialData(IControllerMetadata metadata);
        IRequestBuilder SetMethod(HttpMethod method);
        IRequestBuilder SetContentFormatter(IContentFormatter formatter);
        IRequestBuilder AddUriPart(string part);
        IRequestBuilder AddBodyParameter<T>(IEnumerable<IRequestParameter<T>> parameters);
        IRequestBuilder AddBodyParameter<T>(IRequestParameter<T> parameter);
        IRequest<T> Build<T>();
    }
}
