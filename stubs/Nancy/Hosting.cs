// Small working replacement for Nancy's self-host (not served by any registry), on the BCL's
// HttpListener.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Nancy.Hosting.Self
{
    public class NancyHost : IDisposable
    {
        private readonly DefaultNancyBootstrapper bootstrapper;
        private readonly HttpListener listener = new HttpListener();

        public NancyHost(DefaultNancyBootstrapper bootstrapper, params Uri[] baseUris)
        {
            this.bootstrapper = bootstrapper;
            foreach (var uri in baseUris)
            {
                listener.Prefixes.Add(uri.ToString());
            }
        }

        public void Start()
        {
            // The bootstrapper is initialised here, in Start; Nancy's NancyHost initialises it in
            // its constructor.
            bootstrapper.Initialise();
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop() => listener.Stop();

        public void Dispose() => listener.Close();

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private async Task Answer(HttpListenerContext listenerContext)
        {
            var incoming = listenerContext.Request;
            var headers = incoming.Headers.AllKeys.ToDictionary(k => k, k => (IEnumerable<string>)incoming.Headers.GetValues(k));
            // The path stays as the client sent it, still percent-encoded.
            var url = new Url(incoming.Url.ToString()) { Path = incoming.RawUrl.Split('?')[0] };
            var context = new NancyContext { Request = new Request(incoming.HttpMethod, url, new RequestHeaders(headers), incoming.InputStream) };

            var response = await bootstrapper.HandleRequest(context);
            var outgoing = listenerContext.Response;
            outgoing.StatusCode = (int)response.StatusCode;
            if (!string.IsNullOrEmpty(response.ReasonPhrase))
            {
                outgoing.StatusDescription = response.ReasonPhrase;
            }

            outgoing.ContentType = response.ContentType;
            foreach (var header in response.Headers.Where(h => h.Value != null))
            {
                outgoing.Headers[header.Key] = header.Value;
            }

            try
            {
                response.Contents(outgoing.OutputStream);
            }
            finally
            {
                outgoing.Close();
            }
        }
    }
}
