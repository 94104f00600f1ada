// Stand-in application server's program: AppServer.exe PORT PROVIDER... listens until it is killed.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace AppServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            ServiceHost locHost = ServicioBridge.Abrir(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("Servidor de prueba escuchando en " + locHost.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
