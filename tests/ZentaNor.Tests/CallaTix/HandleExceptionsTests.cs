/*
 * Checks that the HandleExceptions error hook turns each exception kind into a JSON error
 * response. Each Kinds row drives one run: the hook is registered on a fresh Pipelines and invoked
 * with a GET request that carries an Origin header. The written body is then parsed, and its
 * message and hresult are compared with the thrown exception, alongside the status, reason phrase,
 * content type and CORS header.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using callaTix.Exceptions;
using callaTix.Middleware;
using Nancy;
using Nancy.Bootstrapper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ZentaNor.Tests.CallaTix
{
    [Collection("callaTix")]
    public class HandleExceptionsTests
    {
        public HandleExceptionsTests(CallaTixHost host)
        {
        }

        /// <summary>
        /// Each row holds an exception, its expected status and its expected reason phrase. The
        /// RenviDexNotinstalledException row, built with true, expects the phrase "True" where the
        /// others expect "1.2.3". Both InvalidOperationException and WebException fall to 500.
        /// </summary>
        public static IEnumerable<object[]> Kinds => new[]
        {
            new object[] { new ArgumentException("bad"), HttpStatusCode.BadRequest, "1.2.3" },
            new object[] { new AccessViolationException("bad"), HttpStatusCode.NotAcceptable, "1.2.3" },
            new object[] { new SessionLockedByLocalUser("bad"), HttpStatusCode.Locked, "1.2.3" },
            new object[] { new RenviDexNotinstalledException(true), HttpStatusCode.PreconditionFailed, "True" },
            new object[] { new InvalidRenviDexUser("bad"), HttpStatusCode.UpgradeRequired, "1.2.3" },
            new object[] { new InvalidOperationException("bad"), HttpStatusCode.InternalServerError, "1.2.3" },
            new object[] { new System.Net.WebException("unreached"), HttpStatusCode.InternalServerError, "1.2.3" }
        };

        [Theory]
        [MemberData(nameof(Kinds))]
        public void EachExceptionKind_GivesItsStatusAndAJsonBody(Exception exception, HttpStatusCode status, string reason)
        {
            var pipelines = new Pipelines();
            new HandleExceptions().Initialize(pipelines);
            var headers = new Dictionary<string, IEnumerable<string>> { ["Origin"] = new[] { "https://app.zentanor.com" } };
            var context = new NancyContext { Request = new Request("GET", new Url("http://localhost/"), new RequestHeaders(headers)) };

            var response = pipelines.OnError.Invoke(context, exception);
            var body = new MemoryStream();
            // Contents is a writer delegate, so the body exists only after it has been run against
            // a stream.
            response.Contents(body);
            var json = JObject.Parse(Encoding.UTF8.GetString(body.ToArray()));

            Assert.Equal(status, response.StatusCode);
            Assert.Equal(reason, response.ReasonPhrase);
            Assert.Equal("application/json", response.ContentType);
            Assert.Equal("https://app.zentanor.com", response.Headers["Access-Control-Allow-Origin"]);
            Assert.Equal(exception.Message, (string)json["message"]);
            Assert.Equal(exception.HResult, (int)json["hresult"]);
        }
    }
}
