namespace PackManager.Pages
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using TeltarexPackManagerWrapper;

    /// <summary>
    /// Interaction logic of CheckForUpdatePage.xaml.
    /// </summary>
    public partial class CheckForUpdatePage : Page
    {
        private readonly BackgroundWorker _worker = new BackgroundWorker();
        private WizardState _wizardState;
        private string _lastUpdated;

        /// <summary>
        /// Initializes a new instance of the CheckForUpdatePage class.
        /// </summary>
        /// <param name="wizardState">Data about the wizard</param>
        public CheckForUpdatePage(WizardState wizardState)
        {
            this.InitializeComponent();
            this._wizardState = wizardState;
            _worker.DoWork += Worker_DoWork;
            _worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
        }

        private void CheckForUpdatePage_OnLoaded(object sender, RoutedEventArgs e)
        {
            _worker.RunWorkerAsync();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = PackWrapperInstanceManager.RepoProvider.GetPackUpdatesFromRemote(true, out _lastUpdated);
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "Pack Manager - Check for updates failed");
            }
            else
            {
                // The caller reads its own list after the window closes, so it is filled in place.
                _wizardState.Packlist.AddRange((IEnumerable<IPack>)e.Result);
                _wizardState.LastUpdatedDate = _lastUpdated;
            }
            _wizardState.CloseAction.Invoke();
        }
    }
}
