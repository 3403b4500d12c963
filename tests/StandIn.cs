using System;
using System.IO;
using ValtedorService;
using Xunit;

// The programs' Service classes are singletons over one pipe each: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Valtedor.Tests
{
    [CollectionDefinition("stand-in service")]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }

    /// <summary>
    /// The stand-in filter service, started in this process for the whole collection.
    /// </summary>
    public class StandIn : IDisposable
    {
        public readonly FilterService Service = new FilterService();

        public StandIn()
        {
            Reset();
            Service.Start();
        }

        /// <summary>
        /// The sample data again, with each (old, new) pair of texts replaced; no one signed in.
        /// </summary>
        public void Reset(params string[] replacements)
        {
            string text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "valtedor-data.txt"));
            for (int i = 0; i < replacements.Length; i += 2)
                text = text.Replace(replacements[i], replacements[i + 1]);
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            Service.Load(path);
            File.Delete(path);
        }

        public void Dispose()
        {
            Service.Stop();
        }
    }
}
