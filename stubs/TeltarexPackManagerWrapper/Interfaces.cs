// Stand-in for the maker's pack library, which no registry serves: the services and pack data
// that Pack Manager reads.
namespace TeltarexPackManagerWrapper
{
    using System.Collections.Generic;

    public interface IPackRepoProvider
    {
        string GetAtPackProperties(PackProperties property);

        string getDefaultRepositoryLocation();

        void ResetCache();

        void installPack(string[] packFiles, ref IList<string> logPaths, string repository);

        void uninstallPack(string[] pdscFiles, ref IList<string> logPaths);

        IEnumerable<IPack> GetPackUpdatesFromRemote(bool fromRemote, out string lastUpdated);

        PackSummaryInfo PeekPackInfoFromPackFile(string packFile);
    }

    public interface IPackDeviceProvider
    {
        IEnumerable<IDevice> getDeviceList(string packName, string version, string vendor);

        IEnumerable<IDevice> getDeviceListFromFixedPackVersion(string packName, string version);

        IEnumerable<IDevice> getDeviceListFromLatestPackVersion();
    }

    public interface IPack
    {
        string PackName { get; }

        PackUpdateStatus UpdateStatus { get; }

        IEnumerable<PackRelease> getReleases();
    }

    public interface IDevice
    {
        string Name { get; }

        string FamilyName { get; }

        string Description { get; }

        IEnumerable<Processor> GetProccessorList();

        IEnumerable<IBook> GetBookList();
    }

    public interface IBook
    {
        string Name { get; }

        string Url { get; }
    }
}
