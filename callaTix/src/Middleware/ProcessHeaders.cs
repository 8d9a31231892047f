/*
 * Checks and unpacks request headers in a BeforeRequest hook placed at the start of Nancy's
 * pipeline for each request. The eId and browser-agent headers are copied into ctx.Items and the
 * path is URL-encoded. After that, OPTIONS requests pass straight through, and paths containing
 * renvidexext get a fixed access token and an optional API host. Every other request must carry
 * the USER, API_HOST and ACCESS_TOKEN headers. Returning null lets the request go on to its route,
 * while returning a Response ends it with 400. Route code reads the host name, schema, token and
 * the LocalDocumentList for the host and user from ctx.Items.
 */
using Nancy;
using Nancy.Bootstrapper;
using ZentaNorRestAPIClient;
using callaTix.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
namespace callaTix.Middleware
{
    public class ProcessHeaders : IRequestStartup
    {
        public void Initialize(IPipelines pipelines, NancyContext context)
        {
            pipelines.BeforeRequest.AddItemToStartOfPipeline(ctx =>
            {
                // The key list is used only for the case-insensitive presence checks below.
                IEnumerable<string> headers = ctx.Request.Headers.Keys;

                // Stored even when null, and before the OPTIONS check, so every request, preflight
                // included, has these Items entries.
                string eId = ctx.Request.Headers[Constants.E_ID].FirstOrDefault();
                ctx.Items[Constants.E_ID] = eId;

                string browserAgent = ctx.Request.Headers[Constants.BROWSER_AGENT].FirstOrDefault();
                ctx.Items[Constants.BROWSER_AGENT] = browserAgent;

                // HttpUtility.UrlEncode also encodes slashes, so a path of /a/b becomes %2fa%2fb.
                ctx.Request.Url.Path = HttpUtility.UrlEncode(ctx.Request.Url.Path);

                // A preflight request skips all header validation.
                if (ctx.Request.Method.Equals("OPTIONS"))
                {
                    return null;
                }

                // A case-sensitive substring match anywhere in the path. These requests need no
                // user header and get no local document list.
                if (ctx.Request.Path.Contains("renvidexext"))
                {
                    ctx.Items[Constants.ACCESS_TOKEN] = Constants.FAKE_ACCESS_TOKEN_FOR_EXTENSION;

                    var apiHost = ctx.Request.Headers[Constants.API_HOST].FirstOrDefault();
                    if (!String.IsNullOrWhiteSpace(apiHost))
                    {
                        // The host header is parsed as a URL, so its host name is kept and the
                        // schema follows IsSecure: https when the URL is secure, otherwise http.
                        var url = new Url(apiHost);
                        ctx.Items[Constants.API_HOST] = url.HostName;
                        ctx.Items[Constants.API_HOST_SCHEMA] = url.IsSecure ? Schema.https : Schema.http;
                    }
                    return null;
                }
                else if (headers.Contains(Constants.USER, StringComparer.OrdinalIgnoreCase) &&
                    headers.Contains(Constants.API_HOST, StringComparer.OrdinalIgnoreCase) &&
                    headers.Contains(Constants.ACCESS_TOKEN, StringComparer.OrdinalIgnoreCase))
                {
                    var user = ctx.Request.Headers[Constants.USER].FirstOrDefault();
                    if (String.IsNullOrWhiteSpace(user))
                    {
                        return new Response { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Invalid User header" };
                    }
                    var apiHost = ctx.Request.Headers[Constants.API_HOST].FirstOrDefault();
                    if (String.IsNullOrWhiteSpace(apiHost))
                    {
                        return new Response { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Invalid Api-Host header" };
                    }
                    var token = ctx.Request.Headers[Constants.ACCESS_TOKEN].FirstOrDefault();
                    if (String.IsNullOrWhiteSpace(token))
                    {
                        return new Response { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Invalid Access-Token header" };
                    }

                    var url = new Url(apiHost);
                    ctx.Items[Constants.API_HOST] = url.HostName;
                    ctx.Items[Constants.API_HOST_SCHEMA] = url.IsSecure ? Schema.https : Schema.http;
                    ctx.Items[Constants.ACCESS_TOKEN] = token;
                    // Returns the shared list for this host and user, creating it on first use.
                    // Creation throws ArgumentException for a host outside the accepted domains.
                    ctx.Items[Constants.LOCAL_DOCUMENT_LIST] = LocalDocumentList.GetLocalDocumentList(url.HostName, user);
                    return null;
                }
                else
                {
                    return new Response { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Missing required headers" };
                }
            });
        }
    }
}
