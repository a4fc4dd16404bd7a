/*
 * Lists user accounts and lets the logged-in user add, edit and delete them and switch their
 * permission flags. loadUsers fetches the accounts from UsersManager and binds them to
 * ListViewUsers. When the logged-in user's Id is not 1, the account with Id 1 is removed from the
 * list first, and DeleteButton_Click refuses to delete it as well. Each checkbox handler writes a
 * single flag for its row straight to UsersManager, while add, edit and delete reload the whole
 * list afterwards. handleListViewResize keeps the first column filling the width the other columns
 * leave.
 */
using MaterialDesignMessageBox;
using CYRITRA.WPF.PageManager.Base;
using RenvoFen.Class;
using RenvoFen.Dialogs;
using RenvoFen.Model;
using RenvoFen.Resources;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace RenvoFen.Pages
{
    public partial class UsersPage : BaseWPFPage
    {

        /// <summary>
        /// Rows shown in ListViewUsers; the list is replaced as a whole by every loadUsers call.
        /// </summary>
        private List<UserModel> users;
        public UsersPage()
        {

            InitializeComponent();
            loadUsers();

        }

        private void loadUsers()
        {
            // Each call fetches a fresh list and reassigns ItemsSource, which is how add, edit and
            // delete refresh the grid.
            this.users = UsersManager.getUsers();
            //if logged user is not master (id 1), remove master account from set to prevent removal of accounts
            if (App.UserManager.User.Id != 1)
            {
                int index = users.FindIndex(user => user.Id == 1);
                users.RemoveAt(index);
            }

            this.ListViewUsers.ItemsSource = users;
        }

        private void ListViewUsers_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width changes matter; height changes leave the columns alone.
            if (e.WidthChanged)
            {
                handleListViewResize();
            }
        }

        private void ListViewUsers_Loaded(object sender, RoutedEventArgs e)
        {
            // Also runs on Loaded, since the presenter width and the columns' actual widths are
            // known only after layout.
            handleListViewResize();
        }

        /// <summary>
        /// Makes the first column fill the width the other columns leave: it starts at the
        /// presenter's width, and each other column's actual width plus 5 is subtracted. For
        /// example, a width of 800 with columns of 100 and 150 gives 800 - 105 - 155 = 540.
        /// </summary>
        private void handleListViewResize()
        {
            GridView gv = ListViewUsers.View as GridView;
            // Expects the first visual child of the ListView template to be a ScrollViewer;
            // otherwise the method does nothing.
            ScrollViewer scrollViewer = VisualTreeHelper.GetChild(ListViewUsers, 0) as ScrollViewer;
            if (scrollViewer != null)
            {
                var content = scrollViewer.Content as ItemsPresenter;
                // Check that the size of the sender is not zero!
                if (content != null && content.ActualWidth > 0)
                {
                    gv.Columns[0].Width = content.ActualWidth;

                    for (int i = 1; i < gv.Columns.Count; ++i)
                    {
                        double columnWidth = gv.Columns[i].ActualWidth + 5;
                        if (columnWidth > 0)
                        {
                            // Every time, subtract each other column's width from the first column.
                            gv.Columns[0].Width -= columnWidth;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every checkbox handler follows this shape: the row's UserModel comes from the checkbox
        /// DataContext, the flag is written at once for that Id, and a snackbar confirms it, with
        /// no separate save step.
        /// </summary>
        private void CanViewCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateCanView(user.Id, true);

            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.ViewPrivilegeUpdated);
        }

        private void CanViewCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateCanView(user.Id, false);

            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.ViewPrivilegeUpdated);
        }

        /// <summary>
        /// The CanView, CanExport and CanDelete pairs differ only in the flag written and the
        /// snackbar text.
        /// </summary>
        private void CanExportCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateCanExport(user.Id, true);
            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.ExportPrivilegeUpdated);
        }

        private void CanExportCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateCanExport(user.Id, false);
            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.ExportPrivilegeUpdated);
        }

        private void CanDeleteCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateCanDelete(user.Id, true);
            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.DeletePrivilegeUpdated);
        }

        private void CanDeleteCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateCanDelete(user.Id, false);
            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.DeletePrivilegeUpdated);
        }

        private void AddNewUserButton_Click(object sender, RoutedEventArgs e)
        {
            // Passing false and null opens the dialog in add mode; the list reloads only when the
            // dialog returns true.
            AddNewUserWindow addNewUserWindow = new AddNewUserWindow(false, null);
            if (addNewUserWindow.ShowDialog() == true)
            {
                MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.UserAdded);
                loadUsers();
            }
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The row's user comes from the button's DataContext.
            UserModel user = (sender as Button).DataContext as UserModel;
            MessageBoxResult messageBoxResult = MaterialMessageBox.ShowDialog(RenvoFen.Resources.Messages.DeletingUserText, null, RenvoFen.Resources.Messages.DeletingUser, MessageBoxButton.YesNo);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                // The Id 1 check runs after the confirmation, so the user is asked first and only
                // then told that this account cannot be deleted.
                if (user.Id == 1)
                {
                    MaterialMessageBox.ShowDialog(RenvoFen.Resources.Messages.NotDeleteMaster, null, null, MessageBoxButton.OK, MaterialDesignThemes.Wpf.PackIconKind.Alert);
                    return;
                }

                // A false return from deleteUser is reported with the DeleteOnlyAdmin message, and
                // the list is left as it is.
                if (UsersManager.deleteUser(user.Id))
                {
                    MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.UserDeleted);

                    loadUsers();
                }
                else
                    MaterialMessageBox.ShowDialog(RenvoFen.Resources.Messages.DeleteOnlyAdmin, null, null, MessageBoxButton.OK, MaterialDesignThemes.Wpf.PackIconKind.Alert);

            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            // Passing true with the row's model opens the same dialog in edit mode.
            AddNewUserWindow addNewUserWindow = new AddNewUserWindow(true, (sender as Button).DataContext as UserModel);
            if (addNewUserWindow.ShowDialog() == true)
            {
                MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.UserUpdated);
                loadUsers();
            }
        }

        private void ManageUsersCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            // This flag decides who can reach this page, since SettingsPage shows the users entry
            // only when ManageUsers is set.
            UsersManager.updateManageUsers(user.Id, true);
            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.ManageUsersPrivilegeUpdated);
        }

        private void ManageUsersCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateManageUsers(user.Id, false);
            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.ManageUsersPrivilegeUpdated);
        }

        private void ViewLogsCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateViewLogs(user.Id, true);
            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.ManageUsersPrivilegeUpdated);
        }

        private void ViewLogsCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateViewLogs(user.Id, false);
            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.ManageUsersPrivilegeUpdated);
        }

        private void ManageSettingsCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateManageSettings(user.Id, false);
            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.ManageUsersPrivilegeUpdated);
        }

        /// <summary>
        /// ManageSettings is the same right that LoginWorker_RunWorkerCompleted switches on for the
        /// account named "admin" at login, so clearing it for that account does not last past its
        /// next login.
        /// </summary>
        private void ManageSettingsCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            UserModel user = cb.DataContext as UserModel;
            UsersManager.updateManageSettings(user.Id, true);
            MainWindow.ShowSnackbar(RenvoFen.Resources.Messages.ManageUsersPrivilegeUpdated);
        }
    }
}
