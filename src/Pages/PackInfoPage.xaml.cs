/*
 * Shows the confirmation step before a pack is installed. The heading comes from the pack summary
 * in the shared WizardState, or from the count of selected packs when no summary is set. The page
 * also shows the default repository location and the license text read from an embedded resource.
 * Install navigates to the install page and Cancel invokes the wizard's close action.
 */
namespace PackManager.Pages
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using PackManager.ExtensionClasses;

    /// <summary>
    /// Represents the PackInfoPage.
    /// </summary>
    public partial class PackInfoPage : Page
    {
        /// <summary>
        /// Shared wizard state: PackInfo and selectedPacklist decide the heading, and CloseAction
        /// runs on Cancel.
        /// </summary>
        private WizardState _wizardState;
        /// <summary>
        /// Manifest resource name of the embedded license text that UpdatePackInfo reads.
        /// </summary>
        private const string resourceName = "PackManager.license.txt";
        private readonly Page installPage;

        /// <summary>
        /// Initializes a new instance of the PackInfoPage class
        /// </summary>
        /// <param name="wizardState">wizardState</param>
        /// <param name="installPage">Page to navigate on Install button click</param>
        public PackInfoPage(WizardState wizardState, Page installPage = null)
        {
            _wizardState = wizardState;
            // When no page is supplied, a PackInstallPage is built on this same state object, so
            // both pages see the same PackInfo and PackPath.
            this.installPage = installPage ?? new PackInstallPage(_wizardState);
            this.InitializeComponent();
            UpdatePackInfo();
        }

        private TeltarexPackManagerWrapper.PackSummaryInfo PackInfo
        {
            get { return _wizardState.PackInfo; }
        }

        private void UpdatePackInfo()
        {
            // Default heading, kept only when there is neither a pack summary nor a selected-pack
            // list.
            this.PackName.Text = "Multiple packs";

            if (PackInfo != null)
            {
                // Name, latest version and vendor; for example name "A", version "2.1.0" and
                // vendor "B" give "A - 2.1.0 (B)".
                this.PackName.Text = string.Format("{0} - {1} ({2})", PackInfo.PackName, PackInfo.LatestVersion, PackInfo.Vendor);

                if (!string.IsNullOrEmpty(PackInfo.LatestReleaseDescription))
                {
                    this.txtReleaseDescription.Text = PackInfo.LatestReleaseDescription;
                }
            }
            else if (_wizardState.selectedPacklist != null)
            {
                // For example, a list of 3 entries shows "3 packs selected for installation".
                this.PackName.Text = string.Format("{0} packs selected for installation", _wizardState.selectedPacklist.Count);
            }

            InstallLocation.Text = this.GetDefaultRepoPath();

            // The license is read on every call and replaces the whole text of LicenseTerms.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream))
            {
                LicenseTerms.Text = reader.ReadToEnd();
            }
        }

        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(this.installPage);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _wizardState.CloseAction.Invoke();
        }

        private string GetDefaultRepoPath()
        {
            // Path.GetFullPath turns the provider's default location into an absolute path for
            // display.
            return Path.GetFullPath(PackWrapperInstanceManager.RepoProvider.getDefaultRepositoryLocation());
        }
    }
}
