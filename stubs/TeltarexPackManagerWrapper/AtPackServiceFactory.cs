// Stand-in for the maker's pack library, which no registry serves. TELTAREX_PACKS names the packs
// folder (default %ProgramData%\Teltarex\Packs) and TELTAREX_PACK_SERVER the pack server's base
// URL (default the folder packserver beside the program).
namespace TeltarexPackManagerWrapper
{
    using System;
    using System.IO;

    public class AtPackServiceFactory
    {
        private static AtPackServiceFactory factory;
        private readonly PackService service;

        private AtPackServiceFactory()
        {
            var packs = Environment.GetEnvironmentVariable("TELTAREX_PACKS");
            if (string.IsNullOrEmpty(packs))
            {
                packs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Teltarex", "Packs");
            }
            var server = Environment.GetEnvironmentVariable("TELTAREX_PACK_SERVER");
            if (string.IsNullOrEmpty(server))
            {
                server = new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "packserver")).AbsoluteUri;
            }
            service = new PackService(Directory.CreateDirectory(packs).FullName, new Uri(server.TrimEnd('/') + "/"));
        }

        public static AtPackServiceFactory getPackServiceFactory()
        {
            return factory ?? (factory = new AtPackServiceFactory());
        }

        public IPackRepoProvider getPackRepoService()
        {
            return service;
        }

        public IPackDeviceProvider getPackDeviceService()
        {
            return service;
        }
    }
}
