/*
 * View model behind the pack manager window. It loads pack releases from the repository provider
 * into a plain list of PackDataSet rows and a list of Device rows. Both lists are exposed through
 * ListCollectionViews. GroupedPacks groups releases by pack name and filters them with PackFilter,
 * while Devices lists the devices of the selected release and filters them with DeviceFilter. The
 * backing lists are List<T>, which raises no change events, so each rebuild clears and refills
 * them in place and then calls Refresh on the views. Install, update and uninstall work goes to a
 * modal DownloadWindow or to the provider, and the whole list is reloaded afterward.
 */
#region

using System;

#endregion

namespace PackManager.ViewModel
{
    using TeltarexPackManagerWrapper;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using global::PackManager.Models;

    public class PackViewModel : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Action texts stored on each row. Install marks a release not yet installed and Uninstall
        /// marks an installed one, and most counting and filtering compares against these strings.
        /// </summary>
        public const string INSTALL_ACTION_STRING = "Install";

        private const string UNINSTALL_ACTION_STRING = "Uninstall";

        #endregion

        #region Fields

        private PackDataSet _selecteditem;

        private string _buttontooltip;

        private string _defaultRepoLocation;

        private bool _isadmin;

        private bool _iswait;

        private ICommand _mButtonCommand;

        /// <summary>
        /// Backing list for GroupedPacks. It is cleared and refilled but never replaced, so the
        /// view created over it stays attached.
        /// </summary>
        private List<PackDataSet> _packinfolist;

        /// <summary>
        /// Backing list for Devices, rebuilt whenever selectedItem changes.
        /// </summary>
        private List<Device> _devices;

        private string _lastUpdated;

        private string _waitmsg;

        private Visibility _isCheckingForUpdates;

        private string _searchText;

        /// <summary>
        /// 0 shows all packs, 1 only installed ones and 2 only those not installed. Any other value
        /// behaves like 0.
        /// </summary>
        private int _filterType;

        private bool _selectAll = false;

        /// <summary>
        /// Holds the pack list most recently read from the provider by ConstructOfflinePackInfo.
        /// </summary>
        private IEnumerable<IPack> _lastUpdatedPackList;

        private string _deviceAndPackSummary;

        private string _updateSummary;
        private ObservableCollection<string> selectedPacks = new ObservableCollection<string>();

        /// <summary>
        /// Shared expanded state that refreshExpandCollapsePacks pushes to every pack row.
        /// </summary>
        private bool _IsPackExpanded = true;
        private string _ExpandOrCollapseString = "Collapse All";


        #endregion

        #region Constructors and Destructors

        public PackViewModel()
        {
            // Admin mode is read once here, and CanIUninstall reports it afterward.
            this.IsAdminMode = App.IsAdministrator();

            this._packinfolist = new List<PackDataSet>();
            this._devices = new List<Device>();
            // CanIUninstall is passed as the command's can-execute check, and it sets the tooltip
            // as a side effect.
            this.ButtonCommand = new RelayCommand(this.PerformAction, this.CanIUninstall);

            this.LastUpdated = string.Empty;
            this.DefaultRepoLocation = GetDefaultRepo();
            // Loads the pack list and creates GroupedPacks. Mainwindow is still null at this
            // point, so the checkbox reset inside is skipped.
            this.ConstructOfflinePackInfo();
            this.SearchText = string.Empty;
            var direction = ListSortDirection.Ascending;
            bool handled;
            // A null previous direction yields Ascending, so packs start sorted by name from A to
            // Z, with newer versions first within each name. If loading failed, GroupedPacks is
            // null and this sort is skipped.
            this.sortbycolumn("Pack", null, out direction, out handled);
            this.IsWaiting = false;

            ExpandOrCollapseString = _IsPackExpanded ? "Collapse All" : "Expand All";
        }

        /// <summary>
        /// The setter raises no change notification. refreshExpandCollapsePacks is what pushes the
        /// value to the rows and updates the button text.
        /// </summary>
        public bool IsPackExpanded
        {
            get { return _IsPackExpanded; }
            set
            {
                _IsPackExpanded = value;
            }
        }

        #endregion

        /// <summary>
        /// Returns the full path of the provider's default repository. It returns an empty string
        /// when the provider gives nothing or throws. A missing directory and other failures each
        /// show their own error box and do not propagate.
        /// </summary>
        private string GetDefaultRepo()
        {
            string DefaultRepo = System.String.Empty;
            try
            {
                string loc = PackWrapperInstanceManager.RepoProvider.getDefaultRepositoryLocation();
                if (!System.String.IsNullOrEmpty(loc))
                    DefaultRepo = System.IO.Path.GetFullPath(loc);
            }
            catch (DirectoryNotFoundException ex)
            { 
                MessageBox.Show(string.Format("Packs shown in Pack Manager are not in sync with the configured pack location.\n\n{0}", ex.Message), "Pack Manager", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Pack Manager could not get installed packs.\n\n{0}\n\nDelete the file and do 'Reset cache' from the 'Advanced' menu to recover.", ex.Message), "Pack Manager", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }

            return DefaultRepo;
        }

        /// <summary>
        /// Set by MainWindow after construction. It owns the DownloadWindow dialogs and is used to
        /// reset the select-all checkbox.
        /// </summary>
        public MainWindow Mainwindow { get; set; }

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties
        public ICommand ButtonCommand
        {
            get
            {
                return this._mButtonCommand;
            }
            set
            {
                this._mButtonCommand = value;
                this.OnPropertyChanged("ButtonCommand");
            }
        }

        /// <summary>
        /// Setting this marks every row in the list, including rows that the current filter hides.
        /// </summary>
        public bool SelectAll
        {
            get
            {
                return this._selectAll;
            }
            set
            {
                this._selectAll = value;
                this._packinfolist.ForEach(x => x.IsSelected = value);
                this.OnPropertyChanged("SelectAll");
            }
        }

        public IEnumerable<IPack> LastUpdatedPackList
        {
            get
            {
                return this._lastUpdatedPackList;
            }
            set
            {
                this._lastUpdatedPackList = value;
            }
        }

        public string SearchText
        {
            get
            {
                return this._searchText;
            }
            set
            {
                this._searchText = value;
                this.OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// PackFilter reads this on the next Refresh. The setter does not refresh the view itself.
        /// </summary>
        public int filterType
        {
            get
            {
                return this._filterType;
            }
            set
            {
                this._filterType = value;
            }
        }

        public Visibility IsCheckingForUpdates
        {
            get
            {
                return this._isCheckingForUpdates;
            }
            set
            {
                this._isCheckingForUpdates = value;
                this.OnPropertyChanged("IsCheckingForUpdates");
            }
        }

        public string DefaultRepoLocation
        {
            get
            {
                return this._defaultRepoLocation;
            }
            set
            {
                this._defaultRepoLocation = value;
                this.OnPropertyChanged("DefaultRepoLocation");
            }
        }


        public string UpdateSummary
        {
            get
            {
                return this._updateSummary;
            }
            set
            {
                this._updateSummary = value;
                this.OnPropertyChanged("UpdateSummary");
            }
        }

        public string DeviceAndPackSummary
        {
            get
            {
                return this._deviceAndPackSummary;
            }
            set
            {
                this._deviceAndPackSummary = value;
                this.OnPropertyChanged("DeviceAndPackSummary");
            }
        }

        public string LastUpdated
        {
            get
            {
                return this._lastUpdated;
            }
            set
            {
                this._lastUpdated = value;
                this.OnPropertyChanged("LastUpdated");
            }
        }

        public string ButtonToolTipMessage
        {
            get
            {
                return this._buttontooltip;
            }
            set
            {
                this._buttontooltip = value;
                this.OnPropertyChanged("ButtonToolTipMessage");
            }
        }

        public string ExpandOrCollapseString
        {
            get
            {
                return this._ExpandOrCollapseString;
            }
            set
            {
                this._ExpandOrCollapseString = value;
                this.OnPropertyChanged("ExpandOrCollapseString");
            }
        }


        /// <summary>
        /// Created by the first successful UpdatePackList call, and stays null if the first load
        /// failed.
        /// </summary>
        public ICollectionView GroupedPacks
        {
            get;
            private set;
        }
        /// <summary>
        /// Created the first time a release is selected. It is null until then, which sortbycolumn
        /// and RefreshPacks both check.
        /// </summary>
        public ICollectionView Devices
        {
            get;
            private set;
        }

        public bool IsAdminMode
        {
            get
            {
                return this._isadmin;
            }
            private set
            {
                this._isadmin = value;
                this.OnPropertyChanged("IsAdminMode");
            }
        }

        public bool IsWaiting
        {
            get
            {
                return this._iswait;
            }
            set
            {
                this._iswait = value;
                this.OnPropertyChanged("IsWaiting");
            }
        }

        public ICollectionView Packs
        {
            get;
            private set;
        }

        /// <summary>
        /// Assigning a release rebuilds the device list for it. Assigning null only empties the
        /// backing list, and the Devices view shows that on its next Refresh.
        /// </summary>
        public PackDataSet selectedItem
        {
            get
            {
                return this._selecteditem;
            }
            set
            {
                this._selecteditem = value;
                if (this._selecteditem != null)
                    constructDeviceInfo(this._selecteditem.PackName, this._selecteditem.PackVersion,this._selecteditem.Action,this._selecteditem.PDSCFilePath);
                else
                    _devices.Clear();

            }
        }

        public string WaitMessage
        {
            get
            {
                return this._waitmsg;
            }
            set
            {
                this._waitmsg = value;
                this.OnPropertyChanged("WaitMessage");
            }
        }

        #endregion


        #region Public Methods and Operators
        /// <summary>
        /// Returns IsAdminMode, and also sets the tooltip text explaining whether uninstalling is
        /// allowed.
        /// </summary>
        public bool CanIUninstall(object sender = null)
        {
            if (this.IsAdminMode)
            {
                this.ButtonToolTipMessage = "Click here to uninstall";
            }
            else
            {
                this.ButtonToolTipMessage = "This pack cannot be uninstalled because you do not have sufficient privileges";
            }
            return this.IsAdminMode;
        }

        /// <summary>
        /// Re-reads the repository location and then rebuilds the whole pack list. Every install,
        /// update and uninstall path ends here so the grid reflects the new state.
        /// </summary>
        public void RefreshViewModel()
        {
            this.DefaultRepoLocation = GetDefaultRepo();
            this.ConstructOfflinePackInfo();
        }

        /// <summary>
        /// The provider resets its cache first, and the reload then reads the packs afresh.
        /// </summary>
        public void ResetCache()
        {
            PackWrapperInstanceManager.RepoProvider.ResetCache();
            RefreshViewModel();
        }

        /// <summary>
        /// Searching here reloads the whole list from the repository. The text filter itself is
        /// applied by PackFilter.
        /// </summary>
        public void PerformSearch(object sender)
        {
            RefreshViewModel();
        }

        /// <summary>
        /// Dispatches on the row's Action. Install downloads and installs that release, and any
        /// other value goes to the uninstall path. An argument that is not a PackDataSet throws
        /// InvalidCastException.
        /// </summary>
        public void PerformAction(object sender)
        {
            var pd = sender as PackDataSet;
            if (pd == null)
            {
                throw new InvalidCastException();
            }
            if (pd.Action == INSTALL_ACTION_STRING)
            {
                this.DownloadAndInstallPack(pd);
            }
            else
            {
                this.Uninstall(pd);
            }
        }

        public void CheckForUpdates()
        {
            // The empty list is handed to DownloadWindow, which may fill it. The current rows are
            // replaced only when the list comes back non-empty.
            var packList = new List<IPack>();
            var downloadWindow = new DownloadWindow(packList) { Owner = this.Mainwindow };
            downloadWindow.ShowDialog();

            if (packList != null && packList.Count > 0)
            {
                // The rows are replaced with the returned packs. GroupedPacks still points at the
                // same list and is refreshed inside UpdatePackList.
                this._packinfolist.Clear();
                this._devices.Clear();
                UpdatePackList(packList);
                this.LastUpdated = GetLastUpdatedDate(downloadWindow.WizardState.LastUpdatedDate);
                this.UpdateSummaryInfo();
                refreshExpandCollapsePacks();
            }
        }

        private string GetLastUpdatedDate(string datestr)
        {
            if (datestr != null)
            { 
                // The stored text is parsed with en-US rules, so day and month order do not depend
                // on the user's culture. The result is shown as day-month-year with 24-hour time.
                // Text that cannot be parsed makes DateTime.Parse throw FormatException.
                var lastUpdatedDate = System.DateTime.Parse(datestr, new System.Globalization.CultureInfo("en-US"));
                return String.Format("Last updated on {0:d-M-y HH:mm}", lastUpdatedDate);
            }
            return string.Empty;
        }

        private void DownloadAndInstallPack(PackDataSet pd)
        {
            // For example, ".../Foo.pdsc" at version "1.2.3" gives "Foo.1.2.3.atpack".
            string packName = System.IO.Path.GetFileNameWithoutExtension(pd.PDSCFilePath);
            string fileName = String.Format("{0}.{1}.atpack",packName,pd.PackVersion);
            Uri url = new Uri(PackWrapperInstanceManager.RepoProvider.GetAtPackProperties(PackProperties.PackLocation));
            var downloadWindow = new DownloadWindow(fileName, url) { Owner = this.Mainwindow };
            downloadWindow.ShowDialog();
            // The list is reloaded after the dialog closes, whatever the outcome of the download.
            RefreshViewModel();
        }

        public void Uninstall(PackDataSet pd)
        {

            try
            {
                // The wait flag is raised before the confirmation prompt and cleared in finally.
                // This holds whether the user declines, the uninstall succeeds or it throws.
                this.IsWaiting = true;
                this.WaitMessage = "Uninstallation is in progress...";
                if (MessageBox.Show(String.Format("Do you want to uninstall {0} ({1})?", pd.PackName, pd.PackVersion), "Pack Manager - Uninstall Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Errors from UninstallPack arrive with any log path already added to the
                    // message, and the catch below shows them.
                    UninstallPack(pd);
                    MessageBox.Show("Uninstallation completed.\n\nPlease restart Teltarex Studio for the changes to take effect.", "Pack Manager");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Pack Manager - Uninstallation Failed");
            }
            finally
            {
                this.IsWaiting = false;
            }
        }

        /// <summary>
        /// Asks the provider to uninstall the release identified by the given description file
        /// path, passed as a one-element array.
        /// </summary>
        public void UninstallandRecreatePackinfo(string pdscFilepath)
        {
            IList<string> logfilelist = new List<string>();
          
            try
            {
                var buf = new string[] { pdscFilepath };
                // The provider may add log file paths through the ref list; only the first is
                // passed on to the caller when the call fails.
                PackWrapperInstanceManager.RepoProvider.uninstallPack(buf, ref logfilelist);
            }
            catch (Exception ex)
            {
                string msg;
                if (logfilelist.Count > 0)
                    msg = (ex.Message + Environment.NewLine + Environment.NewLine + "Log file: " + logfilelist.FirstOrDefault());
                else
                    msg = ex.Message;
                // Wrapping keeps the provider's exception as InnerException, so its type and stack
                // stay available to callers.
                throw new Exception(msg, ex);
            }
            finally
            {
                // The pack list is rebuilt in finally, so the grid reloads even when the uninstall
                // throws.
                ConstructOfflinePackInfo();
            }

        }


        public void UninstallPack(PackDataSet pd)
        {

            UninstallandRecreatePackinfo(pd.PDSCFilePath);

        }
        #endregion

        #region Methods

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Fills _devices for one release. A release not yet installed is looked up by name and
        /// version under two vendor names, and the two results are joined. An installed release is
        /// looked up through the fixed-version query. The first processor's Core becomes
        /// Architecture, or the empty string when the device lists no processor.
        /// </summary>
        private void constructDeviceInfo(string PackName, string packVersion,string action,string pdscFilePath)
        {
            IEnumerable<IDevice> DeviceList;
            if (action == INSTALL_ACTION_STRING)
            {
                var atmeldevlist = PackWrapperInstanceManager.DeviceProvider.getDeviceList(PackName, packVersion, "Teltarex");
                var microchipdevlist = PackWrapperInstanceManager.DeviceProvider.getDeviceList(PackName, packVersion, "Microchip");
                DeviceList = atmeldevlist.Concat(microchipdevlist);
            }
            else
            {
                DeviceList = PackWrapperInstanceManager.DeviceProvider.getDeviceListFromFixedPackVersion(PackName, packVersion);
            }

            _devices.Clear();
            foreach (var dev in DeviceList)
            {
                string arch = string.Empty;
                if (dev.GetProccessorList().Any())
                    arch = dev.GetProccessorList().FirstOrDefault().Core;
                Device newdev = new Device
                {
                    DeviceName = dev.Name,
                    Family = dev.FamilyName,
                    Architecture = arch,
                    Description = dev.Description,
                    BookList = dev.GetBookList()
                };
                _devices.Add(newdev);
            }

            // The view is built once over the same list. Later calls only refresh it, which is
            // required because List<T> raises no change events.
            if (this.Devices != null)
            {
                this.Devices.Refresh();
                this.Devices.MoveCurrentToFirst();
            }
            else
            {
                this.Devices = new ListCollectionView(this._devices);
                this.Devices.Filter = this.DeviceFilter;
                this.Devices.SortDescriptions.Add(new SortDescription("DeviceName", ListSortDirection.Ascending));
                this.Devices.MoveCurrentToFirst();
                this.Devices.Refresh();
            }

            // Devices has a private auto-setter that raises nothing, so bindings are notified
            // here, which also covers the first call that creates the view.
            this.OnPropertyChanged("Devices");
            
        }


        private void UpdateSummaryInfo()
        {

            // The device count comes from the provider's latest-version list, not from the rows.
            // The pack count counts installed releases, so two installed versions of one pack
            // count twice.
            int devCount = PackWrapperInstanceManager.DeviceProvider.getDeviceListFromLatestPackVersion().Count();
            int packCount = this._packinfolist.FindAll(f => f.Action == UNINSTALL_ACTION_STRING).Count();
            DeviceAndPackSummary = string.Format("{0} devices supported by {1} installed packs", devCount, packCount);

            int newPackCount = this._packinfolist.FindAll(f => f.PackUpdateStatusString == Constants.NEW_PACK_AVAILABLE_TEXT).Count();
            // Only updates for releases not yet installed are counted, the same test
            // UpdatesAvailable uses.
            int updatePackCount = this._packinfolist.FindAll(f => f.PackUpdateStatusString == Constants.UPDATE_AVAILABLE_TEXT && f.Action== INSTALL_ACTION_STRING).Count();

            // For example, 2 new packs and 0 updates gives "2 new packs available". With 0 and 0
            // and a non-empty LastUpdated it gives "All packs are up to date". With 0 and 0 before
            // any update check, the text stays empty.
            UpdateSummary = "";
            if (newPackCount > 0 && updatePackCount > 0)
            {
                UpdateSummary = String.Format("{0} new packs and {1} updates available", newPackCount, updatePackCount);
            }
            else if (newPackCount > 0)
            {
                UpdateSummary = String.Format("{0} new packs available", newPackCount);
            }
            else if (updatePackCount > 0)
            {
                UpdateSummary = String.Format("{0} updates available", updatePackCount);
            }
            else if (!string.IsNullOrEmpty(LastUpdated))
            {
                UpdateSummary = "All packs are up to date";
            }

        }

        private void ConstructOfflinePackInfo()
        {
            try
            {
                this._packinfolist.Clear();
                this._devices.Clear();
                string lastupdated = string.Empty;
                // Clears the window's select-all checkbox, since every row is recreated with
                // IsSelected false.
                if (this.Mainwindow != null) this.Mainwindow.SetCheckBox(false);
                var packlist = PackWrapperInstanceManager.RepoProvider.GetPackUpdatesFromRemote(false, out lastupdated);
                // An empty time stamp from the provider leaves LastUpdated empty, and
                // UpdateSummaryInfo reads it later.
                this.LastUpdated = lastupdated != string.Empty ? GetLastUpdatedDate(lastupdated) : string.Empty;
                this.LastUpdatedPackList = packlist;
                UpdatePackList(packlist);
                this.UpdateSummaryInfo();
                // Rows are recreated with IsPackExpanded true, so the shared state is copied back
                // onto them.
                refreshExpandCollapsePacks();
            }
            catch (Exception e)
            {
                // A failure leaves the lists as far as they had been filled and shows this
                // message. It does not propagate to the caller.
                MessageBox.Show(string.Format("Pack Manager could not find installed packs.\n\n{0}\n\nDelete the file and do 'Reset cache' from the 'Advanced' menu to recover.", e.Message), "Pack Manager", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        public void RefreshPacks()
        {
            try
            {
                // Refresh re-runs the filter and sort over the backing list. The filters treat the
                // search text as a regular expression, so a search that is not a valid pattern can
                // throw here, and the catch below reports it.
                if (this.GroupedPacks != null)
                {
                    this.GroupedPacks.Refresh();
                    this.GroupedPacks.MoveCurrentToFirst();
                }
                if (this.Devices != null)
                {
                    this.Devices.Refresh();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Pack Manager - Refresh failed", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Maps a release's install status to the text PackUpgradeStatus expects. Statuses other
        /// than the three listed map to the empty string.
        /// </summary>
        string getPackInstallStatusString(InstallationStatus status)
        {
            string res = string.Empty;
            switch(status)
            {
                case InstallationStatus.NEW:
                    res = "New";
                    break;
                case InstallationStatus.INSTALLED:
                    res = "Installed";
                    break;
                case InstallationStatus.OLD_AND_NOT_INSTALLED:
                    res = "OldNotInstalled";
                    break;
                default:
                    res = string.Empty;
                    break;
            }
            return res;
        }

        private void UpdatePackList(IEnumerable<IPack> packlist)
        {
            
            foreach (var p in packlist)
            {
               // Each release of a pack becomes its own row, and all rows of one pack share the
               // pack-level update status text.
               var releases = p.getReleases().ToList();
               string packstatus = this.ToString(p.UpdateStatus);
                foreach (var release in releases)
                {
                    string vstring = String.Format("{0} ({1})", release.ReleaseDetails.Version.VersionStr, release.ReleaseDetails.Date);
                    // With version 1.2.3, an empty date gives "1.2.3", and a non-empty date gives
                    // the version followed by the date in parentheses. A non-empty release
                    // description is then added after a dash, as in "1.2.3 - Fix".
                    string versionString = string.IsNullOrEmpty(release.ReleaseDetails.Date) ? release.ReleaseDetails.Version.VersionStr : vstring;
                    var pdinfo = new PackDataSet
                    {
                        PackName = p.PackName,
                        PackVersion = release.ReleaseDetails.Version.VersionStr,
            
                        Action = (release.InstallStatus == InstallationStatus.INSTALLED) ? UNINSTALL_ACTION_STRING : INSTALL_ACTION_STRING,
                        PDSCFilePath = release.PackFilePath,
                        Description = release.PackDescription,
                        ReleaseDate = release.ReleaseDetails.Date,
                        ReleaseDescription = release.ReleaseDetails.Description,
                        PackUpdateStatusString = packstatus,
                        PackUpgradeStatus = getPackInstallStatusString(release.InstallStatus),
                        PackVersionString = release.ReleaseDetails.Description == "" ? versionString : string.Format("{0} - {1}", versionString, release.ReleaseDetails.Description),
                        DeviceList = PackWrapperInstanceManager.DeviceProvider.getDeviceListFromFixedPackVersion(p.PackName, release.ReleaseDetails.Version.VersionStr),
                    };
                    this._packinfolist.Add(pdinfo);
                }
            }
            // The view is created only once over the same list, with one group per pack name. Its
            // Action sort is replaced once sortbycolumn assigns a CustomSort, because assigning
            // CustomSort clears SortDescriptions.
            if (this.GroupedPacks == null)
            {
                this.GroupedPacks = new ListCollectionView(this._packinfolist);
                this.GroupedPacks.Filter = this.PackFilter;
                this.GroupedPacks.GroupDescriptions.Add(new PropertyGroupDescription("PackName"));
                this.GroupedPacks.SortDescriptions.Add(new SortDescription("Action", ListSortDirection.Descending));
            }

            // Refresh is what makes the view see rows added to the plain list.
            this.RefreshPacks();
        }

        bool DeviceFilter(object o)
        {
            Device lhs = o as Device;
            if (lhs == null)
                return false;
            // The search text is matched as a case-insensitive regular expression against the
            // device name. An empty search keeps every device.
            return String.IsNullOrEmpty(this.SearchText) || Regex.IsMatch(lhs.DeviceName, this.SearchText, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Treats a search of exactly two space-separated words as a name pattern and a version
        /// pattern, then applies the filterType rule. An empty search, or any other word count,
        /// returns true before filterType is consulted.
        /// </summary>
        bool VersionFilter(object o)
        {
            string pname = string.Empty;
            string pversion = string.Empty;

            PackDataSet lhs = o as PackDataSet;
            if (lhs == null)
                return false;
            if (String.IsNullOrEmpty(SearchText))
                return true;

            string[] searchstring = this.SearchText.Split(' ');

            if (searchstring != null)
            {
                if (searchstring.Count() != 2)
                    return true;
                else
                {
                    pname = searchstring[0];
                    pversion = searchstring[1];
                }
            }
            var nameResult = String.IsNullOrEmpty(pname) || Regex.IsMatch(lhs.PackName, pname, RegexOptions.IgnoreCase);
            var versionResult = String.IsNullOrEmpty(pversion) || Regex.IsMatch(lhs.PackVersion, pversion, RegexOptions.IgnoreCase);

            bool filteredResult = false;

            switch (filterType)
            {
                case 0:
                    filteredResult = true;
                    break;
                case 1:
                    if (lhs.Action == UNINSTALL_ACTION_STRING)
                        filteredResult = true;
                    break;
                case 2:
                    if (lhs.Action == INSTALL_ACTION_STRING)
                        filteredResult = true;
                    break;
                default:
                    filteredResult = true;
                    break;
            }
            return ((filteredResult) && nameResult && versionResult);
        }

        /// <summary>
        /// True only for a search of exactly two space-separated words where each word, as a
        /// case-insensitive pattern, matches either the pack name or the version. For example, "foo
        /// 1.2" matches pack Foo at version 1.2.0, and so does "1.2 foo", because word order does
        /// not matter. One word, or three or more, gives false.
        /// </summary>
        bool CheckPackNameAndVersionMatch(string searchString, PackDataSet pd)
        {
            bool packdevicematched = false;

            if (!String.IsNullOrEmpty(searchString))
            {

                string[] searchstring = searchString.Split(' ');

                if (searchstring != null)
                {
                    if (searchstring.Count() == 2)
                    {
                        string pname = searchstring[0];
                        string pversion = searchstring[1];
                        var namecheck = String.IsNullOrEmpty(pname)
                                        || Regex.IsMatch(pd.PackName, pname, RegexOptions.IgnoreCase)
                                        || Regex.IsMatch(pd.PackVersion, pname, RegexOptions.IgnoreCase);
                        var versioncheck = String.IsNullOrEmpty(pversion)
                                        || Regex.IsMatch(pd.PackName, pversion, RegexOptions.IgnoreCase)
                                        || Regex.IsMatch(pd.PackVersion, pversion, RegexOptions.IgnoreCase);
                        if (namecheck == true && versioncheck == true)
                            packdevicematched = true;
                    }
                }
            }
            return packdevicematched;
        }

        /// <summary>
        /// True when the name of any device of the row's release matches the search pattern. With
        /// an empty search, any non-empty device list matches, while a null or empty list never
        /// does.
        /// </summary>
        bool CheckDeviceNameMatch(string searchString, PackDataSet pd)
        {
            bool resultfound = false;
            if (pd.DeviceList == null) return resultfound;
            foreach (var dev in pd.DeviceList)
            {
                if (String.IsNullOrEmpty(searchString) || Regex.IsMatch(dev.Name, searchString, RegexOptions.IgnoreCase))
                {
                    resultfound = true;
                    break;
                }
            }
            return resultfound;
        }

        /// <summary>
        /// A row passes when the filterType rule holds and at least one text test matches. The text
        /// tests are the two-word name-and-version test and the whole search as a pattern against
        /// name, version, release description or any device name. An empty search passes the name,
        /// version and description tests, so only filterType then decides.
        /// </summary>
        bool PackFilter(object o)
        {

            PackDataSet pd = o as PackDataSet;
            if (pd == null)
                return false;

            bool packdevicematched = CheckPackNameAndVersionMatch(this.SearchText, pd);

            var nameResult = String.IsNullOrEmpty(this.SearchText) || Regex.IsMatch(pd.PackName, this.SearchText, RegexOptions.IgnoreCase);
            var versionResult = String.IsNullOrEmpty(this.SearchText) || Regex.IsMatch(pd.PackVersion, this.SearchText, RegexOptions.IgnoreCase);
            var releasedescResult = String.IsNullOrEmpty(this.SearchText) || Regex.IsMatch(pd.ReleaseDescription, this.SearchText, RegexOptions.IgnoreCase);

            bool filteredResult = false;
            bool deviceNameResult = CheckDeviceNameMatch(this.SearchText, pd);

            switch (filterType)
            {
                case 0:
                    filteredResult = true;
                    break;
                case 1:
                    if (pd.Action == UNINSTALL_ACTION_STRING)
                        filteredResult = true;
                    break;
                case 2:
                    if (pd.Action == INSTALL_ACTION_STRING)
                        filteredResult = true;
                    break;
                default:
                    filteredResult = true;
                    break;
            }
            return filteredResult && (packdevicematched || nameResult || versionResult || releasedescResult || deviceNameResult);
        }

        /// <summary>
        /// Returns in sortedDirection the opposite of previousSortDirection, with null giving
        /// Ascending, and applies it. The Pack column installs a PackVersionSorter as CustomSort on
        /// GroupedPacks. DeviceName, Family and Core replace the Devices sort with one description
        /// on that property. isHandled is true only when the matching view exists, so any other
        /// column, or one whose view is null, is left to the caller.
        /// </summary>
        public void sortbycolumn(string columnName, ListSortDirection? previousSortDirection, out ListSortDirection sortedDirection, out bool isHandled)
        {
            sortedDirection = (previousSortDirection == ListSortDirection.Ascending) ? ListSortDirection.Descending : ListSortDirection.Ascending;
            isHandled = false;

            switch (columnName)
            {
                case "Pack":
                    if (this.GroupedPacks != null)
                    {
                        var listCollectionView = this.GroupedPacks as ListCollectionView;
                        if (listCollectionView != null) listCollectionView.CustomSort = new PackVersionSorter(sortedDirection);
                        isHandled = true;
                        this.GroupedPacks.Refresh();
                    }
                    break;
                case "DeviceName":
                case "Family":
                case "Core":
                    if (this.Devices != null)
                    {
                        
                        this.Devices.SortDescriptions.Clear();
                        this.Devices.SortDescriptions.Add(new SortDescription(columnName, sortedDirection));
                        this.Devices.Refresh();
                        isHandled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// The returned texts are those of Constants, which UpdateSummaryInfo, UpdatesAvailable and
        /// IsPackUpdateAndInstallable compare against.
        /// </summary>
        private string ToString(PackUpdateStatus status)
        {
            string result;
            switch (status)
            {
                
                case PackUpdateStatus.NOT_INSTALLED:
                    result = Constants.NEW_PACK_AVAILABLE_TEXT;
                    break;
                case PackUpdateStatus.UPDATE_AVAILABLE:
                    result = Constants.UPDATE_AVAILABLE_TEXT;
                    break;
                case PackUpdateStatus.UP_TO_DATE:
                    result = Constants.UPTODATE_TEXT;
                    break;
                // Statuses outside the three mapped ones give an empty string, which
                // PackUpdateStatusColor shows as orange-red.
                default:
                    result = "";
                    break;
            }
            return result;
        }

        public void selectAllPacks(bool selected)
        {
            SelectAll = selected;
        }

        public void selectPack(bool selected)
        {
            // Acts on the current selectedItem only.
            selectedItem.IsSelected = selected;
        }

        /// <summary>
        /// Splits the selected rows by Action. Install rows go to the install list, and rows with
        /// any other Action go to the uninstall list. Selected rows hidden by the filter are
        /// included.
        /// </summary>
        private void getSelectedPacks(out List<PackDataSet> installablePacks, out List<PackDataSet> uninstallablePacks)
        {
            installablePacks = new List<PackDataSet>();
            uninstallablePacks = new List<PackDataSet>();

            foreach (PackDataSet item in _packinfolist)
            {
                if (item.IsSelected)
                {
                    if (item.Action == INSTALL_ACTION_STRING)
                        installablePacks.Add(item);
                    else
                        uninstallablePacks.Add(item);
                }
            }
        }

        /// <summary>
        /// True when at least one release not yet installed is marked Update Available.
        /// </summary>
        public bool UpdatesAvailable
        {
            get
            {
                return this._packinfolist.FindAll(f => (f.PackUpdateStatusString == Constants.UPDATE_AVAILABLE_TEXT && f.Action == INSTALL_ACTION_STRING)).Any();
            }
        }

        public void PerformUpdate()
        {

            // Keeps one release per pack. Rows are ordered by name and, within a name, newest
            // version first, and then the first row of each group is taken. For example,
            // installable Foo 1.2.0 and Foo 1.10.0 yield only Foo 1.10.0.
            var packList = this._packinfolist
                .FindAll(IsPackUpdateAndInstallable)
                .OrderBy(p => p, new PackVersionSorter(ListSortDirection.Descending))
                .GroupBy(p => p.PackName)
                .Select(group => group.First())
                .ToList();

            if (packList.Count == 0)
            {
                MessageBox.Show(
                    "No packs to update",
                    "Pack Manager - Update",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            var url = new Uri(PackWrapperInstanceManager.RepoProvider.GetAtPackProperties(PackProperties.PackLocation));
            // The install action text tells DownloadWindow to install the chosen releases, and the
            // list is reloaded once the dialog closes.
            var downloadWindow = new DownloadWindow(packList,url,INSTALL_ACTION_STRING) { Owner = this.Mainwindow };
            downloadWindow.ShowDialog();
            RefreshViewModel();
        }

        private static bool IsPackUpdateAndInstallable(PackDataSet p)
        {
            return p.PackUpdateStatusString == Constants.UPDATE_AVAILABLE_TEXT && p.Action == INSTALL_ACTION_STRING;
        }

        /// <summary>
        /// Sends the selected rows that fit the requested action to DownloadWindow. When none fit,
        /// a warning says whether the selection held only rows of the other kind or nothing at all,
        /// and no dialog opens. An action other than Install or Uninstall skips both checks and
        /// passes an empty list.
        /// </summary>
        public void PerformActionOnSelectedPacks(string action)
        {

            List<PackDataSet> packinstalllist, packuninstalllist;

            getSelectedPacks(out packinstalllist, out packuninstalllist);

            List<PackDataSet> finalDownloadList = new List<PackDataSet>();

            if (action == INSTALL_ACTION_STRING)
            {
                finalDownloadList = packinstalllist;
                if (packinstalllist.Count == 0 && packuninstalllist.Count > 0)
                {
                    MessageBox.Show("All packs selected are already installed.\n\nSelect at least one pack to install.",
                                    "Pack Manager - Install", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (packinstalllist.Count == 0)
                {
                    MessageBox.Show("No packs selected for installation.\n\nSelect at least one pack to install.",
                                    "Pack Manager - Install", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

            }
            else if (action == UNINSTALL_ACTION_STRING)
            {
                finalDownloadList = packuninstalllist;
                if (packuninstalllist.Count == 0 && packinstalllist.Count > 0)
                {
                    MessageBox.Show("None of the packs selected are installed.\n\nSelect at least one install pack.",
                                    "Pack Manager - Uninstall", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (packuninstalllist.Count == 0)
                {
                    MessageBox.Show("No packs are selected for uninstallation.\n\nSelect at least one pack to uninstall.",
                                    "Pack Manager - Uninstall", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }

            Uri url = new Uri(PackWrapperInstanceManager.RepoProvider.GetAtPackProperties(PackProperties.PackLocation));
            var downloadWindow = new DownloadWindow(finalDownloadList, url, action) { Owner = this.Mainwindow };
            downloadWindow.ShowDialog();
            RefreshViewModel();
        }

        private void refreshExpandCollapsePacks()
        {
            // Every row, visible or not, receives the shared flag. The label names the opposite
            // action, so expanded rows offer Collapse All.
            _packinfolist.ForEach(x => x.IsPackExpanded = IsPackExpanded);
            ExpandOrCollapseString = _IsPackExpanded ? "Collapse All" : "Expand All";
        }

        public void expandOrCollapsePacks()
        {
            IsPackExpanded = !IsPackExpanded;
            refreshExpandCollapsePacks();
        }
        #endregion
    }
}
