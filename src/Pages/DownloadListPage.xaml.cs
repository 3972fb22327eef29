/*
 * Downloads and installs the wizard's selected packs one after another, writes each step to a log
 * view and counts successes and failures. Loading the page starts StartInstall, which awaits
 * Install for each pack in list order. Install downloads the .atpack file from the wizard's base
 * URI into the temp folder, runs the repository install on a worker thread, then calls
 * UpdateProgress back on the UI thread. The two counters and the cancel flag are shared by these
 * methods, and unloading the page sets the flag and invokes the wizard's close action.
 */
namespace PackManager.Pages
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using PackManager.Models;

    /// <summary>
    /// Interaction logic for DownloadListPage.xaml
    /// </summary>
    public partial class DownloadListPage : Page
    {
        private WizardState _wizardState;
        private int _numberOfInstalledPacks;
        private int _numberOfPackFailures;
        private bool _cancelActions;
        /// <summary>
        /// Fixed at construction from the selected list's count; UpdateProgress compares the two
        /// counters against it, so the bar only finishes if the list keeps that size while packs
        /// install.
        /// </summary>
        private int totalNumberOfSelectedPacks;

        public DownloadListPage(WizardState wizardState)
        {
            _wizardState = wizardState;
            InitializeComponent();

            totalNumberOfSelectedPacks = _wizardState.selectedPacklist.Count;
            summary.Text = string.Format("{0} packs selected for installation", totalNumberOfSelectedPacks);

            // With no packs selected UpdateProgress is never called, here or later, so the bar
            // stays idle and the status text stays hidden.
            if (totalNumberOfSelectedPacks > 0)
            {
                UpdateProgress();
                // UpdateProgress runs first so the label reads "0 Packs installed, 0 Packs
                // Failed."; the bar then spins until the last pack reports.
                this.progressBar.IsIndeterminate = true;
            }
        }

        /// <summary>
        /// Runs on the UI thread after each pack, and finishes the bar once every selected pack
        /// has a result.
        /// </summary>
        private void UpdateProgress()
        {
            this.completedstatusLbl.Content = string.Format("{0} Packs installed, {1} Packs Failed.", _numberOfInstalledPacks, _numberOfPackFailures);

            // Example: with 3 packs selected, 2 installs and 1 failure sum to 3, which stops the
            // bar at 100. If all 3 fail the bar still finishes, but the status text stays hidden
            // because at least one install is needed.
            if ((_numberOfInstalledPacks + _numberOfPackFailures) == totalNumberOfSelectedPacks)
            {
                this.progressBar.IsIndeterminate = false;
                this.progressBar.Value = 100;

                if (_numberOfInstalledPacks > 0)
                {
                    this.txtStatus.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Packs are downloaded and installed one at a time in list order; the cancel flag is
        /// checked only between packs.
        /// </summary>
        private async void StartInstall()
        {
            foreach (var item in _wizardState.selectedPacklist)
            {
                // A download or install that is already running completes; the flag only stops the
                // next pack from starting.
                if (this._cancelActions)
                {
                    break;
                }

                await Install(item);
            }
        }

        private async Task Install(PackDataSet pack)
        {
            // installPack receives this list by ref and may add log file paths to it, so the catch
            // can show the first path even when the install threw.
            IList<string> logpaths = new List<string>();
            // The same file name as PackViewModel.DownloadAndInstallPack builds.
            string fileName = Path.GetFileNameWithoutExtension(pack.PDSCFilePath) + "." + pack.PackVersion + ".atpack";

            try
            {
                Log("Downloading... ", pack.PackName, pack.PackVersion);
                string path = Path.Combine(Path.GetTempPath(), fileName);
                using (var client = new WebClient())
                {
                    await client.DownloadFileTaskAsync(new Uri(_wizardState.BaseUri, fileName), path);
                }

                Log("Installing... ", pack.PackName, pack.PackVersion);
                // installPack is synchronous, so Task.Run keeps the UI thread responsive; the
                // await resumes on the UI thread, so the counter, the log and the progress bar are
                // updated from that thread.
                await Task.Run(() =>
                {
                    PackWrapperInstanceManager.RepoProvider.installPack(new[] { path }, ref logpaths, "");
                });

                _numberOfInstalledPacks++;
                Log("Install completed ", pack.PackName, pack.PackVersion);
            }
            catch (Exception msgexception)
            {
                // Any exception, from the download or from the install, counts as one failure, and
                // the loop goes on with the next pack.
                Log(string.Format("Error installing pack:\n {0}", msgexception.Message), pack.PackName, pack.PackVersion);

                if (logpaths.Count > 0)
                {
                    Log(string.Format("Log File: {0}", logpaths.First()), pack.PackName, pack.PackVersion);
                }

                _numberOfPackFailures++;
            }
            // Runs after both success and failure, so each pack adds exactly one to the sum that
            // UpdateProgress checks.
            UpdateProgress();
        }

        private void DownloadListPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // StartInstall is async void, so this handler returns at the first await while the
            // packs keep installing through the UI thread's message loop.
            StartInstall();
        }

        private void DownloadListPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Cancelling only stops the loop before its next pack; the close action is invoked
            // right away.
            _cancelActions = true;
            _wizardState.CloseAction.Invoke();
        }

        private void Copy_Content(object sender, RoutedEventArgs e)
        {
            Clipboard.SetDataObject(this.logView.Text);
        }

        private void Log(string message, string packName, string version)
        {
            // Example line: "MyPack( 1.2.0 ) - Downloading... ".
            logView.Inlines.Add(string.Format("{0}( {1} ) - {2}", packName, version, message));
            logView.Inlines.Add("\n");
            scrollview.ScrollToEnd();
        }
    }
}
