/*
 * Bindable model of one connected recording device and its drive. It holds identity (serial
 * number, device ID, model), drive details (letter, label, type), a video count, a device
 * password, a native handle and backup progress (state, current file, completion and cancel
 * flags). Each setter stores the value and raises PropertyChanged with the property name, even
 * when the value is unchanged, so the UI refreshes on every assignment. EnableSettings depends on
 * SettingsModal, so SettingsModal must be set first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;

namespace RenvoFen.Model
{
    public class DeviceDrive : INotifyPropertyChanged
    {
        /// <summary>
        /// Type of the settings dialog for this device. It is null when the device has none, and
        /// then EnableSettings is forced to false.
        /// </summary>
        private Type _settingsModal;
        private string _devicePassword;
        private string _serialNumber;
        private string _driveName;
        private DriveType _driveType;
        private string _volumeLabel;
        private string _driveCharacter;
        private int _videoCount;
        private string _deviceId;
        private string _deviceModelName;
        private bool _isAutoBackupCompleted;
        /// <summary>
        /// Cancel request for this device's backup. It is only a stored flag and stops nothing by
        /// itself.
        /// </summary>
        private bool _cancelBackupFlag;
        private DeviceBackupState _deviceBackupState;
        private string _currentBackupFile;
        private bool _enableSettings;
        private IntPtr _deviceHandle;
        public Type SettingsModal
        {
            get
            {
                return _settingsModal;
            }
            set
            {
                _settingsModal = value;
                OnPropertyChanged("SettingsModal");
            }
        }
        public string DevicePassword
        {
            get
            {
                return _devicePassword;
            }
            set
            {
                _devicePassword = value;
                OnPropertyChanged("DevicePassword");
            }
        }
        public string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
            set
            {
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }
        public string DriveName
        {
            get
            {
                return _driveName;
            }
            set
            {
                _driveName = value;
                OnPropertyChanged("DriveName");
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
        public string DriveCharacter
        {
            get
            {
                return _driveCharacter;
            }
            set
            {
                _driveCharacter = value;
                OnPropertyChanged("DriveCharacter");
            }
        }
        public int VideoCount
        {
            get
            {
                return _videoCount;
            }
            set
            {
                _videoCount = value;
                OnPropertyChanged("VideoCount");
            }
        }
        public string DeviceID
        {
            get
            {
                return _deviceId;
            }
            set
            {
                _deviceId = value;
                OnPropertyChanged("DeviceID");
            }
        }
        public string DeviceModelName
        {
            get
            {
                return _deviceModelName;
            }
            set
            {
                _deviceModelName = value;
                OnPropertyChanged("DeviceModelName");
            }
        }
        public bool IsAutoBackupCompleted
        {
            get
            {
                return _isAutoBackupCompleted;
            }
            set
            {
                _isAutoBackupCompleted = value;
                OnPropertyChanged("IsAutoBackupCompleted");
            }
        }
        public bool CancelBackupFlag
        {
            get
            {
                return _cancelBackupFlag;
            }
            set
            {
                _cancelBackupFlag = value;
                OnPropertyChanged("CancelBackupFlag");
            }
        }
        public DeviceBackupState DeviceBackupState
        {
            get
            {
                return _deviceBackupState;
            }
            set
            {
                _deviceBackupState = value;
                OnPropertyChanged("DeviceBackupState");
            }
        }
        public string CurrentBackupFile
        {
            get
            {
                return _currentBackupFile;
            }
            set
            {
                _currentBackupFile = value;
                OnPropertyChanged("CurrentBackupFile");
            }
        }
        /// <summary>
        /// Takes the assigned value only while SettingsModal is set; with no settings dialog it
        /// stays false. The check runs at assignment time, so setting SettingsModal later does not
        /// turn it on. For example, with SettingsModal null, assigning EnableSettings = true gives
        /// false, and it stays false after SettingsModal is set until EnableSettings is assigned
        /// again.
        /// </summary>
        public bool EnableSettings
        {
            get
            {
                return _enableSettings;
            }
            set
            {
                if (SettingsModal != null)
                {
                    _enableSettings = value;
                }
                else
                {
                _enableSettings = false;
                }
                // Notifies even when a requested true was turned into false, so bound controls
                // read the real value.
                OnPropertyChanged("EnableSettings");
            }
        }
        public IntPtr DeviceHandle
        {
            get
            {
                return _deviceHandle;
            }
            set
            {
                _deviceHandle = value;
                OnPropertyChanged("DeviceHandle");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the calling thread. Property names are passed as string literals, so a renamed
        /// property needs its string updated or bindings stop refreshing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
