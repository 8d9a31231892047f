// Small working replacement for Nancy (not served by any registry): the bootstrapper, its
// container, the JSON serializers and the engine that runs a request through the pipelines and
// the modules' routes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Nancy.Bootstrapper;
using Nancy.Serialization.JsonNet;
using Nancy.TinyIoc;
using Newtonsoft.Json;

namespace Nancy.TinyIoc
{
    public class TinyIoCContainer
    {
        private readonly Dictionary<Type, Type> registrations = new Dictionary<Type, Type>();

        public void Register<T>() where T : class => registrations[typeof(T)] = typeof(T);

        public bool CanResolve<T>() => registrations.ContainsKey(typeof(T));

        /// <summary>
        /// Only types passed to Register resolve here, and any other type throws
        /// KeyNotFoundException; TinyIoC also builds unregistered concrete classes. In the same
        /// way, CanResolve is false for unregistered types.
        /// </summary>
        public T Resolve<T>() where T : class => (T)Activator.CreateInstance(registrations[typeof(T)]);
    }
}

namespace Nancy.Serialization.JsonNet
{
    public class JsonNetSerializer
    {
        public void Serialize<TModel>(string contentType, TModel model, Stream outputStream)
        {
            using (var writer = new StreamWriter(new IO.UnclosableStreamWrapper(outputStream), new UTF8Encoding(false)))
            {
                JsonSerializer.CreateDefault().Serialize(writer, model);
            }
        }
    }

    public class JsonNetBodyDeserializer
    {
        public IDictionary<string, object> Deserialize(Stream body)
        {
            using (var reader = new StreamReader(body))
            {
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(reader.ReadToEnd()) ?? new Dictionary<string, object>();
            }
        }
    }
}

namespace Nancy
{
    public class DefaultNancyBootstrapper
    {
        private IPipelines applicationPipelines;
        private List<Type> requestStartups;
        private List<Type> modules;

        public TinyIoCContainer Container { get; private set; }

        public void Initialise()
        {
            Container = new TinyIoCContainer();
            ConfigureApplicationContainer(Container);
            applicationPipelines = new Pipelines();

            // Only assemblies that use Nancy can hold startups and modules.
            var nancy = typeof(NancyModule).Assembly.GetName().Name;
            var types = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == nancy)).SelectMany(LoadableTypes)
                .Where(Creatable).ToList();
            foreach (var startup in types.Where(typeof(IApplicationStartup).IsAssignableFrom))
            {
                ((IApplicationStartup)Activator.CreateInstance(startup)).Initialize(applicationPipelines);
            }

            ApplicationStartup(Container, applicationPipelines);
            requestStartups = types.Where(typeof(IRequestStartup).IsAssignableFrom).ToList();
            modules = types.Where(typeof(NancyModule).IsAssignableFrom).ToList();
        }

        protected virtual void ConfigureApplicationContainer(TinyIoCContainer container)
        {
        }

        protected virtual void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
        }

        /// <summary>
        /// Before-request items may answer first; otherwise the first module route that matches the
        /// method and the decoded path answers. An exception, also one from an awaited handler, goes
        /// to the error pipeline as it was thrown; where that pipeline gives no answer, or throws, 500 answers.
        /// </summary>
        public async Task<Response> HandleRequest(NancyContext context)
        {
            var pipelines = new Pipelines(applicationPipelines);
            foreach (var startup in requestStartups)
            {
                ((IRequestStartup)Activator.CreateInstance(startup)).Initialize(pipelines, context);
            }

            try
            {
                context.Response = pipelines.BeforeRequest.Invoke(context) ?? await Route(context);
                pipelines.AfterRequest.Invoke(context);
            }
            catch (Exception ex)
            {
                Response answer = null;
                try
                {
                    answer = pipelines.OnError.Invoke(context, ex);
                }
                catch (Exception)
                {
                    // An error pipeline that throws too leaves the request to the 500 below.
                }

                context.Response = answer ?? new Response { StatusCode = HttpStatusCode.InternalServerError };
            }

            return context.Response;
        }

        private async Task<Response> Route(NancyContext context)
        {
            // The first route that matches, in module and registration order, answers here; Nancy
            // instead scores all matching routes and takes the most specific one.
            var segments = HttpUtility.UrlDecode(context.Request.Url.Path).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            foreach (var moduleType in modules)
            {
                // Modules are made through their parameterless constructor here, so no
                // dependencies are injected; Nancy resolves modules through its container.
                var module = (NancyModule)Activator.CreateInstance(moduleType);
                module.Context = context;
                foreach (var route in module.Routes.Where(r => r.Method == context.Request.Method))
                {
                    var args = route.Match(segments);
                    if (args == null)
                    {
                        continue;
                    }

                    // A JSON body also fills Form here when the deserializer is registered;
                    // Nancy's Request.Form holds only form-encoded fields, and a JSON body is read
                    // through model binding.
                    context.Request.Form = ReadForm(context.Request);
                    object result = route.Action(args);
                    if (result is Task task)
                    {
                        await task;
                        result = task.GetType().GetProperty("Result")?.GetValue(task);
                    }

                    return result as Response ?? new Response
                    {
                        ContentType = "application/json",
                        Contents = stream => Container.Resolve<JsonNetSerializer>().Serialize("application/json", result, stream)
                    };
                }
            }

            return new Response { StatusCode = HttpStatusCode.NotFound };
        }

        /// <summary>A form-urlencoded body, or a JSON one through the registered deserializer.</summary>
        private DynamicDictionary ReadForm(Request request)
        {
            var form = new DynamicDictionary();
            var type = request.Headers["Content-Type"].FirstOrDefault() ?? string.Empty;
            if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                var fields = HttpUtility.ParseQueryString(new StreamReader(request.Body).ReadToEnd());
                foreach (string name in fields)
                {
                    form[name] = fields[name];
                }
            }
            else if (type.StartsWith("application/json", StringComparison.OrdinalIgnoreCase) && Container.CanResolve<JsonNetBodyDeserializer>())
            {
                foreach (var field in Container.Resolve<JsonNetBodyDeserializer>().Deserialize(request.Body))
                {
                    form[field.Key] = field.Value;
                }
            }

            return form;
        }

        /// <summary>A class that can be made without arguments; one whose dependencies can't load is passed over.</summary>
        private static bool Creatable(Type type)
        {
            try
            {
                return type.IsClass && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null;
            }
            catch (TypeLoadException)
            {
                return false;
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }

    public abstract class NancyModule
    {
        internal readonly List<RouteEntry> Routes = new List<RouteEntry>();

        public NancyContext Context { get; set; }

        public Request Request => Context.Request;

        protected void Get(string path, Func<dynamic, object> action) => Routes.Add(new RouteEntry("GET", path, action));

        protected void Post(string path, Func<dynamic, object> action) => Routes.Add(new RouteEntry("POST", path, action));

        protected void Delete(string path, Func<dynamic, object> action) => Routes.Add(new RouteEntry("DELETE", path, action));
    }

    /// <summary>A path such as /document/{doc}/{num?}: captures by name, optional ones at the end.</summary>
    internal class RouteEntry
    {
        private readonly string[] pattern;

        public RouteEntry(string method, string path, Func<dynamic, object> action)
        {
            Method = method;
            Action = action;
            pattern = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string Method { get; }
        public Func<dynamic, object> Action { get; }

        public DynamicDictionary Match(string[] segments)
        {
            if (segments.Length > pattern.Length || pattern.Skip(segments.Length).Any(p => !p.EndsWith("?}")))
            {
                return null;
            }

            var args = new DynamicDictionary();
            for (var i = 0; i < segments.Length; i++)
            {
                if (pattern[i].StartsWith("{"))
                {
                    args[pattern[i].Trim('{', '}', '?')] = segments[i];
                }
                else if (!string.Equals(pattern[i], segments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
            }

            return args;
        }
    }
}
