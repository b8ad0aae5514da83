// Stand-in of the application server: hosts the KNmPemovWCF service of the library's contract
// (IKNmPemovWCF) over net.tcp, so that KNmPemov has a server to call. It is not the real server.
using System;
using System.ServiceModel;
using System.Threading;
using KNmPemovBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static ServiceHost CrearHost(int puerto)
        {
            ServiceHost host = new ServiceHost(typeof(ServicioKNmPemov));
            host.AddServiceEndpoint(typeof(IKNmPemovWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KNmPemovWCF");
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = CrearHost(args.Length > 0 ? int.Parse(args[0]) : 8523);
            host.Open();
            Console.WriteLine("Servidor de aplicaciones (stand-in) escuchando en " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
