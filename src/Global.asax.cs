/*
 * At startup, maps the MapShare route to the Share service through a web service host factory, so
 * its operations answer under that path.
 */
using System;
using System.Web.Routing;

namespace VisionZeroRest
{
    public class Global : System.Web.HttpApplication
    {
        void Application_Start(object sender, EventArgs e)
        {
            RegisterRoutes();
        }

        private void RegisterRoutes()
        {
            RouteTable.Routes.Add(new System.ServiceModel.Activation.ServiceRoute("MapShare",
                                  new System.ServiceModel.Activation.WebServiceHostFactory(), typeof(Share)));
        }
    }
}
