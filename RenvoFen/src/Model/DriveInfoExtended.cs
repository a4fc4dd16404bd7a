/*
 * Internal bindable record of one drive: device ID, letter, type, readiness and volume label, each
 * raising PropertyChanged on every set.
 */
using System.ComponentModel;
using System.IO;

namespace RenvoFen.Model
{
    /// <summary>
    /// Has no access modifier, so the class is visible only inside this assembly.
    /// </summary>
    class DriveInfoExtended : INotifyPropertyChanged
    {
        private string _deviceID;
        private string _driveLetter;
        private DriveType _driveType;
        private bool _isReady;
        private string _volumeLabel;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed by another thread
            // between the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public string DeviceID
        {
            get
            {
                return _deviceID;
            }
            set
            {
                _deviceID = value;
                OnPropertyChanged("DeviceID");
            }
        }
        public string DriveLetter
        {
            get
            {
                return _driveLetter;
            }
            set
            {
                _driveLetter = value;
                OnPropertyChanged("DriveLetter");
            }
        }
        public DriveType DriveType
        {
            get
            {
                return _driveType;
            }
            set
            {
                _driveType = value;
                OnPropertyChanged("DriveType");
            }
        }
        /// <summary>
        /// Stored as given, so it is a snapshot and is not refreshed when the drive's state
        /// changes.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return _isReady;
            }
            set
            {
                _isReady = value;
                OnPropertyChanged("IsReady");
            }
        }
        public string VolumeLabel
        {
            get
            {
                return _volumeLabel;
            }
            set
            {
                _volumeLabel = value;
                OnPropertyChanged("VolumeLabel");
            }
        }
        
    }
}
