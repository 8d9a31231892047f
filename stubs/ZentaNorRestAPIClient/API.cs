// Small working replacement for the maker's REST client (not served by any registry): each call is
// one HTTP request with JSON to {schema}://{host}/v2/...; a failing status surfaces as WebException.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZentaNorRestAPIClient.Commands;

namespace ZentaNorRestAPIClient
{
    public enum Schema
    {
        http,
        https
    }

    public class API
    {
        private string accessToken;
        private readonly string baseUrl;
        private readonly string version;

        public API(string accessToken, string host, string version, Schema schema)
        {
            this.accessToken = accessToken;
            this.version = version;
            baseUrl = $"{schema}://{host}/v2/";
            document = new DocumentCommands(this);
            dlp = new DlpCommands(this);
            cabinet = new CabinetCommands(this);
        }

        public DocumentCommands document { get; }
        public DlpCommands dlp { get; }
        public CabinetCommands cabinet { get; }

        /// <summary>
        /// Asked once for a new access token when the service answers 401; the call is then sent
        /// again with that token.
        /// </summary>
        public Func<bool, string> ShowLoginForm { get; set; }

        internal async Task<byte[]> Send(string method, string path, byte[] body = null, string contentType = "application/json")
        {
            try
            {
                return await SendOnce(method, path, body, contentType);
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Unauthorized && ShowLoginForm != null)
            {
                var token = ShowLoginForm(true);
                if (string.IsNullOrEmpty(token))
                {
                    throw;
                }

                ex.Response.Dispose();
                accessToken = token;
                return await SendOnce(method, path, body, contentType);
            }
        }

        internal async Task<T> Send<T>(string method, string path, object model = null) =>
            JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(await Send(method, path,
                model == null ? null : Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(model)))));

        private async Task<byte[]> SendOnce(string method, string path, byte[] body, string contentType)
        {
            var request = WebRequest.CreateHttp(baseUrl + path);
            request.Method = method;
            request.UserAgent = "mileVio/" + version;
            request.Headers[HttpRequestHeader.Authorization] = "Bearer " + accessToken;
            if (body != null || method != "GET")
            {
                body = body ?? new byte[0];
                request.ContentType = contentType;
                using (var stream = await request.GetRequestStreamAsync())
                {
                    await stream.WriteAsync(body, 0, body.Length);
                }
            }

            using (var response = await request.GetResponseAsync())
            using (var stream = response.GetResponseStream())
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                return memory.ToArray();
            }
        }
    }
}
