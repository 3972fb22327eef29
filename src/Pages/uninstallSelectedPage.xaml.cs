/*
 * Uninstalls each pack in WizardState.selectedPacklist, one at a time, once the page loads. Each
 * repository uninstall runs on the thread pool, and the code returns to the UI thread to update
 * counters and append lines to a log view. A success counter and a failure counter drive a status
 * label and the progress bar. When their sum equals the number of selected packs, the bar goes to
 * 100, and a status text appears if at least one pack succeeded. Unloading the page sets a cancel
 * flag and closes the wizard.
 */
namespace PackManager.Pages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using TeltarexPackManagerWrapper;
    using ExtensionClasses;

    /// <summary>
    /// Interaction logic for uninstallSelectedPage.xaml
    /// </summary>
    public partial class uninstallSelectedPage : Page, INotifyPropertyChanged
    {
        private WizardState _wizardState;
        private int _numberOfUninstalledPacks;
        private int _numberOfPackFailures; 
        /// <summary>
        /// Guards the two counter fields and their change notifications; it is created only when at
        /// least one pack is selected.
        /// </summary>
        private object _lockObject;
        /// <summary>
        /// Set on unload and checked before each pack starts, so a pack already being uninstalled
        /// runs to completion.
        /// </summary>
        private bool _cancelActions;

        /// <summary>
        /// Fixed at construction; the counters are compared against this number to detect the end.
        /// </summary>
        private int totalNumberOfSelectedPacks;

        public uninstallSelectedPage(WizardState wizardState)
        {    
            _wizardState = wizardState;
            // Bindings to the two counter properties resolve against this page.
            this.DataContext = this;
            _cancelActions = false;

            InitializeComponent();

            totalNumberOfSelectedPacks = _wizardState.selectedPacklist.Count;
            summary.Text = string.Format("{0} packs selected for uninstallation", totalNumberOfSelectedPacks);

            // The lock object, the initial counter value and the indeterminate progress bar are
            // set up only for a non-empty list.
            if (totalNumberOfSelectedPacks > 0)
            {
                this._lockObject = new object();
                // Going through the setter also writes the label, for example "0 Packs
                // uninstalled, 0 Packs Failed.".
                NumberOfUninstalledPacks = 0;
                this.progressBar.IsIndeterminate = true;
            }

            
        }

        public int NumberOfUninstalledPacks
        {
            get 
            {
                lock (_lockObject)
                {
                    return this._numberOfUninstalledPacks;
                }
            }

            set
            {
                // The lock covers the field write and the notification; the label and progress
                // updates below run outside it and read both counters again.
                lock (_lockObject)
                {
                    this._numberOfUninstalledPacks = value;
                    OnPropertyChanged("NumberOfUninstalledPacks");
                }

                this.completedstatusLbl.Content = string.Format("{0} Packs uninstalled, {1} Packs Failed.", NumberOfUninstalledPacks, NumberOfPackFailures);

                // For example, with 3 selected, 2 uninstalled and 1 failed: 2 + 1 = 3, so the bar
                // is set to 100 and txtStatus is shown because 2 > 0.
                if ((NumberOfUninstalledPacks + NumberOfPackFailures) == totalNumberOfSelectedPacks)
                {
                    this.progressBar.IsIndeterminate = false;
                    this.progressBar.Value = 100;

                    if (NumberOfUninstalledPacks > 0)
                    {
                        this.txtStatus.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        public int NumberOfPackFailures
        {
            get
            {
                lock (_lockObject)
                {
                    return this._numberOfPackFailures;
                }
            }

            set
            {
                lock (_lockObject)
                {
                    this._numberOfPackFailures = value;
                    OnPropertyChanged("NumberOfPackFailures");
                }

                this.completedstatusLbl.Content = string.Format("{0} Packs uninstalled, {1} Packs Failed.", NumberOfUninstalledPacks, NumberOfPackFailures);

                // Same completion check as in NumberOfUninstalledPacks, so whichever counter
                // changes last finishes the bar.
                if ((NumberOfUninstalledPacks + NumberOfPackFailures) == totalNumberOfSelectedPacks)
                {
                    this.progressBar.IsIndeterminate = false;
                    this.progressBar.Value = 100;

                    if (NumberOfUninstalledPacks > 0)
                    {
                        this.txtStatus.Visibility = Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Each uninstall is awaited before the next begins, so packs are removed in list order,
        /// one at a time.
        /// </summary>
        private async void StartUnInstall()
        {
            foreach (var item in _wizardState.selectedPacklist)
            {
                if (this._cancelActions)
                {
                    break;
                }

                await unInstall(item.PDSCFilePath, item.PackName, item.PackVersion);
            }
        }

        private async Task unInstall(string pdscPath, string packname, string version)
        {
            // Passed by ref to the provider, so the catch block reads whatever list the call left
            // behind, which may be empty.
            IList<string> logpaths = new List<string>();

            try
            {
               
                Log("Uninstalling... ", packname, version);

                // Only the provider call runs on the thread pool; the counter and Log calls after
                // the await touch controls and run back on the UI context.
                await Task.Run(() =>
                {
                    PackWrapperInstanceManager.RepoProvider.uninstallPack(new[] { pdscPath }, ref logpaths);
                });

                
                // The increment reads and then writes through the property, taking the lock
                // separately for each step.
                NumberOfUninstalledPacks++;

                Log("Uninstall completed ", packname, version);
            }
            catch (Exception msgexception)
            {
                // The \n puts the error message on its own line in the log view.
                Log(string.Format("Error uninstalling pack:\n {0}", msgexception.Message), packname, version);
                

                if (logpaths != null && logpaths.Count > 0)
                {
                    Log(string.Format("Log File: {0}", logpaths.First()), packname, version);
                }

                NumberOfPackFailures++;
            }
        }

        private void uninstallSelectedPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            StartUnInstall();
        }

        private void uninstallSelectedPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
           // Read by StartUnInstall before it starts the next pack.
           _cancelActions = true;

            if (_wizardState != null)
            {
                // Unloading this page closes the whole wizard window.
                _wizardState.CloseAction.Invoke();
            }
            else
            {
                MessageBox.Show("Failed to close window", "Pack Manager", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }


        private void Copy_Content(object sender, RoutedEventArgs e)
        {
            Clipboard.SetDataObject(this.logView.Text);
        }

        private void Log(string message, string packName, string version)
        {
            // For example, pack "A", version "1.0" and the message "Uninstall completed " give "A(
            // 1.0 ) - Uninstall completed ".
            logView.Inlines.Add(string.Format("{0}( {1} ) - {2}", packName, version, message));
            logView.Inlines.Add("\n");
            // Scrolling to the end keeps the newest entry visible.
            scrollview.ScrollToEnd();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
