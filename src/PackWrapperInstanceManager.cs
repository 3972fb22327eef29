/*
 * Lazily creates the repository and device providers together from one factory and hands out the
 * same pair afterwards.
 */
namespace PackManager
{
    using TeltarexPackManagerWrapper;
    public static class PackWrapperInstanceManager
    {
        static IPackDeviceProvider packDeviceService = null;

        /// <summary>
        /// Property to access repository provider object.
        /// </summary>

        public static IPackRepoProvider RepoProvider
        {
            private set
            {
                packRepoService = value;
            }

            get
            {
                // Both services are filled on the first read of RepoProvider; later reads return
                // the cached objects.
                if (packRepoService == null)
                {
                    AtPackServiceFactory factory = AtPackServiceFactory.getPackServiceFactory();
                    packRepoService = factory.getPackRepoService();
                    packDeviceService = factory.getPackDeviceService();
                }
               return packRepoService;
            }
        }
        static IPackRepoProvider packRepoService = null;

        /// <summary>
        /// Property to access device provider object.
        /// </summary>
        public static IPackDeviceProvider DeviceProvider
        {
            private set
            {
                packDeviceService = value;
            }

            get
            {
                // The value is discarded; reading RepoProvider only makes sure packDeviceService
                // has been created before it is returned.
                var temp = RepoProvider;
                return packDeviceService;
            }
        }
    }
}
