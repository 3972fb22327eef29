/*
 * Reads summary information from a pack file on a background worker, then moves the wizard to the
 * next page. The constructor shows the file name taken from PackPath. Once the progress control
 * has loaded, the worker calls the repository provider's peek and stores either the summary or a
 * rewrapped exception in fields. On completion, on the UI thread, an exception goes to
 * WizardState.StatusException and StatusPage is shown; otherwise the summary goes to
 * WizardState.PackInfo and PackInfoPage is shown.
 */
namespace PackManager.Pages
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    /// <summary>
    /// Interaction logic of PackPeekPage.xaml.
    /// </summary>    
    public partial class PackPeekPage : Page
    {
        /// <summary>
        /// Created once with the page; InitializeThreads attaches its handlers, and that happens
        /// only on the first load.
        /// </summary>
        private readonly BackgroundWorker _peekworker = new BackgroundWorker();
        private TeltarexPackManagerWrapper.PackSummaryInfo _summaryinfo;
        private Exception _peekexception;
        private WizardState _wizardState;

        /// <summary>
        /// Initializes a new instance of the PackPeekPage class.
        /// </summary>
        /// <param name="wizardState">Data about the wizard</param>
        public PackPeekPage(WizardState wizardState)
        {
            this.InitializeComponent();
            this._wizardState = wizardState;
            // The name is rebuilt from the path only when a path is set; otherwise the name
            // already in the state is shown.
            if (!string.IsNullOrEmpty(_wizardState.PackPath))
            {
                _wizardState.PackName = Path.GetFileName(_wizardState.PackPath);
            }

            this.packNametxt.Text = _wizardState.PackName;
        }

        /// <summary>
        /// The peek starts only once the progress control is loaded, so the page is in the tree
        /// when completion navigates. It runs once however often the page is shown again.
        /// </summary>
        private void Initprogresscontrol_OnLoaded(object sender, RoutedEventArgs e)
        {
            initprogresscontrol.Loaded -= Initprogresscontrol_OnLoaded;
            this.InitializeThreads();
            _peekworker.RunWorkerAsync();
        }

        private void InitializeThreads()
        {
            _peekworker.DoWork += peekworker_DoWork;
            _peekworker.RunWorkerCompleted += peekworker_RunWorkerCompleted;
        }

        private void peekworker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Runs off the UI thread, so the result is kept in a field and read in the
                // completion handler.
                this._summaryinfo = PeekthePack(_wizardState.PackPath);
            }
            catch (Exception msgexception)
            {
                // The message and inner exception are kept but the original type is not, so
                // StatusPage's exact type checks never match and any peek failure shows the
                // generic failure text.
                this._peekexception = new Exception(msgexception.Message, msgexception.InnerException);
            }
        }

        private void peekworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The progress control is hidden before either navigation.
            initprogresscontrol.Visibility = Visibility.Hidden;
            if (_peekexception != null)
            {
                this._wizardState.StatusException = _peekexception;
                this.NavigationService.Navigate(new StatusPage(_wizardState));

                // Returning here keeps the failure path from going on to PackInfoPage.
                return;
            }

            ShowPackInfoPage();
        }

        private void ShowPackInfoPage()
        {
            // PackInfoPage reads the summary from the state in its constructor, so it must be
            // stored before that page is created.
            _wizardState.PackInfo = _summaryinfo;
            NavigationService.Navigate(new PackInfoPage(_wizardState));
        }

        private TeltarexPackManagerWrapper.PackSummaryInfo PeekthePack(string packFilePath)
        {
            return PackWrapperInstanceManager.RepoProvider.PeekPackInfoFromPackFile(packFilePath);
        }
    }
}
