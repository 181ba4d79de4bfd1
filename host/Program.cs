using System;
using System.ServiceModel.Web;
using System.Threading;

namespace WebApplication1.Host
{
    /// <summary>
    /// The start: Mono can't serve Service1.svc, so this does IIS's part and no more, hosting
    /// Service1 at the url given as the first argument until the process is killed.
    /// </summary>
    public class Program
    {
        public static WebServiceHost Start(string url)
        {
            WebServiceHost host = new WebServiceHost(typeof(Service1), new Uri(url));
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/Service1.svc";
            Start(url);
            Console.WriteLine("Service1 is up at " + url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
