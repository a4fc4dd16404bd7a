/*
 * Shows the settings section as a list beside an inner frame, where selecting an entry navigates
 * SettingsFrame to a new instance of that entry's page.
 */
using MaterialDesignMessageBox;
using CYRITRA.WPF.PageManager.Base;
using RenvoFen.Class;
using RenvoFen.Model;
using RenvoFen.Pages.Settings;
using RenvoFen.Resources;
using System.Windows;
using System.Windows.Controls;

namespace RenvoFen.Pages
{
    public partial class SettingsPage : BaseWPFPage
    {
        public SettingsPage()
        {
            InitializeComponent();

            // Preselects the first list entry when the page opens.
            SettingsListView.SelectedItem = SettingsListView.Items.GetItemAt(0);

            // The users and logs entries are visible only when the logged-in user has ManageUsers
            // or ViewLogs respectively.
            if (!App.UserManager.User.ManageUsers)
                UsersSettingsListViewItem.Visibility = Visibility.Collapsed;
            else
                UsersSettingsListViewItem.Visibility = Visibility.Visible;

            if (!App.UserManager.User.ViewLogs)
                UserLogsListViewItem.Visibility = Visibility.Collapsed;
            else
                UserLogsListViewItem.Visibility = Visibility.Visible;
        }

        public void BackupSettingsListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // A new page object is created on every selection, so no sub-page instance is reused
            // between selections.
            this.SettingsFrame.Navigate(new BackupSettingsPage());
        }

        private void UsersSettingsListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            this.SettingsFrame.Navigate(new UsersPage());
        }

        private void UserLogsListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            this.SettingsFrame.Navigate(new UserLogs());
        }
    }
}
