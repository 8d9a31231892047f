/*
 * Collects one API call through chained setters and turns it into a Request<T>. The relative URI
 * joins the version, the controller's base part and the escaped extra parts with slashes. The body
 * is whatever the content formatter makes of the collected parameters. A builder keeps its state
 * between calls, and RequestBuilderFactory makes a new one on each Get.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Interfaces.ContentFormatters;
using ZentaNor.Login.Contracts.Interfaces.Request;
using ZentaNor.Login.Contracts.Interfaces.RequestParameters;

namespace ZentaNor.Login.Infrastructure.Request
{
    /// <summary>Builds {version}/{controller}/{parts} with a body made by the content formatter.</summary>
    public class RequestBuilder : IRequestBuilder
    {
        private readonly List<string> uriParts = new List<string>();
        private readonly List<IRequestParameter> bodyParameters = new List<IRequestParameter>();
        /// <summary>
        /// GET unless SetMethod changes it.
        /// </summary>
        private HttpMethod method = HttpMethod.Get;
        /// <summary>
        /// Stays null unless SetContentFormatter is called, and then Build sends no body.
        /// </summary>
        private IContentFormatter contentFormatter;

        public IRequestBuilder SetInitialData(IControllerMetadata metadata)
        {
            // Both inserts go to the front, so the version comes first and the base part second
            // even when AddUriPart ran earlier. For example, an ApiVersion whose text is V1, base
            // part token and an earlier part x give v1/token/x. Calling this twice adds the prefix
            // twice.
            uriParts.Insert(0, metadata.BaseUrlPart);
            uriParts.Insert(0, metadata.ApiVersion.ToString().ToLowerInvariant());
            return this;
        }

        public IRequestBuilder SetMethod(HttpMethod method)
        {
            this.method = method;
            return this;
        }

        public IRequestBuilder SetContentFormatter(IContentFormatter formatter)
        {
            contentFormatter = formatter;
            return this;
        }

        public IRequestBuilder AddUriPart(string part)
        {
            // Each part is percent-escaped, so a slash or space inside a value stays within one
            // segment: a b/c becomes a%20b%2Fc. Parts from SetInitialData are not escaped.
            uriParts.Add(Uri.EscapeDataString(part));
            return this;
        }

        public IRequestBuilder AddBodyParameter<T>(IEnumerable<IRequestParameter<T>> parameters)
        {
            bodyParameters.AddRange(parameters);
            return this;
        }

        public IRequestBuilder AddBodyParameter<T>(IRequestParameter<T> parameter)
        {
            bodyParameters.Add(parameter);
            return this;
        }

        /// <summary>
        /// Parameters are formatted only here, so every parameter added before Build reaches the
        /// body in the order it was added.
        /// </summary>
        public IRequest<T> Build<T>() => new Request<T>(method, string.Join("/", uriParts), contentFormatter?.Format(bodyParameters));
    }
}
