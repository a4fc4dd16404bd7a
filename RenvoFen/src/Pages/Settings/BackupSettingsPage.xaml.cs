/*
 * Shows the current user's backup folder and the AutoBackup and AutoDelete switches. Each change
 * is written at once to the database through UsersManager and to App.UserManager.User, which
 * DevicesPage reads when a backup starts.
 */
using System.Windows;
using System.Windows.Controls;
using RenvoFen.Class;
using RenvoFen.Model;
using RenvoFen.Resources;

namespace RenvoFen.Pages.Settings
{
    /// <summary>
    /// Interaction logic for BackupSettingsPage.xaml
    /// </summary>
    public partial class BackupSettingsPage : Page
    {
        public BackupSettingsPage()
        {
            InitializeComponent();
            UserModel user = App.UserManager.User;
            // A null BackupPath shows the app default, which is also the folder a backup uses
            // then.
            TXT_BackupPath.Text = user.BackupPath ?? App.defaultBackupPath;
            AutoBackupCheckbox.IsChecked = user.AutoBackup;
            AutoDeleteCheckbox.IsChecked = user.AutoDelete;
            // Only a user who may manage settings can change them.
            SettingsPanel.IsEnabled = user.ManageSettings;
        }

        private void ChangeBackupPathButton_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens on the folder shown. A cancelled dialog or a blank path changes
            // nothing.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = TXT_BackupPath.Text })
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK || string.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    return;
                }
                // LoginPage copies the admin's (Id 1) path to every other account at login, so the
                // path is saved there as well as for the current user.
                UsersManager.updateBackupPath(1, dialog.SelectedPath);
                UsersManager.updateBackupPath(App.UserManager.User.Id, dialog.SelectedPath);
                // The in-memory user is updated as well, because the pages read
                // App.UserManager.User rather than the database.
                App.UserManager.User.BackupPath = dialog.SelectedPath;
                TXT_BackupPath.Text = dialog.SelectedPath;
                MainWindow.ShowSnackbar(Messages.SettingsChanged);
            }
        }

        private void AutoBackupCheckbox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so only true counts as on and null reads as off.
            bool autoBackup = AutoBackupCheckbox.IsChecked == true;
            UsersManager.updateAutoBackup(App.UserManager.User.Id, autoBackup);
            App.UserManager.User.AutoBackup = autoBackup;
            MainWindow.ShowSnackbar(Messages.SettingsChanged);
        }

        private void AutoDeleteCheckbox_Click(object sender, RoutedEventArgs e)
        {
            bool autoDelete = AutoDeleteCheckbox.IsChecked == true;
            UsersManager.updateAutoDelete(App.UserManager.User.Id, autoDelete);
            App.UserManager.User.AutoDelete = autoDelete;
            MainWindow.ShowSnackbar(Messages.SettingsChanged);
        }
    }
}
