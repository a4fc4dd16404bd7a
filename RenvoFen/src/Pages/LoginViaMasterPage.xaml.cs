/*
 * Offers a second way to sign in, where a fixed master password logs in as the admin account.
 * Static enabled and logging-in flags, each raising its event on set, follow the username and
 * password boxes and the login progress. A matching password loads the admin user, grants it
 * settings rights if it lacks them, stores it on App.UserManager and moves to the users page;
 * otherwise an error dialog is shown. A separate button returns to a new LoginPage.
 */
using MaterialDesignMessageBox;
using MaterialDesignThemes.Wpf;
using CYRITRA.WPF.PageManager;
using RenvoFen.Class;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RenvoFen.Pages
{
    /// <summary>
    /// Interaction logic for LoginViaMasterPage.xaml
    /// </summary>
    public partial class LoginViaMasterPage : Page
    {
        private static bool _isLoginButtonEnabled = false;
        public static event EventHandler isLoginButtonEnabledChanged;
        /// <summary>
        /// This flag is static and shared across instances, and each set raises the event with a
        /// null sender whether or not the value changed.
        /// </summary>
        public static bool isLoginButtonEnabled
        {
            get { return _isLoginButtonEnabled; }
            set
            {
                _isLoginButtonEnabled = value;
                isLoginButtonEnabledChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        private static bool _isLoggingIn = false;
        public static event EventHandler isLoggingInChanged;
        public static bool isLoggingIn
        {
            get { return _isLoggingIn; }
            set
            {
                _isLoggingIn = value;
                isLoggingInChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public LoginViaMasterPage()
        {
            InitializeComponent();
        }

        private void TXT_Username_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkIsLoginButtonDisabled();
        }

        private void TXT_Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            checkIsLoginButtonDisabled();
        }

        private void checkIsLoginButtonDisabled()
        {
            // The boxes may be null when a change event fires during InitializeComponent, and the
            // button is kept disabled then.
            if (TXT_Password == null || TXT_Username == null)
            {
                isLoginButtonEnabled = false;
                return;
            }
            if (TXT_Username.Text.Length > 0 && TXT_Password.Password.Length > 0)
            {
                isLoginButtonEnabled = true;
                return;
            }
            isLoginButtonEnabled = false;
        }

        private void GoBackToLoginButton_Click(object sender, RoutedEventArgs e)
        {
            // This navigates to a fresh LoginPage instance rather than one taken from the page
            // manager.
            MainWindow.mainFrame.Navigate(new LoginPage());
        }

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            isLoggingIn = true;
            // The entered password is compared to a fixed string, and the username box plays no
            // part in this check.
            if (TXT_Password.Password == "MASTER_PASSWORD_PLACEHOLDER")
            {
                var adminUser = UsersManager.getUserByUsername("admin");
                // A missing admin account is reported to the user as an incorrect password.
                if (adminUser != null)
                {
                    if (!adminUser.ManageSettings)
                    {
                        UsersManager.updateManageSettings(adminUser.Id, true);
                        adminUser.ManageSettings = true;
                    }
                    App.UserManager.User = adminUser;
                    App.UserManager.isLoggedIn = true;
                    MainWindow.mainFrame.Navigate(MainWindow.PageManager.GetPage("UsersPage"));
                }
                else
                {
                    MaterialMessageBox.ShowDialog(RenvoFen.Resources.Messages.IncorrectPassword, null, null, MessageBoxButton.OK, PackIconKind.Alert);
                }
                // Both flags are reset after either admin branch, and since the check runs
                // synchronously on the UI thread, isLoggingIn is true only briefly.
                isLoggingIn = false;
                isLoginButtonEnabled = true;
            }
            else
            {
                MaterialMessageBox.ShowDialog(RenvoFen.Resources.Messages.InvalidMasterPassword, null, null, MessageBoxButton.OK, PackIconKind.Alert);
                // Only isLoggingIn is reset here, while isLoginButtonEnabled keeps its current
                // value.
                isLoggingIn = false;
            }
        }
    }
}
