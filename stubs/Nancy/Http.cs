// Small working replacement for Nancy (not served by any registry): the request, response and
// context types that callaTix's module and middleware use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Nancy
{
    public enum HttpStatusCode
    {
        OK = 200,
        BadRequest = 400,
        NotFound = 404,
        NotAcceptable = 406,
        PreconditionFailed = 412,
        Locked = 423,
        UpgradeRequired = 426,
        InternalServerError = 500
    }

    public class NancyContext
    {
        public IDictionary<string, object> Items { get; set; } = new Dictionary<string, object>();
        public Request Request { get; set; }
        public Response Response { get; set; }
    }

    public class Request
    {
        public Request(string method, Url url, RequestHeaders headers, Stream body = null)
        {
            Method = method;
            Url = url;
            Headers = headers;
            Body = body ?? new MemoryStream();
        }

        public string Method { get; }
        public Url Url { get; }
        public string Path => Url.Path;
        public RequestHeaders Headers { get; }
        public Stream Body { get; }
        public dynamic Form { get; set; } = new DynamicDictionary();
    }

    public class RequestHeaders
    {
        private readonly IDictionary<string, IEnumerable<string>> headers;

        public RequestHeaders(IDictionary<string, IEnumerable<string>> headers)
        {
            this.headers = headers;
        }

        /// <summary>The names as the client sent them.</summary>
        public IEnumerable<string> Keys => headers.Keys;

        /// <summary>Looked up without regard to case; a missing header gives no values.</summary>
        public IEnumerable<string> this[string name] =>
            headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase))
                .SelectMany(h => h.Value).ToList();
    }

    public class Url
    {
        public Url(string url)
        {
            var uri = new Uri(url);
            Scheme = uri.Scheme;
            HostName = uri.Host;
            Path = uri.AbsolutePath;
        }

        public string Scheme { get; set; }
        public string HostName { get; set; }
        public string Path { get; set; }
        public bool IsSecure => string.Equals(Scheme, "https", StringComparison.OrdinalIgnoreCase);
    }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ReasonPhrase { get; set; }
        public string ContentType { get; set; } = "text/html";
        public Action<Stream> Contents { get; set; } = stream => { };
        public IDictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();
    }
}
