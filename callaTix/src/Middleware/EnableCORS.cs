using System.Linq;
using Nancy;
using Nancy.Bootstrapper;

namespace callaTix
{
    public static class CorsExtensions
    {
        /// <summary>
        /// Answers the browser's preflight, and lets the calling page's origin read each answer and
        /// send the headers that ProcessHeaders reads.
        /// </summary>
        public static void EnableCORS(this IPipelines pipelines)
        {
            pipelines.BeforeRequest.AddItemToEndOfPipeline(ctx => ctx.Request.Method == "OPTIONS" ? new Response() : null);
            pipelines.AfterRequest.AddItemToEndOfPipeline(ctx =>
            {
                ctx.Response.Headers["Access-Control-Allow-Origin"] = ctx.Request.Headers["Origin"].FirstOrDefault() ?? "*";
                ctx.Response.Headers["Access-Control-Allow-Methods"] = "GET, POST, DELETE, OPTIONS";
                ctx.Response.Headers["Access-Control-Allow-Headers"] = string.Join(", ", Constants.USER, Constants.ACCESS_TOKEN,
                    Constants.API_HOST, Constants.E_ID, Constants.BROWSER_AGENT, "Content-Type");
            });
        }
    }
}
