/*
 * Sets up the Nancy host: registers the Json.NET body deserializer and serializer in the TinyIoC
 * container, then calls EnableCORS on the request pipelines at application startup.
 */
using Nancy;
using Nancy.Serialization.JsonNet;
using Nancy.TinyIoc;

namespace callaTix {
  public class Bootstrapper : DefaultNancyBootstrapper {
    protected override void ConfigureApplicationContainer(TinyIoCContainer container) {
      base.ConfigureApplicationContainer(container);

      container.Register<JsonNetBodyDeserializer>();
      container.Register<JsonNetSerializer>();
    }

    protected override void ApplicationStartup(TinyIoCContainer container, Nancy.Bootstrapper.IPipelines pipelines) {
      base.ApplicationStartup(container, pipelines);
      pipelines.EnableCORS();
    }
  }
}
