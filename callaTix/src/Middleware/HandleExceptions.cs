/*
 * Turns unhandled exceptions into JSON error responses from a hook in Nancy's OnError pipeline.
 * The exception type picks the status: ArgumentException gives 400, a WebException with an HTTP
 * response gives the upstream status with the upstream body embedded, AccessViolationException
 * 406, SessionLockedByLocalUser 423, RenviDexNotinstalledException 412, InvalidRenviDexUser 426,
 * and anything else 500 with the stack trace. The checks run in order and the first match returns,
 * so a type deriving from one checked earlier takes the earlier branch. Every reply copies the
 * request's Origin into Access-Control-Allow-Origin, and each body is written lazily by its
 * Contents delegate.
 */
using Nancy;
using Nancy.Bootstrapper;
using Nancy.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using callaTix.Exceptions;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Net;
namespace callaTix.Middleware
{
    public class HandleExceptions : IApplicationStartup
    {
        public void Initialize(IPipelines pipelines)
        {
            // Added at the start of OnError so it runs ahead of handlers already registered. Every
            // branch below returns a non-null Response.
            pipelines.OnError.AddItemToStartOfPipeline((ctx, ex) =>
            {
                // FirstOrDefault yields null when the request has no Origin header, and that value
                // is still copied into Access-Control-Allow-Origin on every response.
                string origin = ctx.Request.Headers["Origin"].FirstOrDefault();
                if (ex is ArgumentException)
                {
                    // The reason phrase carries the version text from
                    // Delegates.MileVioVersionInfo, as it does in every branch except the
                    // RenviDex-not-installed one.
                    var response = new Response()
                    {
                        StatusCode = Nancy.HttpStatusCode.BadRequest,
                        ReasonPhrase = Delegates.MileVioVersionInfo(),
                        Contents = stream =>
                        {
                            var serializer = JsonSerializer.CreateDefault();

                            // UnclosableStreamWrapper lets the using block dispose the writers,
                            // which flushes the JSON, without closing Nancy's output stream.
                            using (var tw = new JsonTextWriter(new StreamWriter(new UnclosableStreamWrapper(stream))))
                            {
                                // The body is {status, message, hresult} built from the exception.
                                // The same shape is used by the other typed branches with their
                                // own status.
                                serializer.Serialize(tw, new {
                                    status = Nancy.HttpStatusCode.BadRequest,
                                    message = ex.Message,
                                    hresult = ex.HResult
                                });
                                // This runs only when Nancy writes the body, not when the response
                                // is built. The log after construction records the Response
                                // object, so each failure is logged twice.
                                Log.Error(ex, "Last call failed with ArgumentException.");
                            }

                        },
                        ContentType = "application/json"
                    };
                    Serilog.Log.Error("Last call failed with ArgumentException: {response}", response);
                    // Set through the indexer after construction; the WebException and fallback
                    // branches add the same header in their initializers instead.
                    response.Headers["Access-Control-Allow-Origin"] = origin;
                    return response;
                }
                // A WebException without an HTTP answer (a timeout, a refused connection) is answered below as any other.
                if (ex is WebException && ((WebException)ex).Response is HttpWebResponse)
                {
                    // The guard above ensures Response is an HttpWebResponse, so these casts are
                    // not null.
                    var webEx = ex as WebException;
                    var status = (webEx.Response as HttpWebResponse).StatusCode;
                    // The upstream body is read and parsed here, before the response is returned,
                    // because this using block disposes the upstream stream before Nancy invokes
                    // Contents.
                    using (var stream = webEx.Response.GetResponseStream())
                    using (var reader = new StreamReader(stream))
                    {
                        string text = "";
                        try
                        {
                            text = reader.ReadToEnd();
                        }
                        catch
                        {
                            // A failed read still produces a reply, with this placeholder as the
                            // upstream text.
                            text = "An error occurred";
                        }
                        JObject jObj = null;
                        try
                        {
                            jObj = JObject.Parse(text);
                        }
                        catch
                        {
                            // A non-JSON upstream body is wrapped as an object. For example, the
                            // text Not found becomes {"message":"Not found"}, so response is
                            // always a JSON object.
                            jObj = JObject.Parse(JsonConvert.SerializeObject(new
                            {
                                message = text
                            }));
                        }
                        return new Response()
                        {
                            StatusCode = (Nancy.HttpStatusCode)status,
                            ReasonPhrase = Delegates.MileVioVersionInfo(),
                            Contents = responseStream => {
                                var serializer = JsonSerializer.CreateDefault();
                                using (var tw = new JsonTextWriter(new StreamWriter(new UnclosableStreamWrapper(responseStream))))
                                {
                                    // Unlike the other branches, the body nests the parsed
                                    // upstream reply under response, next to the exception's own
                                    // message and hresult.
                                    serializer.Serialize(tw, new
                                    {
                                        status,
                                        hresult = ex.HResult,
                                        message = ex.Message,
                                        response = jObj
                                    });
                                    Log.Error("Last call failed with WebException {StatusCode}, {HResult}, {Message}", Nancy.HttpStatusCode.InternalServerError, ex.HResult, ex.Message);
                                }
                            },
                            ContentType = "application/json",
                            Headers = { { "Access-Control-Allow-Origin", origin } }
                        };
                    }
                }
                // Mapped to 406 Not Acceptable.
                if (ex is AccessViolationException)
                {
                    var response = new Response()
                    {
                        StatusCode = Nancy.HttpStatusCode.NotAcceptable,
                        ReasonPhrase = Delegates.MileVioVersionInfo(),
                        Contents = stream => {
                            var serializer = JsonSerializer.CreateDefault();

                            using (var tw = new JsonTextWriter(new StreamWriter(new UnclosableStreamWrapper(stream))))
                            {
                                serializer.Serialize(tw, new
                                {
                                    status = Nancy.HttpStatusCode.NotAcceptable,
                                    message = ex.Message,
                                    hresult = ex.HResult
                                });
                                Log.Error(ex, "Last call failed with AccessViolationException.");
                            }
                        },
                        ContentType = "application/json"
                    };
                    Serilog.Log.Error("Last call failed with AccessViolationException: {response}", response);
                    response.Headers["Access-Control-Allow-Origin"] = origin;
                    return response;
                }
                // Mapped to 423 Locked.
                if (ex is SessionLockedByLocalUser)
                {
                    var response = new Response()
                    {
                        StatusCode = Nancy.HttpStatusCode.Locked,
                        ReasonPhrase = Delegates.MileVioVersionInfo(),
                        Contents = stream =>
                        {
                            var serializer = JsonSerializer.CreateDefault();

                            using (var tw = new JsonTextWriter(new StreamWriter(new UnclosableStreamWrapper(stream))))
                            {
                                serializer.Serialize(tw, new
                                {
                                    status = Nancy.HttpStatusCode.Locked,
                                    message = ex.Message,
                                    hresult = ex.HResult
                                });
                                Log.Error(ex, "Last call failed with SessionLockedByLocalUser.");
                            }

                        },
                        ContentType = "application/json"
                    };
                    Serilog.Log.Error("Last call failed with SessionLockedByLocalUser: {response}", response);
                    response.Headers["Access-Control-Allow-Origin"] = origin;
                    return response;
                }
                if (ex is RenviDexNotinstalledException)
                {
                    var response = new Response()
                    {
                        StatusCode = Nancy.HttpStatusCode.PreconditionFailed,
                        ReasonPhrase = ((RenviDexNotinstalledException)ex).AskLater.ToString(),
                        Contents = stream => {
                            var serializer = JsonSerializer.CreateDefault();

                            using (var tw = new JsonTextWriter(new StreamWriter(new UnclosableStreamWrapper(stream))))
                            {
                                serializer.Serialize(tw, new
                                {
                                    status = Nancy.HttpStatusCode.PreconditionFailed,
                                    message = ex.Message,
                                    hresult = ex.HResult
                                });
                                Log.Error(ex, "Last call failed with RenviDexNotinstalledException.");
                            }
                        },
                        ContentType = "application/json"
                    };
                    Serilog.Log.Error("Last call failed with RenviDexNotinstalledException: {response}", response);
                    response.Headers["Access-Control-Allow-Origin"] = origin;
                    return response;
                }
                // Mapped to 426 Upgrade Required.
                if (ex is InvalidRenviDexUser)
                {
                    var response = new Response()
                    {
                        StatusCode = Nancy.HttpStatusCode.UpgradeRequired,
                        ReasonPhrase = Delegates.MileVioVersionInfo(),
                        Contents = stream =>
                        {
                            var serializer = JsonSerializer.CreateDefault();

                            using (var tw = new JsonTextWriter(new StreamWriter(new UnclosableStreamWrapper(stream))))
                            {
                                serializer.Serialize(tw, new
                                {
                                    status = Nancy.HttpStatusCode.UpgradeRequired,
                                    message = ex.Message,
                                    hresult = ex.HResult
                                });
                                Log.Error(ex, "Last call failed with RenviDexNotinstalledException.");
                            }
                        },
                        ContentType = "application/json"
                    };
                    Serilog.Log.Error("Last call failed with InvalidRenviDexUser: {response}", response);
                    response.Headers["Access-Control-Allow-Origin"] = origin;
                    return response;
                }

                // Fallback for every other exception, including a WebException with no HTTP
                // response. It answers 500 and adds stack_trace to the body.
                return new Response()
                {
                    StatusCode = Nancy.HttpStatusCode.InternalServerError,
                    ReasonPhrase = Delegates.MileVioVersionInfo(),
                    Contents = stream =>
                    {
                        var serializer = JsonSerializer.CreateDefault();
                        using (var tw = new JsonTextWriter(new StreamWriter(new UnclosableStreamWrapper(stream))))
                        {
                            serializer.Serialize(tw, new
                            {
                                status = Nancy.HttpStatusCode.InternalServerError,
                                message = ex.Message,
                                hresult = ex.HResult,
                                stack_trace = ex.StackTrace
                            });
                            Log.Error("Last call failed with Other Exception {StatusCode}, {HResult}, {Message}", Nancy.HttpStatusCode.BadRequest, ex.HResult, ex.Message);
                        }
                    },
                    ContentType = "application/json",
                    Headers = { { "Access-Control-Allow-Origin", origin } }
                };
            });
        }
    }
}
