using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using ZentaNor.Login.Contracts.Enums;
using ZentaNor.Login.Contracts.Interfaces;
using ZentaNor.Login.Contracts.Interfaces.ContentFormatters;
using ZentaNor.Login.Contracts.Interfaces.Request;
using ZentaNor.Login.Contracts.Interfaces.RequestParameters;
using ZentaNor.Login.Contracts.Models;

namespace ZentaNor.Login.Infrastructure.RequestParameters
{
    public class RequestParameter<T> : IRequestParameter<T>
    {
        public RequestParameter(string name, T value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public T Value { get; protected set; }
        public virtual string FormattedValue => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    /// <summary>The token to revoke (RFC 7009).</summary>
    public class TokenParameter : RequestParameter<string>
    {
        public TokenParameter() : base("token", null)
        {
        }

        public IRequestParameter<string> SetValue(string token)
        {
            Value = token;
            return this;
        }
    }

    /// <summary>Which kind of token is revoked, as access_token or refresh_token (RFC 7009).</summary>
    public class TokenTypeHintParameter : RequestParameter<TokenTypeHint>
    {
        public TokenTypeHintParameter() : base("token_type_hint", TokenTypeHint.AccessToken)
        {
        }

        public override string FormattedValue => Value == TokenTypeHint.RefreshToken ? "refresh_token" : "access_token";

        public IRequestParameter<TokenTypeHint> SetValue(TokenTypeHint hint)
        {
            Value = hint;
            return this;
        }
    }
}

namespace ZentaNor.Login.Infrastructure.ContentFormatters
{
    public class FormUrlEncodedFormatter : IContentFormatter
    {
        public HttpContent Format(IEnumerable<IRequestParameter> parameters) =>
            new FormUrlEncodedContent(parameters.Select(p => new KeyValuePair<string, string>(p.Name, p.FormattedValue)));
    }

    public class ContentFormattersFactory : IContentFormattersFactory
    {
        private readonly IContentFormatter[] formatters = { new FormUrlEncodedFormatter() };

        public T GetSpecific<T>() where T : IContentFormatter => formatters.OfType<T>().First();
    }
}

namespace ZentaNor.Login.Infrastructure.Request
{
    public class RequestBuilderFactory : IRequestBuilderFactory
    {
        public IRequestBuilder Get() => new RequestBuilder();
    }

    /// <summary>Builds {version}/{controller}/{parts} with a body made by the content formatter.</summary>
    public class RequestBuilder : IRequestBuilder
    {
        private readonly List<string> uriParts = new List<string>();
        private readonly List<IRequestParameter> bodyParameters = new List<IRequestParameter>();
        private HttpMethod method = HttpMethod.Get;
        private IContentFormatter contentFormatter;

        public IRequestBuilder SetInitialData(IControllerMetadata metadata)
        {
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

        public IRequest<T> Build<T>() => new Request<T>(method, string.Join("/", uriParts), contentFormatter?.Format(bodyParameters));
    }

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
            using (client)
            using (var response = client.SendAsync(new HttpRequestMessage(method, relativeUri) { Content = content }).GetAwaiter().GetResult())
            {
                var body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                return response.IsSuccessStatusCode
                    ? new OperationResult<T> { Status = OperationStatus.Success, Result = JsonConvert.DeserializeObject<T>(body) }
                    : new OperationResult<T> { Status = OperationStatus.Failure, StatusMessage = $"{(int)response.StatusCode} {response.ReasonPhrase}: {body}" };
            }
        }
    }
}
