/*
 * Holds the logged-in user and a login flag. It raises PropertyChanged for bindings and a separate
 * UserChanged event for other listeners.
 */
using System;
using System.ComponentModel;
using RenvoFen.Model;

namespace RenvoFen.Managers
{
    public class UserManager : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<UserModel> UserChanged;

        private UserModel _user;
        public UserModel User
        {
            get
            {
                return _user;
            }
            set
            {
                _user = value;
                // UserChanged gets a null sender and the new user, which is null after logout.
                UserChanged?.Invoke(null, value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("User"));
            }
        }

        private bool _isLoggedIn;
        public bool isLoggedIn
        {
            get
            {
                return _isLoggedIn;
            }
            set
            {
                _isLoggedIn = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("isLoggedIn"));
            }
        }

        public void Logout()
        {
            // The flag is cleared before User becomes null, so UserChanged handlers already see
            // isLoggedIn as false.
            isLoggedIn = false;
            User = null;
        }
    }
}
