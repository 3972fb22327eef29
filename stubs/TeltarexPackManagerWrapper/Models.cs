// Stand-in for the maker's pack library, which no registry serves: the pack data, its states and
// its errors.
namespace TeltarexPackManagerWrapper
{
    using System;
    using System.Collections.Generic;

    public enum PackProperties
    {
        BASEURL,
        PackLocation
    }

    public enum PackUpdateStatus
    {
        NOT_INSTALLED,
        UPDATE_AVAILABLE,
        UP_TO_DATE
    }

    public enum InstallationStatus
    {
        NEW,
        INSTALLED,
        OLD_AND_NOT_INSTALLED
    }

    public class InvalidPDSCFileException : Exception
    {
        public InvalidPDSCFileException(string message) : base(message)
        {
        }
    }

    public class DuplicatePackException : Exception
    {
        public DuplicatePackException(string message) : base(message)
        {
        }
    }

    public class PackSummaryInfo
    {
        public string PackName { get; set; }

        public string Vendor { get; set; }

        public string LatestVersion { get; set; }

        public string LatestReleaseDescription { get; set; }
    }

    public class PackVersion
    {
        public string VersionStr { get; set; }
    }

    public class ReleaseDetails
    {
        public PackVersion Version { get; set; }

        public string Date { get; set; }

        public string Description { get; set; }
    }

    public class PackRelease
    {
        public ReleaseDetails ReleaseDetails { get; set; }

        public InstallationStatus InstallStatus { get; set; }

        public string PackFilePath { get; set; }

        public string PackDescription { get; set; }
    }

    public class Processor
    {
        public string Core { get; set; }
    }

    internal class Pack : IPack
    {
        public string PackName { get; set; }

        public PackUpdateStatus UpdateStatus { get; set; }

        public List<PackRelease> Releases { get; set; }

        public IEnumerable<PackRelease> getReleases()
        {
            return Releases;
        }
    }

    internal class Device : IDevice
    {
        public string Name { get; set; }

        public string FamilyName { get; set; }

        public string Description { get; set; }

        public List<Processor> Processors { get; set; }

        public List<IBook> Books { get; set; }

        public IEnumerable<Processor> GetProccessorList()
        {
            return Processors;
        }

        public IEnumerable<IBook> GetBookList()
        {
            return Books;
        }
    }

    internal class Book : IBook
    {
        public string Name { get; set; }

        public string Url { get; set; }
    }
}
