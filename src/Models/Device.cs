/*
 * Bindable description of one device, filled by PackViewModel from the device provider for the
 * pack release currently selected. Every property setter except BookList raises PropertyChanged
 * with that property's own name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TeltarexPackManagerWrapper;

namespace PackManager.Models
{
    public class Device : INotifyPropertyChanged
    {
        #region Private fields
        private string _devicename;
        private string _family;
        private string _architecture;
        private string _description;
        #endregion

        #region public properties
        public string DeviceName
        {
            get { return _devicename; }
            set
            {
                _devicename = value;
                OnPropertyChanged("DeviceName");
            }
        }

        public string Family
        {
            get { return _family; }
            set
            {
                _family = value;
                OnPropertyChanged("Family");
            }
        }

        public string Architecture
        {
            get { return _architecture; }
            set
            {
                _architecture = value;
                OnPropertyChanged("Architecture");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Plain auto-property that raises no change notification, so it is set once when
        /// PackViewModel builds the Device.
        /// </summary>
        public IEnumerable<IBook> BookList { get; set; }
        #endregion

        #region PropertyChanged Event
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
