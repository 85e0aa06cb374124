// Stand-in for ServiceRoute, which Mono lacks: it calls the service's [WebInvoke] methods as WCF would.
// The factory is not used; Mono leaves an unset status 0.
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Routing;

namespace System.ServiceModel.Activation
{
    public class ServiceRoute : Route, IRouteHandler, IHttpHandler
    {
        private readonly Type serviceType;

        /// <summary>
        /// The service host factory argument is ignored in this stub, whereas the real ServiceRoute
        /// uses it to create the host that serves the route.
        /// </summary>
        public ServiceRoute(string routePrefix, ServiceHostFactoryBase serviceHostFactory, Type serviceType)
            : base(routePrefix + "/{*rest}", null)
        {
            this.serviceType = serviceType;
            RouteHandler = this;
        }

        public bool IsReusable => true;

        public IHttpHandler GetHttpHandler(RequestContext requestContext) => this;

        public void ProcessRequest(HttpContext context)
        {
            string rest = Convert.ToString(context.Request.RequestContext.RouteData.Values["rest"]).Trim('/');
            foreach (MethodInfo method in serviceType.GetMethods())
            {
                WebInvokeAttribute invoke = method.GetCustomAttribute<WebInvokeAttribute>();
                if (invoke == null || invoke.Method != context.Request.HttpMethod ||
                    !string.Equals(invoke.UriTemplate.Split('?')[0].Trim('/'), rest, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    string key = Regex.Match(invoke.UriTemplate, @"(\w+)=\{" + parameters[i].Name + "}").Groups[1].Value;
                    // Query values are passed as raw strings in this stub, while WCF converts them
                    // to each parameter's declared type.
                    args[i] = parameters[i].ParameterType == typeof(Stream) ? context.Request.InputStream : (object)context.Request.QueryString[key];
                }

                OperationContext.Current = new OperationContext((IContextChannel)new Channel().GetTransparentProxy());
                object result = method.Invoke(Activator.CreateInstance(serviceType), args);
                OutgoingWebResponseContext response = WebOperationContext.Current.OutgoingResponse;
                context.Response.StatusCode = response.StatusCode == 0 ? 200 : (int)response.StatusCode;
                foreach (string name in response.Headers)
                {
                    context.Response.AppendHeader(name, response.Headers[name]);
                }

                context.Response.ContentType = "application/json";
                new DataContractJsonSerializer(method.ReturnType).WriteObject(context.Response.OutputStream, result);
                return;
            }

            context.Response.StatusCode = 404;
        }

        // The OperationContext's channel: it answers every call with nothing.
        private class Channel : RealProxy
        {
            public Channel() : base(typeof(IContextChannel))
            {
            }

            public override IMessage Invoke(IMessage msg) => new ReturnMessage(null, null, 0, null, (IMethodCallMessage)msg);
        }
    }
}
