namespace PackManager.Pages
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using TeltarexPackManagerWrapper;
    using PackManager.ExtensionClasses;
    using PackManager.Models;

    /// <summary>
    /// Interaction logic of PackInstallPage.xaml.
    /// </summary>    
    public partial class PackInstallPage : Page, INotifyPropertyChanged
    {
        private Exception _caughtException;
        private BackgroundWorker _worker;
        private IList<string> _logpaths;
        private string _packFileName;
        private WizardState _wizardState;

        /// <summary>
        /// Initializes a new instance of the PackInstallPage class
        /// </summary>
        /// <param name="wizardState">Data about the wizard</param>
        public PackInstallPage(WizardState wizardState)
        {
            this.InitializeComponent();
            this._wizardState = wizardState;

            // PackName falls back to the file part of PackPath, for example "C:\packs\Device.pack"
            // gives "Device.pack".
            if (string.IsNullOrEmpty(wizardState.PackName))
            {
                wizardState.PackName = Path.GetFileName(wizardState.PackPath);
            }
        }

        /// <summary>
        /// Gets or sets the PackFileName
        /// </summary>
        public string PackFileName
        {
            get
            {
                return _packFileName;
            }

            set
            {
                _packFileName = value;
                OnPropertyChanged("PackFileName");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// This runs on every Loaded event. Each call resets the captured exception, creates a new
        /// log list and worker, and starts the install.
        /// </summary>
        private void Initialize()
        {
            _caughtException = null;
            _logpaths = new List<string>();
            _worker = new BackgroundWorker();
            // The page is its own DataContext so bindings to PackFileName resolve against it.
            this.DataContext = this;
            // Handlers must be attached before RunWorkerAsync, or completion is never observed.
            InitializeThreads();
            StatusHeader.Text = _wizardState.PackName;
            _worker.RunWorkerAsync();
        }

        private void InitializeThreads()
        {
            _worker.DoWork += WorkerDoInstallPack;
            _worker.RunWorkerCompleted += WorkerInstallPackCompleted;
        }

        /// <summary>
        /// This runs on a worker thread and must not touch UI elements. Errors are stored in
        /// _caughtException rather than e.Error. The two known types are kept so StatusPage can
        /// match them exactly. Any other error is rewrapped with only its message, so it shows the
        /// generic failure text.
        /// </summary>
        private void WorkerDoInstallPack(object sender, DoWorkEventArgs e)
        {
            try
            {
                _caughtException = null;
                // The provider fills the log list through ref. The completed handler reads it
                // afterwards.
                PackWrapperInstanceManager.RepoProvider.installPack(new[] { _wizardState.PackPath }, ref _logpaths, "");
            }
            catch (InvalidPDSCFileException invalidPDSCfileException)
            {
                _caughtException = invalidPDSCfileException;
            }
            catch (DuplicatePackException duplicatePackException)
            {
                _caughtException = duplicatePackException;
            }
            catch (Exception msgexception)
            {
                _caughtException = new Exception(msgexception.Message);
            }
        }

        private void WorkerInstallPackCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _wizardState.StatusException = _caughtException;
            // Only the first log path is kept, made absolute so the status page can check and open
            // it. With no log path, logPath keeps its earlier value.
            if (_logpaths.Count > 0)
            {
                _wizardState.logPath = Path.GetFullPath(_logpaths.FirstOrDefault());
            }

            // Success and failure both end on StatusPage, which decides by whether StatusException
            // is null.
            NavigationService.Navigate(new StatusPage(_wizardState));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void PackInstallPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            this.Initialize();
        }
    }
}
