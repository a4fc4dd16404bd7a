/*
 * Extends MediaToolkit's MediaFile with bindable display fields for a video. These are creation,
 * modification and media dates as strings, device name and ID, who made the backup, thumbnail
 * state, and selection and fullscreen flags. Those setters raise PropertyChanged on every
 * assignment. Thumbnail and LatLongs are plain auto-properties, so replacing them raises no
 * notification.
 */
using MediaToolkit.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenvoFen.Model
{
    public class MediaFileExtended : MediaFile, INotifyPropertyChanged
    {
        /// <summary>
        /// Dates are kept as preformatted strings, so sorting or comparing them is textual, not
        /// chronological.
        /// </summary>
        private string _dateCreated;
        private string _dateModified;
        private string _mediaCreated;
        private string _deviceName;
        private string _deviceID;
        private string _backupBy;
        private ThumbnailGenerationState _thumbnailGenerationState;
        private bool _isSelected;
        private bool _isFullscreen;
        /// <summary>
        /// A separate MediaFile for this video's thumbnail. Assigning it notifies nothing, so
        /// bindings see a new value only when they read it again.
        /// </summary>
        public MediaFile Thumbnail { get; set; }
        /// <summary>
        /// Starts empty rather than null, so callers can add entries without a null check.
        /// </summary>
        public List<string[]> LatLongs { get; set; } = new List<string[]>();
        public string DateCreated
        {
            get
            {
                return _dateCreated;
            }
            set
            {
                _dateCreated = value;
                OnPropertyChanged("DateCreated");
            }
        }
        public string DateModified
        {
            get
            {
                return _dateModified;
            }
            set
            {
                _dateModified = value;
                OnPropertyChanged("DateModified");
            }
        }
        public string MediaCreated
        {
            get
            {
                return _mediaCreated;
            }
            set
            {
                _mediaCreated = value;
                OnPropertyChanged("MediaCreated");
            }
        }
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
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
        public string BackupBy
        {
            get
            {
                return _backupBy;
            }
            set
            {
                _backupBy = value;
                OnPropertyChanged("BackupBy");
            }
        }
        /// <summary>
        /// Raises PropertyChanged so a bound item updates as the thumbnail state moves on.
        /// </summary>
        public ThumbnailGenerationState ThumbnailGenerationState
        {
            get
            {
                return _thumbnailGenerationState;
            }
            set
            {
                _thumbnailGenerationState = value;
                OnPropertyChanged("ThumbnailGenerationState");
            }
        }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public bool IsFullscreen
        {
            get
            {
                return _isFullscreen;
            }
            set
            {
                _isFullscreen = value;
                OnPropertyChanged("IsFullscreen");
            }
        }
        /// <summary>
        /// The file name defaults to null and goes straight to MediaFile's constructor; nothing
        /// else is set up here.
        /// </summary>
        public MediaFileExtended(string filename = null) : base(filename)
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised on the calling thread, so a setter run off the UI thread also notifies from that
        /// thread.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
