/*
 * Ordering for pack rows, plus the fixed status texts shared by the pack model and the view model.
 * The sorter orders by pack name in the chosen direction. Within one name it puts the higher
 * version first, whichever direction is chosen. It serves both as ListCollectionView.CustomSort,
 * which uses the non-generic interface, and as a LINQ comparer, which uses the generic one.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using TeltarexPackManagerWrapper;
using PackManager.Properties;
using PackManager.Models;

#endregion

namespace PackManager.ViewModel {
    public class PackVersionSorter : IComparer<PackDataSet>, IComparer {
        private readonly ListSortDirection sortDirection;

        public PackVersionSorter(ListSortDirection sortDirection) {
            this.sortDirection = sortDirection;
        }

        public int Compare(PackDataSet a, PackDataSet b) {
            var value = 0;
            try {
                var vA = ParseVersion(a.PackVersion);
                var vB = ParseVersion(b.PackVersion);
                value = sortDirection == ListSortDirection.Ascending
                    ? string.Compare(a.PackName, b.PackName)
                    : string.Compare(b.PackName, a.PackName);
                if (value == 0) {
                    // Version compares numerically, so for equal names 1.10.0 comes before 1.2.0;
                    // a missing or unreadable version comes last.
                    value = Comparer<Version>.Default.Compare(vB, vA);
                }
            } catch {
                // Any exception, such as one caused by a null row, makes the pair compare as equal
                // instead of failing the whole sort.
                value = 0;
            }
            return value;
        }

        private static Version ParseVersion(string input) {
            Version parsedVersion = null;
            // TryParse leaves null when the text is null or is not a dotted numeric version, for
            // example a version that carries a text suffix.
            Version.TryParse(input, out parsedVersion);
            return parsedVersion;
        }

        public int Compare(object a, object b) {
            // Items that are not pack rows cannot be ordered, so they raise ArgumentException.
            if (!(a is PackDataSet) || !(b is PackDataSet))
                throw new ArgumentException();
            return Compare((PackDataSet) a, (PackDataSet) b);
        }
    }

    public class Constants {
        public const string NEW_PACK_AVAILABLE_TEXT = "Not Installed";
        public const string UPDATE_AVAILABLE_TEXT = "Update Available";
        public const string UPTODATE_TEXT = "Up to date";
    }
}
