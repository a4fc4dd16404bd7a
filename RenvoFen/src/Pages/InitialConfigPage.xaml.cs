/*
 * Lets the first user set the admin password and choose the interface language. Typing in the
 * username or password box recomputes a static enabled flag, and other code can follow that flag
 * through its change event. Clicking login checks the password against its retype, then a
 * BackgroundWorker sets the initial password and logs in as admin off the UI thread. On completion
 * a returned UserModel is given settings rights, stored on App.UserManager, and the frame moves to
 * the devices page; any other result shows an error. Choosing a language saves it and switches the
 * translation source and UI culture.
 */
using MaterialDesignMessageBox;
using MaterialDesignThemes.Wpf;
using CYRITRA.WPF.PageManager;
using RenvoFen.Class;
using RenvoFen.Model;
using RenvoFen.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RenvoFen.Pages
{
    /// <summary>
    /// Interaction logic for InitialConfigPage.xaml
    /// </summary>
    public partial class InitialConfigPage : Page
    {
        private static bool _isLoginButtonEnabled = false;
        public ObservableCollection<KeyValuePair<string, string>> Languages { get; set; }
        public static event EventHandler isLoginButtonEnabledChanged;
        /// <summary>
        /// The setter raises isLoginButtonEnabledChanged with a null sender on every set, even when
        /// the value is unchanged, because the state is static and shared by every instance of the
        /// page.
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
        /// <summary>
        /// This is true while the background login runs and false once it completes, and like the
        /// flag above it fires its event on each set.
        /// </summary>
        public static bool isLoggingIn
        {
            get { return _isLoggingIn; }
            set
            {
                _isLoggingIn = value;
                isLoggingInChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public InitialConfigPage()
        {
            // English is added first under "en", then one entry per supported culture keyed by its
            // two-letter code, so SelectedValue can be matched against the current UI culture.
            Languages = new ObservableCollection<KeyValuePair<string, string>>();
            var languages = CultureLabelResources.SupportedCultures;
            Languages.Add(new KeyValuePair<string, string>("en", "English"));
            languages.ForEach((p) =>
            {
                // This upper-cases the first letter of the native name using that culture's casing
                // rules, so for example "français" becomes "Français".
                var languageName = p.NativeName.First().ToString().ToUpper(p) + p.NativeName.Substring(1);
                Languages.Add(new KeyValuePair<string, string>(p.TwoLetterISOLanguageName, languageName));
            });
            InitializeComponent();

            cmbLanguages.ItemsSource = Languages;
            cmbLanguages.DisplayMemberPath = "Value";
            cmbLanguages.SelectedValuePath = "Key";
            // This preselects the entry whose key equals the current UI culture's two-letter code,
            // and if no key matches, nothing is selected.
            cmbLanguages.SelectedValue = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToString();
        }

        private void checkIsLoginButtonDisabled()
        {
            // The boxes can be null if a change event fires before InitializeComponent has created
            // both of them, and the button stays disabled in that case.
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

        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            // The account name is always "admin", so the username box only affects whether the
            // button is enabled.
            var username = "admin";
            var password = TXT_Password.Password;
            // A mismatched retype returns before any flag changes, so the button stays enabled for
            // another try.
            if (TXT_Password.Password != TXT_Repassword.Password)
            {
                MaterialMessageBox.ShowDialog(RenvoFen.Resources.Messages.PasswordMismatch, null, null, MessageBoxButton.OK, PackIconKind.Alert);
                return;
            }

            // Both flags are flipped before the worker starts, so the button reads as disabled for
            // the whole run, and the completed handler restores them.
            isLoggingIn = true;
            isLoginButtonEnabled = false;
            var loginWorker = new BackgroundWorker();
            loginWorker.DoWork += LoginWorker_DoWork;
            loginWorker.RunWorkerCompleted += LoginWorker_RunWorkerCompleted;
            LoginWorkerArgs args = new LoginWorkerArgs()
            {
                Username = username,
                Password = password
            };
            loginWorker.RunWorkerAsync(args);
        }

        private void LoginWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Result is a UserModel only when setInitialPassword succeeded and doLogin returned a
            // user, and a failed setup leaves Result unset, which falls to the error branch.
            if (e.Result is UserModel user)
            {
                // The settings right is written both to storage and to the in-memory object, so
                // the stored user and App.UserManager agree.
                if (!user.ManageSettings)
                {
                    UsersManager.updateManageSettings(user.Id, true);
                    user.ManageSettings = true;
                }
                App.UserManager.User = user;
                App.UserManager.isLoggedIn = true;
                MainWindow.mainFrame.Navigate(MainWindow.PageManager.GetPage("DevicesPage"));
            }
            else
            {
                MaterialMessageBox.ShowDialog("Failed to login.");
            }
            // The flags are reset on both outcomes, so a failed attempt can be retried.
            isLoggingIn = false;
            isLoginButtonEnabled = true;
        }

        private void LoginWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as LoginWorkerArgs;
            // This runs on the worker thread, and login is attempted only after the initial
            // password was stored, always for the "admin" account.
            if (UsersManager.setInitialPassword(args.Password))
            {                
                e.Result = UsersManager.doLogin("admin", args.Password);
            }
        }

        private void TXT_Username_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkIsLoginButtonDisabled();
        }

        private void TXT_Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            checkIsLoginButtonDisabled();
        }

        private void cmbLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The choice is saved to settings so it persists, then applied to both the translation
            // source and CurrentUICulture so bound labels and later resource lookups use the new
            // language.
            Properties.Settings.Default.Language = cmbLanguages.SelectedValue.ToString();
            Properties.Settings.Default.Save();
            Class.WpfLocalizationWithMultipleResourceManagers.TranslationSource.Instance.CurrentCulture = CultureInfo.GetCultureInfo(Properties.Settings.Default.Language);
            CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(Properties.Settings.Default.Language);
        }
    }
}
