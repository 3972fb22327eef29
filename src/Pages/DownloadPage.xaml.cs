/*
 * Downloads one pack file, named by the wizard state, from the wizard's base URI into the temp
 * folder and shows its percent progress, then moves the wizard on. Loading the page starts the
 * asynchronous download. The completion handler runs on the UI thread and either stores the error
 * and opens StatusPage, or records the local path and opens PackPeekPage.
 */
namespace PackManager.Pages
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic of DownloadPage.xaml.
    /// </summary>
    public partial class DownloadPage : Page
    {
        private readonly WebClient _client = new WebClient();
        private WizardState _wizardState;
        private string _downloadPath;

        /// <summary>
        /// Initializes a new instance of the DownloadPage class.
        /// </summary>
        /// <param name="wizardState">Data about the wizard</param>
        public DownloadPage(WizardState wizardState)
        {
            this.InitializeComponent();
            this._wizardState = wizardState;
            this.packNametxt.Text = _wizardState.PackName;
            _client.DownloadProgressChanged += (sender, e) => downloadProgress.Value = e.ProgressPercentage;
            _client.DownloadFileCompleted += Client_DownloadFileCompleted;
        }

        /// <summary>
        /// True once the pack file is in the temp folder.
        /// </summary>
        public bool DownloadCompleted { get; private set; }

        private void DownloadPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The temp file takes the pack name as it is, so downloading a pack with the same name
            // again writes to the same path.
            _downloadPath = Path.Combine(Path.GetTempPath(), _wizardState.PackName);
            _client.DownloadFileAsync(new Uri(_wizardState.BaseUri, _wizardState.PackName), _downloadPath);
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // On failure PackPath is left unset and DownloadCompleted stays false.
                _wizardState.StatusException = e.Error;
                NavigationService.Navigate(new StatusPage(_wizardState));
                return;
            }

            DownloadCompleted = true;
            _wizardState.PackPath = _downloadPath;
            NavigationService.Navigate(new PackPeekPage(_wizardState));
        }
    }
}
