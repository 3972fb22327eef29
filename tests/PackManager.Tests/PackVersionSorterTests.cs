/*
 * Tests pin down how PackVersionSorter orders PackDataSet items: names follow the chosen
 * direction, versions of one pack compare as numbers with the newest first in either direction,
 * packs lacking a name or readable version land at fixed ends, and non-pack items are rejected.
 */
namespace PackManager.Tests
{
    using System;
    using System.ComponentModel;
    using PackManager.Models;
    using PackManager.ViewModel;
    using Xunit;

    public class PackVersionSorterTests
    {
        /// <summary>
        /// Builds a pack with just the two fields the sorter reads; either may be null or
        /// unparsable.
        /// </summary>
        private static PackDataSet Pack(string name, string version)
        {
            return new PackDataSet { PackName = name, PackVersion = version };
        }

        [Theory]
        [InlineData(ListSortDirection.Ascending, -1)]
        [InlineData(ListSortDirection.Descending, 1)]
        public void OrdersNamesInTheChosenDirection(ListSortDirection direction, int expected)
        {
            var sorter = new PackVersionSorter(direction);

            // 'D' precedes 'L', so ascending gives a negative result; Math.Sign reduces any
            // magnitude to -1, 0 or 1.
            Assert.Equal(expected, Math.Sign(sorter.Compare(Pack("SAMD21_DFP", "1.0.0"), Pack("SAML21_DFP", "1.0.0"))));
        }

        [Theory]
        [InlineData(ListSortDirection.Ascending)]
        [InlineData(ListSortDirection.Descending)]
        public void PutsTheNewestVersionOfOnePackFirstComparedAsNumbers(ListSortDirection direction)
        {
            var sorter = new PackVersionSorter(direction);

            // As text 1.10.0 would precede 1.2.0; numerically 10 exceeds 2, so 1.10.0 is newer and
            // comes first.
            Assert.True(sorter.Compare(Pack("SAMD21_DFP", "1.10.0"), Pack("SAMD21_DFP", "1.2.0")) < 0);
            Assert.True(sorter.Compare(Pack("SAMD21_DFP", "1.2.0"), Pack("SAMD21_DFP", "1.10.0")) > 0);
        }

        [Fact]
        public void PutsAPackWithNoNameOrNoReadableVersionInOnePlaceWhicheverSideItIsOn()
        {
            var sorter = new PackVersionSorter(ListSortDirection.Ascending);
            var pack = Pack("SAMD21_DFP", "1.0.0");

            // Both argument orders are checked: the unreadable version always lands after the
            // normal pack, the nameless one before it.
            Assert.True(sorter.Compare(pack, Pack("SAMD21_DFP", "unreadable")) < 0);
            Assert.True(sorter.Compare(Pack("SAMD21_DFP", "unreadable"), pack) > 0);
            Assert.True(sorter.Compare(Pack(null, "1.0.0"), pack) < 0);
            Assert.True(sorter.Compare(pack, Pack(null, "1.0.0")) > 0);
        }

        [Fact]
        public void ThrowsForAnItemThatIsNoPack()
        {
            var sorter = new PackVersionSorter(ListSortDirection.Ascending);

            Assert.Throws<ArgumentException>(() => sorter.Compare((object)"SAMD21_DFP", Pack("SAMD21_DFP", "1.0.0")));
        }
    }
}
