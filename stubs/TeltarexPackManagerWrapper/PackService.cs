// Stand-in for the maker's pack library, which no registry serves: installs packs into a folder
// on disk, <packs>/<vendor>/<name>/<version>/, and reads the pack server's index.idx, pdsc and
// pack files through a cache in <packs>/.web/.
namespace TeltarexPackManagerWrapper
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Xml.Linq;

    internal class PackService : IPackRepoProvider, IPackDeviceProvider
    {
        private readonly string packs;
        private readonly string cache;
        private readonly string logs;
        private readonly Uri server;

        public PackService(string packs, Uri server)
        {
            this.packs = packs;
            this.server = server;
            cache = Path.Combine(packs, ".web");
            logs = Path.Combine(packs, ".log");
        }

        private string CachedIndexPath
        {
            get { return Path.Combine(cache, "index.idx"); }
        }

        public string GetAtPackProperties(PackProperties property)
        {
            return server.AbsoluteUri;
        }

        public string getDefaultRepositoryLocation()
        {
            return packs;
        }

        public void ResetCache()
        {
            if (Directory.Exists(cache))
            {
                Directory.Delete(cache, true);
            }
        }

        public void installPack(string[] packFiles, ref IList<string> logPaths, string repository)
        {
            var root = string.IsNullOrEmpty(repository) ? packs : repository;
            foreach (var packFile in packFiles)
            {
                Logged("Installing", packFile, logPaths, () =>
                {
                    using (var zip = ZipFile.OpenRead(packFile))
                    {
                        var pdsc = Pdsc.FromZip(zip);
                        var version = pdsc.Releases[0].Version.VersionStr;
                        var folder = Path.Combine(root, pdsc.Vendor, pdsc.Name, version);
                        if (Directory.Exists(folder))
                        {
                            throw new DuplicatePackException(string.Format("{0}.{1} {2} is already installed.", pdsc.Vendor, pdsc.Name, version));
                        }
                        zip.ExtractToDirectory(folder);
                        return "Installed into " + folder;
                    }
                });
            }
        }

        public void uninstallPack(string[] pdscFiles, ref IList<string> logPaths)
        {
            foreach (var pdscFile in pdscFiles)
            {
                Logged("Uninstalling", pdscFile, logPaths, () =>
                {
                    var pdscPath = Path.GetFullPath(pdscFile);
                    if (!Installed().Any(p => string.Equals(p.FilePath, pdscPath, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new ArgumentException(pdscFile + " is no installed pack.");
                    }
                    Directory.Delete(Path.GetDirectoryName(pdscPath), true);
                    return "Uninstalled";
                });
            }
        }

        public IEnumerable<IPack> GetPackUpdatesFromRemote(bool fromRemote, out string lastUpdated)
        {
            if (fromRemote)
            {
                Download("index.idx", CachedIndexPath);
                foreach (var entry in CachedIndex())
                {
                    Download(PdscFileName(entry.Item1, entry.Item2), CachedPdscPath(entry.Item1, entry.Item2));
                }
            }
            lastUpdated = File.Exists(CachedIndexPath)
                ? File.GetLastWriteTime(CachedIndexPath).ToString(new CultureInfo("en-US"))
                : string.Empty;

            var installed = Installed();
            return installed.Select(p => Tuple.Create(p.Vendor, p.Name))
                .Union(CachedIndex())
                .Select(key => (IPack)MakePack(key.Item1, key.Item2, installed.Where(p => p.Vendor == key.Item1 && p.Name == key.Item2).ToList()))
                .ToList();
        }

        public PackSummaryInfo PeekPackInfoFromPackFile(string packFile)
        {
            using (var zip = ZipFile.OpenRead(packFile))
            {
                var pdsc = Pdsc.FromZip(zip);
                return new PackSummaryInfo
                {
                    PackName = pdsc.Name,
                    Vendor = pdsc.Vendor,
                    LatestVersion = pdsc.Releases[0].Version.VersionStr,
                    LatestReleaseDescription = pdsc.Releases[0].Description
                };
            }
        }

        public IEnumerable<IDevice> getDeviceList(string packName, string version, string vendor)
        {
            return DeviceList(Installed(), packName, version, vendor);
        }

        public IEnumerable<IDevice> getDeviceListFromFixedPackVersion(string packName, string version)
        {
            var installed = Installed();
            var vendor = installed.Where(p => p.Name == packName).Select(p => p.Vendor)
                .Concat(CachedIndex().Where(e => e.Item2 == packName).Select(e => e.Item1))
                .FirstOrDefault();
            return vendor == null ? new List<IDevice>() : DeviceList(installed, packName, version, vendor);
        }

        public IEnumerable<IDevice> getDeviceListFromLatestPackVersion()
        {
            return Installed()
                .GroupBy(p => Tuple.Create(p.Vendor, p.Name))
                .SelectMany(g => g.OrderByDescending(p => Pdsc.ParseVersion(InstalledVersion(p))).First().Devices)
                .ToList();
        }

        /// <summary>
        /// The devices of an installed pack version, else of the cached pdsc, fetched first when
        /// missing; none for a pack that the server does not have.
        /// </summary>
        private List<IDevice> DeviceList(List<Pdsc> installed, string packName, string version, string vendor)
        {
            var pdsc = installed.FirstOrDefault(p => p.Vendor == vendor && p.Name == packName && InstalledVersion(p) == version);
            if (pdsc == null)
            {
                var cachedPath = CachedPdscPath(vendor, packName);
                try
                {
                    if (!File.Exists(cachedPath))
                    {
                        Download(PdscFileName(vendor, packName), cachedPath);
                    }
                }
                catch (WebException)
                {
                    return new List<IDevice>();
                }
                pdsc = Pdsc.Load(cachedPath);
            }
            return pdsc.Devices;
        }

        private static string PdscFileName(string vendor, string name)
        {
            return string.Format("{0}.{1}.pdsc", vendor, name);
        }

        private static string InstalledVersion(Pdsc pdsc)
        {
            return Path.GetFileName(Path.GetDirectoryName(pdsc.FilePath));
        }

        private string CachedPdscPath(string vendor, string name)
        {
            return Path.Combine(cache, PdscFileName(vendor, name));
        }

        private void Download(string fileName, string path)
        {
            using (var client = new WebClient())
            {
                var data = client.DownloadData(new Uri(server, fileName));
                Directory.CreateDirectory(cache);
                File.WriteAllBytes(path, data);
            }
        }

        /// <summary>
        /// The vendor and name of each pack that the cached index lists.
        /// </summary>
        private List<Tuple<string, string>> CachedIndex()
        {
            if (!File.Exists(CachedIndexPath))
            {
                return new List<Tuple<string, string>>();
            }
            return XDocument.Load(CachedIndexPath).Root.Elements("pindex").Elements("pdsc")
                .Select(e => Tuple.Create((string)e.Attribute("vendor"), (string)e.Attribute("name")))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The pdsc of each installed pack version.
        /// </summary>
        private List<Pdsc> Installed()
        {
            return Directory.GetDirectories(packs)
                .Where(vendor => !Path.GetFileName(vendor).StartsWith("."))
                .SelectMany(Directory.GetDirectories)
                .SelectMany(Directory.GetDirectories)
                .Select(version => Directory.GetFiles(version, "*.pdsc").FirstOrDefault())
                .Where(path => path != null)
                .Select(Pdsc.Load)
                .ToList();
        }

        private Pack MakePack(string vendor, string name, List<Pdsc> installed)
        {
            var cachedPath = CachedPdscPath(vendor, name);
            var cached = File.Exists(cachedPath) ? Pdsc.Load(cachedPath) : null;
            var newestInstalled = installed.Select(p => Pdsc.ParseVersion(InstalledVersion(p))).OrderByDescending(v => v).FirstOrDefault();
            var versions = installed.Select(InstalledVersion)
                .Union(cached == null ? new string[0] : cached.Releases.Select(r => r.Version.VersionStr))
                .OrderByDescending(Pdsc.ParseVersion)
                .ToList();

            var releases = versions.Select(version =>
            {
                var pdsc = installed.FirstOrDefault(p => InstalledVersion(p) == version);
                var status = pdsc != null ? InstallationStatus.INSTALLED
                    : newestInstalled == null || Pdsc.ParseVersion(version) > newestInstalled ? InstallationStatus.NEW
                    : InstallationStatus.OLD_AND_NOT_INSTALLED;
                pdsc = pdsc ?? cached;
                return new PackRelease
                {
                    ReleaseDetails = pdsc.Releases.FirstOrDefault(r => r.Version.VersionStr == version)
                        ?? new ReleaseDetails { Version = new PackVersion { VersionStr = version }, Date = string.Empty, Description = string.Empty },
                    InstallStatus = status,
                    PackFilePath = pdsc.FilePath,
                    PackDescription = pdsc.Description
                };
            }).ToList();

            return new Pack
            {
                PackName = name,
                UpdateStatus = newestInstalled == null ? PackUpdateStatus.NOT_INSTALLED
                    : versions.Any(v => Pdsc.ParseVersion(v) > newestInstalled) ? PackUpdateStatus.UPDATE_AVAILABLE
                    : PackUpdateStatus.UP_TO_DATE,
                Releases = releases
            };
        }

        /// <summary>
        /// Runs one install or uninstall and writes its log, success or failure, into the logs
        /// folder; the log's path is added to logPaths.
        /// </summary>
        private void Logged(string action, string file, IList<string> logPaths, Func<string> work)
        {
            var log = string.Format("{0} {1}{2}", action, file, Environment.NewLine);
            try
            {
                log += work();
            }
            catch (Exception ex)
            {
                log += "Failed: " + ex.Message;
                throw;
            }
            finally
            {
                Directory.CreateDirectory(logs);
                var path = Path.Combine(logs, string.Format("{0}_{1:yyyyMMddHHmmssfff}.log", Path.GetFileName(file), DateTime.Now));
                File.WriteAllText(path, log + Environment.NewLine);
                logPaths.Add(path);
            }
        }
    }
}
