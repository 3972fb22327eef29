// Stand-in for the maker's pack library, which no registry serves: reads a pack description
// (pdsc) file, from disk or from the root of a pack's zip.
namespace TeltarexPackManagerWrapper
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    internal class Pdsc
    {
        public string FilePath { get; private set; }

        public string Vendor { get; private set; }

        public string Name { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// Newest first.
        /// </summary>
        public List<ReleaseDetails> Releases { get; private set; }

        public List<IDevice> Devices { get; private set; }

        public static Version ParseVersion(string version)
        {
            Version parsed;
            return Version.TryParse(version, out parsed) ? parsed : new Version();
        }

        public static Pdsc Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return Parse(stream, Path.GetFullPath(path));
            }
        }

        public static Pdsc FromZip(ZipArchive zip)
        {
            var entry = zip.Entries.FirstOrDefault(e => e.FullName == e.Name && e.Name.EndsWith(".pdsc", StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                throw new InvalidPDSCFileException("The pack holds no pdsc file at its root.");
            }
            using (var stream = entry.Open())
            {
                return Parse(stream, entry.Name);
            }
        }

        private static Pdsc Parse(Stream stream, string path)
        {
            XElement package;
            try
            {
                package = XDocument.Load(stream).Root;
            }
            catch (XmlException ex)
            {
                throw new InvalidPDSCFileException(string.Format("{0} is no valid XML: {1}", path, ex.Message));
            }

            var folder = Path.GetDirectoryName(path) ?? string.Empty;
            var pdsc = new Pdsc
            {
                FilePath = path,
                Vendor = (string)package.Element("vendor"),
                Name = (string)package.Element("name"),
                Description = (string)package.Element("description") ?? string.Empty,
                Releases = package.Elements("releases").Elements("release")
                    .Select(r => new ReleaseDetails
                    {
                        Version = new PackVersion { VersionStr = (string)r.Attribute("version") },
                        Date = (string)r.Attribute("date") ?? string.Empty,
                        Description = r.Value.Trim()
                    })
                    .OrderByDescending(r => ParseVersion(r.Version.VersionStr))
                    .ToList(),
                Devices = package.Elements("devices").Elements("family")
                    .SelectMany(family => family.Elements("device").Select(device => (IDevice)new Device
                    {
                        Name = (string)device.Attribute("Dname"),
                        FamilyName = (string)family.Attribute("Dfamily"),
                        Description = ((string)device.Element("description") ?? string.Empty).Trim(),
                        Processors = family.Elements("processor").Select(p => new Processor { Core = (string)p.Attribute("Dcore") }).ToList(),
                        Books = family.Elements("book").Select(b => (IBook)new Book
                        {
                            Name = (string)b.Attribute("title"),
                            Url = BookUrl(folder, (string)b.Attribute("name"))
                        }).ToList()
                    }))
                    .ToList()
            };

            if (string.IsNullOrEmpty(pdsc.Vendor) || string.IsNullOrEmpty(pdsc.Name) || pdsc.Releases.Count == 0
                || pdsc.Releases.Any(r => string.IsNullOrEmpty(r.Version.VersionStr)))
            {
                throw new InvalidPDSCFileException(string.Format("{0} lacks the vendor, the name or a release version.", path));
            }
            return pdsc;
        }

        private static string BookUrl(string folder, string name)
        {
            Uri uri;
            if (string.IsNullOrEmpty(name) || (Uri.TryCreate(name, UriKind.Absolute, out uri) && !uri.IsFile))
            {
                return name;
            }
            return Path.Combine(folder, name);
        }
    }
}
