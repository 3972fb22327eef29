/*
 * Checks that DeviceProvider yields an instance once the packs variable names a temporary folder.
 */
namespace PackManager.Tests
{
    using System;
    using System.IO;
    using Xunit;

    public class PackWrapperInstanceManagerTests
    {
        [Fact]
        public void DeviceProviderReadFirstIsCreatedThroughRepoProvider()
        {
            // Process-wide setting; it stays in effect for later tests.
            Environment.SetEnvironmentVariable("TELTAREX_PACKS", Path.Combine(Path.GetTempPath(), "PackManager.Tests", "Packs"));

            Assert.NotNull(PackWrapperInstanceManager.DeviceProvider);
        }
    }
}
