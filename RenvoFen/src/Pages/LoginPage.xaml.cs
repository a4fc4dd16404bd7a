/*
 * Drives the login screen: it builds the language picker, tracks whether a login may be started,
 * and runs the credential check on a BackgroundWorker. Typing in either box calls
 * checkIsLoginButtonDisabled, which sets the static isLoginButtonEnabled flag. A click or the
 * Enter key calls Login, which clears that flag, sets isLoggingIn and starts the worker.
 * LoginWorker_DoWork calls UsersManager.doLogin off the UI thread. LoginWorker_RunWorkerCompleted
 * then either stores the user and navigates to the devices page or shows an error, and afterwards
 * restores both flags. Both flags are static, so their values and change events are shared by
 * every LoginPage instance.
 */
using MaterialDesignMessageBox;
using MaterialDesignThemes.Wpf;
using RenvoFen.Class;
using RenvoFen.Dialogs;
using RenvoFen.Model;
using RenvoFen.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace RenvoFen.Pages
{
    public partial class LoginPage
    {
        /// <summary>
        /// Key is the two-letter language code and Value is the label shown in cmbLanguages.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> Languages { get; set; }

        public LoginPage()
        {
            this.Languages = new System.Collections.ObjectModel.ObservableCollection<KeyValuePair<string, string>>();

            List<CultureInfo> Cultures = CultureLabelResources.SupportedCultures;
            //Add the master culture: English, this is not present in the supportedculture List!
            this.Languages.Add(new KeyValuePair<string, string>("en", "English"));
            Cultures.ForEach(delegate (CultureInfo p)
            {
                // ToUpper with the culture itself applies that language's casing rules; for
                // example, a native name "français" gives "F" here and "Français" on the next
                // line.
                string FirstCharacter = p.NativeName.First().ToString().ToUpper(p);

                string CapitalizedNativeName = string.Concat(FirstCharacter, p.NativeName.Substring(1));
                // Entries are keyed by TwoLetterISOLanguageName so they can be matched against
                // CurrentUICulture below and passed to CultureInfo.GetCultureInfo when chosen.
                this.Languages.Add(new KeyValuePair<string, string>(p.TwoLetterISOLanguageName, CapitalizedNativeName));
            }
            );
            // The list is filled before InitializeComponent, but the combo box is wired only after
            // it, because cmbLanguages is null until then.
            InitializeComponent();
            this.cmbLanguages.ItemsSource = this.Languages;
            this.cmbLanguages.DisplayMemberPath = "Value";
            this.cmbLanguages.SelectedValuePath = "Key";
            // Preselects the entry whose key equals the current UI language; if no entry has that
            // code, nothing is selected.
            this.cmbLanguages.SelectedValue = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            this.KeyUp += LoginPage_KeyUp;

        }

        private void LoginPage_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter logs in only under the same condition that enables the button, and only while
            // no error dialog is marked open.
            if(isLoginButtonEnabled && e.Key == Key.Enter && !this.isDialogMessageOpen)
            {
                this.Login();
            }
        }

        /// <summary>
        /// Set by the completed handler while its error dialog is shown, and read by the Enter
        /// handler.
        /// </summary>
        private bool isDialogMessageOpen = false;

        private void checkIsLoginButtonDisabled()
        {
            // Either box can raise its change event while the other control is still null, so in
            // that case the flag is forced off instead of dereferencing the missing control.
            if (this.TXT_Password == null || this.TXT_Username == null)
            {
                isLoginButtonEnabled = false;
            }
            else if (this.TXT_Username.Text.Length > 0 && this.TXT_Password.Password.Length > 0)
            {
                isLoginButtonEnabled = true;
            }
            else
            {
                isLoginButtonEnabled = false;
            }
        }

        public static event System.EventHandler isLoginButtonEnabledChanged;

        private static bool _isLoginButtonEnabled;
        /// <summary>
        /// The setter raises the event with a null sender on every assignment, even when the value
        /// does not change.
        /// </summary>
        public static bool isLoginButtonEnabled
        {
            get { return _isLoginButtonEnabled; }
            set
            {
                _isLoginButtonEnabled = value;
                if (isLoginButtonEnabledChanged != null)
                    isLoginButtonEnabledChanged(null, EventArgs.Empty);
            }
        }

        public static event System.EventHandler isLoggingInChanged;

        private static bool _isLoggingIn;
        /// <summary>
        /// Follows the same pattern as isLoginButtonEnabled: it is true from the start of Login
        /// until the completed handler finishes.
        /// </summary>
        public static bool isLoggingIn
        {
            get { return _isLoggingIn; }
            set
            {
                _isLoggingIn = value;
                if (isLoggingInChanged != null)
                    isLoggingInChanged(null, EventArgs.Empty);
            }
        }


        private void LoginButton_Click(object sender, RoutedEventArgs e)
        {
            Login();
        }

        private void Login()
        {
            // Both values are read here on the UI thread, because the worker thread must not touch
            // the controls.
            string username = this.TXT_Username.Text;
            string password = this.TXT_Password.Password;

            isLoggingIn = true;
            // Clearing the enabled flag before the worker starts stops a second click or Enter
            // from starting a parallel login; the completed handler sets it back.
            isLoginButtonEnabled = false;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += LoginWorker_DoWork;
            worker.RunWorkerCompleted += LoginWorker_RunWorkerCompleted;

            LoginWorkerArgs loginWorkerArgs = new LoginWorkerArgs();
            loginWorkerArgs.Username = username;
            loginWorkerArgs.Password = password;

            worker.RunWorkerAsync(loginWorkerArgs);
        }

        /// <summary>
        /// BackgroundWorker raises this on the UI thread that started it, so controls and static
        /// state can be used directly. A null result means the login was rejected; a login that
        /// failed with an error shows that error instead.
        /// </summary>
        private async void LoginWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Reading e.Result throws when e.Error is set, so the error is checked first; both an
            // error and a non-UserModel result lead to the failure branch.
            UserModel user = e.Error == null ? e.Result as UserModel : null;
            if (user != null)
            {
                //backwards compatibility
                if (user.Username == "admin" && !user.ManageSettings)
                {
                    // The store is updated and the in-memory user is mirrored, so this session
                    // sees the new right without reloading.
                    UsersManager.updateManageSettings(user.Id, true);
                    user.ManageSettings = true;
                }

                //sync admin settings with any equipment account
                if (user.Username != "admin")
                {
                    // The admin account's BackupPath is copied to the user being logged in, both
                    // in the store and in the object kept for the session.
                    UserModel admin = UsersManager.getUserByUsername("admin");
                    if (admin.BackupPath != user.BackupPath)
                    {
                        UsersManager.updateBackupPath(user.Id, admin.BackupPath);
                        user.BackupPath = admin.BackupPath;

                    }
                }

                //login is successful, set user to store and navigate to next page
                App.UserManager.User = user;
                App.UserManager.isLoggedIn = true;
                MainWindow.mainFrame.Navigate(MainWindow.PageManager.GetPage("DevicesPage"));
            }
            else
            {
                // The flag stays set while the modal dialog is open and is cleared once the dialog
                // returns OK.
                isDialogMessageOpen = true;
                if(MaterialMessageBox.ShowDialog(e.Error?.Message ?? RenvoFen.Resources.Messages.IncorrectPassword, null, null, MessageBoxButton.OK, PackIconKind.Alert) == MessageBoxResult.OK)
                {
                    isDialogMessageOpen = false;
                }
                //Hack! wait a second to prevent brute force attack
                await System.Threading.Tasks.Task.Delay(1000);
            }
            // Reached after a success or after the failure delay, so after a failed login the
            // button stays disabled for that extra second.
            isLoggingIn = false;
            isLoginButtonEnabled = true;
        }

        private void LoginWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LoginWorkerArgs loginWorkerArgs = e.Argument as LoginWorkerArgs;

            // Runs on a pool thread; an exception thrown by doLogin arrives as e.Error in the
            // completed handler instead of escaping here.
            e.Result = UsersManager.doLogin(loginWorkerArgs.Username, loginWorkerArgs.Password);
        }

        private void TXT_Username_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            checkIsLoginButtonDisabled();
        }

        private void TXT_Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            checkIsLoginButtonDisabled();
        }

        private void ForgotPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.mainFrame.Navigate(new LoginViaMasterPage());
        }

        private void cmbLanguages_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The chosen code is saved first, and both culture assignments below read it back from
            // the settings.
            RenvoFen.Properties.Settings.Default.Language = this.cmbLanguages.SelectedValue.ToString();
            RenvoFen.Properties.Settings.Default.Save();
            RenvoFen.Class.WpfLocalizationWithMultipleResourceManagers.TranslationSource.Instance.CurrentCulture =                 System.Globalization.CultureInfo.GetCultureInfo(RenvoFen.Properties.Settings.Default.Language);
            // CurrentUICulture is updated as well, so the preselection in the next LoginPage
            // constructor matches the saved choice.
            CultureInfo.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(RenvoFen.Properties.Settings.Default.Language);
        }
    }
}
