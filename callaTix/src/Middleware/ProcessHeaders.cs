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
                IEnumerable<string> headers = ctx.Request.Headers.Keys;

                string eId = ctx.Request.Headers["eId"].FirstOrDefault();
                ctx.Items["eId"] = eId;

                string browserAgent = ctx.Request.Headers["browser-Agent"].FirstOrDefault();
                ctx.Items["browser-Agent"] = browserAgent;

                ctx.Request.Url.Path = HttpUtility.UrlEncode(ctx.Request.Url.Path);

                if (ctx.Request.Method.Equals("OPTIONS"))
                {
                    return null;
                }

                if (ctx.Request.Path.Contains("renvidexext"))
                {
                    ctx.Items["Access-Token"] = "Fake_Access_Token";

                    var apiHost_ = ctx.Request.Headers["Api-Host"].FirstOrDefault();
                    if (!String.IsNullOrWhiteSpace(apiHost_))
                    {
                        var url = new Url(apiHost_);
                        ctx.Items["Api-Host"] = url.HostName;
                        ctx.Items["Api-Host-Schema"] = url.IsSecure ? Schema.https : Schema.http;
                    }
                    return null;
                }
                else if (headers.Contains("User", StringComparer.OrdinalIgnoreCase) &&
                    headers.Contains("Api-Host", StringComparer.OrdinalIgnoreCase) &&
                    headers.Contains("Access-Token", StringComparer.OrdinalIgnoreCase))
                {
                    var user = ctx.Request.Headers["User"].FirstOrDefault();
                    if (String.IsNullOrWhiteSpace(user))
                    {
                        return new Response { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Invalid User header" };
                    }
                    var apiHost = ctx.Request.Headers["Api-Host"].FirstOrDefault();
                    if (String.IsNullOrWhiteSpace(apiHost))
                    {
                        return new Response { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Invalid Api-Host header" };
                    }
                    var token = ctx.Request.Headers["Access-Token"].FirstOrDefault();
                    if (String.IsNullOrWhiteSpace(token))
                    {
                        return new Response { StatusCode = HttpStatusCode.BadRequest, ReasonPhrase = "Invalid Access-Token header" };
                    }

                    var url = new Url(apiHost);
                    ctx.Items["Api-Host"] = url.HostName;
                    ctx.Items["Api-Host-Schema"] = url.IsSecure ? Schema.https : Schema.http;
                    ctx.Items["Access-Token"] = token;
                    ctx.Items["LocalDocumentList"] = LocalDocumentList.GetLocalDocumentList(url.HostName, user);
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
