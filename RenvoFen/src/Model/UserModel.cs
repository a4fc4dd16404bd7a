/*
 * Bindable model of an app user. It holds an Id, a username, password and salt strings, a per-user
 * backup path, auto-backup and auto-delete options, and permission flags for viewing, exporting,
 * deleting, managing users, viewing logs and managing settings. Every setter stores the value and
 * raises PropertyChanged with the property name, without checking whether the value changed.
 * UserManager.User holds the logged-in instance, and EditUserWorkerArgs pairs an old and a new
 * copy.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenvoFen.Model
{
    public class UserModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            // The local copy keeps the null check and the call on the same delegate, even if a
            // handler is removed between them.
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Defaults are Id 0, null strings and every flag false, so a new UserModel grants no
        /// permission until flags are set.
        /// </summary>
        private int _id;
        private string _username;
        /// <summary>
        /// Plain strings: the class does no hashing of its own and stores exactly what it is given.
        /// </summary>
        private string _password;
        private string _salt;
        private bool _canView;
        private bool _canExport;
        private bool _canDelete;
        /// <summary>
        /// Per-user backup folder, null unless assigned.
        /// </summary>
        private string _backupPath;
        private bool _autoBackup;
        private bool _autoDelete;
        private bool _manageUsers;
        private bool _viewLogs;
        private bool _manageSettings;

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }
        public string Salt
        {
            get
            {
                return _salt;
            }
            set
            {
                _salt = value;
                OnPropertyChanged("Salt");
            }
        }
        public bool CanView
        {
            get
            {
                return _canView;
            }
            set
            {
                _canView = value;
                OnPropertyChanged("CanView");
            }
        }
        public bool CanExport
        {
            get
            {
                return _canExport;
            }
            set
            {
                _canExport = value;
                OnPropertyChanged("CanExport");
            }
        }
        public bool CanDelete
        {
            get
            {
                return _canDelete;
            }
            set
            {
                _canDelete = value;
                OnPropertyChanged("CanDelete");
            }
        }
        public string BackupPath
        {
            get
            {
                return _backupPath;
            }
            set
            {
                _backupPath = value;
                OnPropertyChanged("BackupPath");
            }
        }
        public bool AutoBackup
        {
            get
            {
                return _autoBackup;
            }
            set
            {
                _autoBackup = value;
                OnPropertyChanged("AutoBackup");
            }
        }
        public bool AutoDelete
        {
            get
            {
                return _autoDelete;
            }
            set
            {
                _autoDelete = value;
                OnPropertyChanged("AutoDelete");
            }
        }

        /// <summary>
        /// The permission flags are independent and none implies another. For example, ManageUsers
        /// true with CanView false still leaves viewing off.
        /// </summary>
        public bool ManageUsers
        {
            get
            {
                return _manageUsers;
            }
            set
            {
                _manageUsers = value;
                OnPropertyChanged("ManageUsers");
            }
        }

        public bool ViewLogs
        {
            get
            {
                return _viewLogs;
            }
            set
            {
                _viewLogs = value;
                OnPropertyChanged("ViewLogs");
            }
        }

        public bool ManageSettings
        {
            get
            {
                return _manageSettings;
            }
            set
            {
                _manageSettings = value;
                OnPropertyChanged("ManageSettings");
            }
        }
    }
}
