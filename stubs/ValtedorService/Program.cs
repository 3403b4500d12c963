// Stand-in for the product's filter service: a console program that runs FilterService on its
// pipes and the stand-in update server until it is stopped (Ctrl+C).
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace ValtedorService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "valtedor-data.txt");
            FilterService service = new FilterService();
            service.Load(dataFile);
            service.Start();
            Console.WriteLine("Stand-in filter service: state from " + dataFile + ", pipes telrotor_pipe and synotec_pipe.");
            string prefix = ConfigurationManager.AppSettings["UpdatePrefix"];
            try
            {
                new UpdateServer(prefix, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["UpdateFolder"])).Start();
                Console.WriteLine("Stand-in update server on " + prefix);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("No update server on " + prefix + ": " + e.Message);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
