/*
 * Bindable row model for one release of one pack, shown in the grouped pack grid. PackViewModel
 * builds one instance per release, setting Action to Install or Uninstall and filling the status
 * strings from its own mapping functions. Several read-only properties are derived from other
 * fields. The setters of Action, PackUpgradeStatus and PackUpdateStatusString therefore also raise
 * PropertyChanged for the derived names, which keeps the bound image, status text and brush in
 * step.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Media;
using TeltarexPackManagerWrapper;

namespace PackManager.Models
{
    #region Public Class : PackDataSet
    public class PackDataSet : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises no change notification. The list is assigned once when the row is built, and
        /// PackViewModel's filter searches it by device name.
        /// </summary>
        public IEnumerable<IDevice> DeviceList
        {
            get { return _devices; }
            set { _devices = value; }
        }

        #region Private fields

        private string _packname;
        private string _packversion;
        private string _packversionString;
        private string _action;
        private string _description;
        private string _releaseDescription;
        private string _releaseDate;
        private bool _isUpdateAvailable;
        private string _packUpdateStatus;
        private bool _isSelected;
        private IEnumerable<IDevice> _devices;
        private string _packupgradeStatus;

        #endregion

        #region Public properties

        public string PackName
        {
            get { return _packname; }
            set
            {
                _packname = value;
                OnPropertyChanged("PackName");
            }
        }

        /// <summary>
        /// Set by the per-row and select-all checkboxes. PackViewModel reads it to split the
        /// selected releases into install and uninstall lists.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string PackVersion
        {
            get { return _packversion; }
            set
            {
                _packversion = value;
                OnPropertyChanged("PackVersion");
              
            }
        }

        public string PackVersionString
        {
            get { return _packversionString; }
            set
            {
                _packversionString = value;
                OnPropertyChanged("PackVersionString");
            }
        }

        /// <summary>
        /// Only the New status produces visible text. Installed, NotInstalled, OldNotInstalled and
        /// any other value, including null, all give an empty string.
        /// </summary>
        public string UpgradeStatusText
        {
            get
            {
                string status = string.Empty;
                switch (PackUpgradeStatus)
                {
                    case "New":
                        status = "New";
                        break;

                    case "Installed":
                        break;

                    case "NotInstalled":
                        break;

                    case "OldNotInstalled":
                        break;

                    default:
                        status = "";
                        break;
                }
                return status;
            }
        }

        public string PackUpgradeStatus
        {
            get { return _packupgradeStatus; }
            set
            {
                _packupgradeStatus = value;
                OnPropertyChanged("PackUpgradeStatus");
                // UpgradeStatusText is computed from this value, so its binding is told to re-read
                // as well.
                OnPropertyChanged("UpgradeStatusText");
            }
        }

        public bool IsCMSISPackInstalled
        {
            get
            {
                // True only for the row whose PackName equals the fixed name tested here and whose
                // release status is Installed. Both comparisons are exact and case-sensitive.
                if (PackName == "CMSIS" && PackUpgradeStatus == "Installed")
                    return true;
                else
                    return false;
            }
        }        

        public string ImageFileLocation
        {
            get
            {
                // Any Action other than Install, including null, selects the uninstall image.
                return Action == "Install" ? "Images/Install_c.png" : "Images/UnInstall.png";
            }
        }

        public string Action
        {
            get { return _action; }
            set
            {
                _action = value;
                OnPropertyChanged("Action");
                // ImageFileLocation depends on Action, so its binding must be refreshed together
                // with it.
                OnPropertyChanged("ImageFileLocation");
            }
        }

        public string PDSCFilePath { get; set; }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public string ReleaseDate
        {
            get { return _releaseDate; }
            set
            {
                _releaseDate = value;
                OnPropertyChanged("ReleaseDate");
            }
        }
        public string ReleaseDescription
        {
            get { return _releaseDescription; }
            set
            {
                _releaseDescription = value;
                OnPropertyChanged("ReleaseDescription");
            }
        }

        public string PackUpdateStatusString
        {
            get { return _packUpdateStatus; }
            set
            {
                _packUpdateStatus = value;
                OnPropertyChanged("PackUpdateStatusString");
                // PackUpdateStatusColor is derived from this text and would go stale without the
                // second notification.
                OnPropertyChanged("PackUpdateStatusColor");
            }
        }
        
        /// <summary>
        /// Rows start expanded. PackViewModel overwrites this with its shared expanded flag after
        /// every rebuild.
        /// </summary>
        private Boolean _IsPackExpanded = true;
        public bool IsPackExpanded
        {
            get { return _IsPackExpanded; }
            set
            {
                _IsPackExpanded = value;
                OnPropertyChanged("IsPackExpanded");
            }
        }
        
        public Brush PackUpdateStatusColor
        {
            get
            {
                // The texts compared here equal Constants.UPTODATE_TEXT and
                // Constants.NEW_PACK_AVAILABLE_TEXT. Up to date is shown black and Not Installed
                // green. Everything else, including Update Available, an empty string or null, is
                // shown orange-red.
                if(_packUpdateStatus == "Up to date")
                    return Brushes.Black;
                
                if(_packUpdateStatus == "Not Installed")
                    return Brushes.Green;

                return Brushes.OrangeRed;
            }
        }
        public bool IsUpdateAvailable
        {
            get { return _isUpdateAvailable; }
            set
            {
                _isUpdateAvailable = value;
                OnPropertyChanged("IsUpdateAvailable");
            }
        }
        #endregion

        #region PropertyChanged Event
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The name defaults to null. WPF bindings treat a null property name as meaning that every
        /// property may have changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
    #endregion

}
