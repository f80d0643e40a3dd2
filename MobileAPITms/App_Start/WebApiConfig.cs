using System.Web.Http;

namespace MobileAPITms
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // The controller's routes are its [Route] attributes.
            config.MapHttpAttributeRoutes();
        }
    }
}
