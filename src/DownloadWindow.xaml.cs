using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using TeltarexPackManagerWrapper;
using PackManager.ExtensionClasses;

namespace PackManager
{
    /// <summary>
    /// Interaction logic for DownloadWindow.xaml
    /// </summary>
    public partial class DownloadWindow : Window
    {
        private System.Windows.Controls.Page _page;
        private WizardState _wizardState;

        #region Public constructors

        /// <summary>
        /// Creates a new instance of the DownloadWindow.
        /// </summary>
        public DownloadWindow()
        {
            InitializeComponent();

            // This constructor is used when App sets StartupUri to DownloadWindow.xaml, and it
            // reads the fields App.OnStartup filled in.
            var app = (App)Application.Current;
            var packName = app.PackName;
            var baseUri = app.baseUri;
            // Only the "-i" command line sets this flag. Otherwise App.PackName holds a pack file
            // path and is passed on as PackPath.
            if (app.isDownloadAndInstallAction == true)
            {
                _wizardState = new WizardState
                {
                    PackName = packName,
                    BaseUri = baseUri,
                    CloseAction = CloseWindow,
                    RestartParentProcess = RestartParent,
                };
                _page = new Pages.DownloadPage(_wizardState);
            }
            else
            {
                _wizardState = new WizardState
                {
                    CloseAction = CloseWindow,
                    RestartParentProcess = RestartParent,
                    PackPath = packName
                };
                _page = new Pages.PackPeekPage(_wizardState);
            }
        }
        /// <summary>
        /// Creates a new instance of the DownloadWindow.
        /// </summary>
        public DownloadWindow(string packName,Uri baseUri)
        {
            _wizardState = new WizardState
            {
                PackName = packName,
                BaseUri = baseUri,
                CloseAction = CloseWindow,
                RestartParentProcess = RestartParent,
            };
            // Building the page before InitializeComponent is fine because the page is only shown
            // from the Loaded handler.
            _page = new Pages.DownloadPage(_wizardState);
            InitializeComponent();
           
        }
        /// <summary>
        /// Creates a new instance of the DownloadWindow for internal use by main window.
        /// </summary>
        public DownloadWindow(string packfilepath)
        {
            InitializeComponent();
            _wizardState = new WizardState
            {
                CloseAction = CloseWindow,
                RestartParentProcess = RestartParent,
                PackPath = packfilepath
            };
            _page = new Pages.PackPeekPage(_wizardState);
        }

        /// <summary>
        /// Creates a new instance of the DownloadWindow for updating all device family packs.
        /// </summary>
        /// <param name="packlist"></param>
        public DownloadWindow(List<IPack> packlist)
        {
            InitializeComponent();
            _wizardState = new WizardState
            {
                Packlist = packlist,
                CloseAction = CloseWindow,
            };
            _page = new Pages.CheckForUpdatePage(_wizardState);
        }
       /// <summary>
       /// Creates a new instance of the DownloadWindow for installing/uninstalling multiple selected packs.
       /// </summary>
       /// <param name="selectedpacks"></param>
       /// <param name="baseUri"></param>
       /// <param name="action"></param>
        public DownloadWindow(List<Models.PackDataSet> selectedpacks, Uri baseUri,string action)
        {
            InitializeComponent();
            _wizardState = new WizardState
            {
                BaseUri = baseUri,
                CloseAction = CloseWindow,
                selectedPacklist = selectedpacks
            };
            // Any action other than exactly "Install" opens the uninstall page.
            if (action == ViewModel.PackViewModel.INSTALL_ACTION_STRING)
            {
                // The download list page is passed in as the page to show next, and both pages
                // share the same WizardState.
                _page = new Pages.PackInfoPage(_wizardState, new Pages.DownloadListPage(_wizardState));
            }
            else
            {
                _page = new Pages.uninstallSelectedPage(_wizardState);
            }
        }

        /// <summary>
        /// This exposes the state the pages filled in, so the opener can read results after the
        /// window closes.
        /// </summary>
        public WizardState WizardState => _wizardState;

        #endregion Public constructors

        #region Private methods

        /// <summary>
        /// DownloadWindow Close private function
        /// </summary>
        private void CloseWindow()
        {
           
            // This is an exact type match, so a subclass of DownloadPage does not set the exit
            // code. The exit code is 0 only when the download finished and no StatusException was
            // recorded, so a command-line caller can detect failure.
            if (_page.GetType() == typeof(Pages.DownloadPage))
            {
                var downloadpage = _page as Pages.DownloadPage;
                var errorOccurred = _wizardState.StatusException != null;
                Environment.ExitCode = (!errorOccurred && downloadpage.DownloadCompleted) ? 0 : -1;
            }
            Close();
        }

        /// <summary>
        /// Restarts Teltarex Studio, the process that started Pack Manager, when there is one.
        /// </summary>
        private void RestartParent()
        {
            var parent = Process.GetCurrentProcess().ParentProcess();
            if (parent == null)
            {
                return;
            }
            var fileName = parent.MainModule.FileName;
            parent.CloseMainWindow();
            parent.WaitForExit();
            Process.Start(fileName);
        }

        /// <summary>
        /// DownloadWindow loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Navigation waits until the window is loaded, so the frame exists in the visual tree.
            this.MainFrame.Navigate(_page);
        }
        /// <summary>
        /// DownloadWindow close window confirmation event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DownloadWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (_page.GetType() == typeof(Pages.DownloadPage))
            {
                var downloadpage = _page as Pages.DownloadPage;
                var errorOccurred = _wizardState.StatusException != null;
                // Closing from the title bar bypasses CloseWindow, so the exit code is set here as
                // well. Close() from CloseWindow reaches this too and gives the same value.
                Environment.ExitCode = (!errorOccurred && downloadpage.DownloadCompleted) ? 0 : -1;
            }
        }
        #endregion
    }
}
