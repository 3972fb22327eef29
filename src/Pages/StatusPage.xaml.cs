/*
 * Shows the outcome of an install or a peek, taken from the WizardState: the outcome is success
 * when StatusException is null and failure otherwise. UpdateStatus sets the bound text properties,
 * each raising PropertyChanged because the page is its own DataContext. It also picks a success or
 * failure image from application resources and switches the error panel and restart button. Button
 * handlers open the install log in Notepad, close the wizard, or restart the parent process and
 * then close it.
 */
namespace PackManager.Pages
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using TeltarexPackManagerWrapper;

    /// <summary>
    /// Logic for StatusPage.xaml
    /// </summary>
    public partial class StatusPage : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the constructor that takes a state.
        /// </summary>
        private readonly WizardState _wizardstate;
        private string _packFileName;
        private string _errorDetails;
        private string _statusMessage;

        /// <summary>
        /// Initializes a new instance of the StatusPage class.
        /// </summary>
        public StatusPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the StatusPage class.
        /// </summary>
        /// <param name="state">The state of the wizard</param>
        public StatusPage(WizardState state)
        {
            _wizardstate = state;
            this.InitializeComponent();
            // Bindings to PackFileName, ErrorDetails and StatusMessage resolve against this page.
            this.DataContext = this;
            // Must run after InitializeComponent, because it sets named elements such as
            // StatusImage, ErrorPanel and RestartButton.
            UpdateStatus();
        }

        /// <summary>
        /// Gets or sets the packFileName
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

        /// <summary>
        /// Gets or sets the ErrorDetails
        /// </summary>
        public string ErrorDetails
        {
            get
            {
                return _errorDetails;
            }

            set
            {
                _errorDetails = value;
                OnPropertyChanged("ErrorDetails");
            }
        }

        /// <summary>
        /// Gets or sets the message
        /// </summary>
        public string StatusMessage
        {
            get
            {
                return _statusMessage;
            }

            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        /// <summary>
        /// Method to update the status
        /// </summary>
        public void UpdateStatus()
        {
            // After a successful peek PackInfo is set and its pack name is shown; otherwise the
            // file name stored in WizardState.PackName is used.
            PackFileName = _wizardstate.PackInfo == null ? _wizardstate.PackName : _wizardstate.PackInfo.PackName;
            // Success is decided only by whether an exception was stored, whether by the install
            // worker or by the peek.
            bool isSuccessful = _wizardstate.StatusException == null;
            StatusImage.Visibility = Visibility.Visible;
            if (isSuccessful)
            {
                StatusImage.Source = GetImage("pack://application:,,,/success.png");
                StatusMessage = "Pack has been successfully installed." +
                    Environment.NewLine +
                    "Please restart Teltarex Studio for changes to take effect.";

                ErrorPanel.Visibility = Visibility.Hidden;
                // The restart button is made visible only here; the failure branch leaves it as
                // the XAML set it.
                RestartButton.Visibility = Visibility.Visible;
            }
            else
            {
                StatusImage.Source = GetImage("pack://application:,,,/failure.png");
               
                StatusMessage = GetStatusMessage();
                // Only the message is shown; PackInstallPage rewraps unknown errors with their
                // message, so this is the original error text.
                ErrorDetails = _wizardstate.StatusException.Message;
                ErrorPanel.Visibility = Visibility.Visible;
            }
        }

        private string GetStatusMessage()
        {
            // An exact type comparison: a subclass would not match and falls through to the
            // generic text. PackInstallPage keeps these two types unwrapped so that they can match
            // here.
            if (_wizardstate.StatusException.GetType() == typeof(DuplicatePackException))
            {
                return "Installation failed. Pack already installed";
            }

            if (_wizardstate.StatusException.GetType() == typeof(InvalidPDSCFileException))
            {
                return "Installation failed. Pack has invalid PDSC File";
            }

            return "Pack Installation failed";
        }

        /// <summary>
        /// UriSource has to be set between BeginInit and EndInit for the bitmap to load from it.
        /// </summary>
        private static BitmapImage GetImage(string imagepath)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // Called with pack URIs, which point at resources built into the application.
            image.UriSource = new Uri(imagepath, UriKind.RelativeOrAbsolute);
            image.EndInit();
            return image;
        }

        private void ViewInstalllog(object sender, RoutedEventArgs e)
        {
            try
            {
                // File.Exists returns false for a null or empty path, so a run without a log
                // reaches the message branch instead of throwing.
                if (File.Exists(_wizardstate.logPath))
                {
                    Process.Start("notepad.exe", " " + _wizardstate.logPath);
                }
                else
                {
                    MessageBox.Show(_wizardstate.logPath + " File does not exist");
                }
            }
            catch (Exception ex)
            {
                // Any failure while checking the file or starting Notepad is shown to the user
                // rather than thrown.
                MessageBox.Show(ex.Message);
            }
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

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            _wizardstate.CloseAction.Invoke();
        }

        private void RestartNowClick(object sender, RoutedEventArgs e)
        {
            // The restart is requested first, and only then is the wizard closed.
            _wizardstate.RestartParentProcess.Invoke();
            _wizardstate.CloseAction.Invoke();
        }
    }
}
