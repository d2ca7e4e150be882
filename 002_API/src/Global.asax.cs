using System;
using System.Reflection;
using System.Web.Hosting;
using System.Web.Http;

namespace API
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            HostParaTarefasEmSegundoPlano();
        }

        /// <summary>
        /// Mono's System.Web runs HostingEnvironment.QueueBackgroundWorkItem only under an
        /// application host object that fastcgi-mono-server4 does not create (without it the call
        /// throws InvalidOperationException): the application makes its own. Under IIS the field
        /// does not exist and nothing is done.
        /// </summary>
        private static void HostParaTarefasEmSegundoPlano()
        {
            FieldInfo host = typeof(HostingEnvironment).GetField("Host", BindingFlags.NonPublic | BindingFlags.Static);
            Type tipo = typeof(HostingEnvironment).Assembly.GetType("System.Web.Hosting.BareApplicationHost");
            if (host == null || tipo == null || host.GetValue(null) != null)
                return;
            object criado = Activator.CreateInstance(tipo, true);
            tipo.GetField("Manager", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(criado, ApplicationManager.GetApplicationManager());
            tipo.GetField("AppID", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(criado, HostingEnvironment.ApplicationID);
        }
    }
}
