/*
 * Runs a dialog that either creates a user or edits an existing one, depending on the constructor
 * arguments. A button click validates the form and builds a UserModel. It then starts a background
 * worker that checks the username through UsersManager. That worker's completed handler starts a
 * second worker that saves the user. The save result becomes DialogResult, which closes a window
 * opened with ShowDialog. Add and edit each use their own pair of workers, and the user being
 * edited is held in editModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using RenvoFen.Resources;
using RenvoFen.Class;
using RenvoFen.Model;

namespace RenvoFen.Dialogs
{
    /// <summary>
    /// Interaction logic for AddNewUserWindow.xaml
    /// </summary>
    public partial class AddNewUserWindow : Window
    {
        /// <summary>
        /// Static backing field, so one processing flag is shared by every instance of the dialog.
        /// </summary>
        private static bool _isProcessing;

        /// <summary>
        /// Each set raises the static IsProcessingChanged with a null sender, even when the value
        /// is unchanged.
        /// </summary>
        public static bool isProcessing
        {
            get
            {
                return _isProcessing;
            }
            set
            {
                _isProcessing = value;
                IsProcessingChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each worker is started only by a click or by the completed handler of its check worker.
        /// So both add and edit run as a name check followed by a save.
        /// </summary>
        BackgroundWorker addUserWorker = new BackgroundWorker();
        BackgroundWorker checkUserExistsWorkerForAdd = new BackgroundWorker();
        BackgroundWorker checkUserExistsWorkerForEdit = new BackgroundWorker();
        BackgroundWorker editUserWorker = new BackgroundWorker();

        public static event EventHandler IsProcessingChanged;
        bool isEditMode = false;
        /// <summary>
        /// Stays null in add mode, and also when edit mode is requested without a model.
        /// </summary>
        UserModel editModel = null;

        public AddNewUserWindow(bool isEditMode = false, UserModel editModel = null)
        {
            InitializeComponent();
            this.addUserWorker.DoWork += addUserWorker_DoWork;
            this.addUserWorker.RunWorkerCompleted += addUserWorker_RunWorkerCompleted;

            this.editUserWorker.DoWork += editUserWorker_DoWork;
            this.editUserWorker.RunWorkerCompleted += editUserWorker_RunWorkerCompleted;

            this.checkUserExistsWorkerForAdd.DoWork += checkUserExistsWorkerForAdd_DoWork;
            this.checkUserExistsWorkerForAdd.RunWorkerCompleted += checkUserExistsWorkerForAdd_RunWorkerCompleted;

            this.checkUserExistsWorkerForEdit.DoWork += checkUserExistsWorkerForEdit_DoWork;
            this.checkUserExistsWorkerForEdit.RunWorkerCompleted += checkUserExistsWorkerForEdit_RunWorkerCompleted;

            this.isEditMode = isEditMode;

           

            // Edit mode needs both the flag and a model. With isEditMode true and a null model,
            // the window is set up for adding, but isEditMode keeps its true value.
            if (isEditMode && editModel != null)
            {
                this.editModel = editModel;
                this.Title = Labels.EditUser;
                // In edit mode the window is 540 high, and the password hint is shown.
                this.MaxHeight = 540;
                this.Height = 540;

                
                this.PasswordHint.Visibility = Visibility.Visible;

                this.AddUserButton.Visibility = Visibility.Hidden;
                this.EditUserButton.Visibility = Visibility.Visible;

                // The password boxes are not filled. On save in edit mode, an empty password is
                // sent as null.
                this.TXT_Username.Text = editModel.Username;
                this.CanDeleteCheckbox.IsChecked = editModel.CanDelete;
                this.CanExportCheckbox.IsChecked = editModel.CanExport;
                this.CanViewCheckbox.IsChecked = editModel.CanView;
                this.ManageUsersCheckbox.IsChecked = editModel.ManageUsers;

                this.ViewLogsCheckbox.IsChecked = editModel.ViewLogs;
                this.ManageSettingsCheckbox.IsChecked = editModel.ManageSettings;

            }
            else
            {
                this.Title = Labels.AddNewUser;
                this.AddUserButton.Visibility = Visibility.Visible;
                this.EditUserButton.Visibility = Visibility.Hidden;
                this.PasswordHint.Visibility = Visibility.Collapsed;


            }
        }

        private void checkUserExistsWorkerForEdit_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null result means the name is taken, so nothing is saved and the dialog stays
            // open.
            var result = e.Result as EditUserWorkerArgs;
            if (result != null)
            {
                editUserWorker.RunWorkerAsync(result);
            }
            
        }

        private void checkUserExistsWorkerForEdit_DoWork(object sender, DoWorkEventArgs e)
        {
            // The name counts as taken only when another user holds it. Example: leaving the name
            // unchanged passes even though the lookup finds a user, while renaming to another
            // existing user's name stops the save.
            var userByUsername = UsersManager.getUserByUsername((e.Argument as EditUserWorkerArgs).NewModel.Username);
            if (userByUsername != null && ((e.Argument as EditUserWorkerArgs).NewModel.Username != (e.Argument as EditUserWorkerArgs).OldModel.Username))
            {
                // e.Result is null when the name is taken, so the completed handler does not start
                // the save. The message box is shown on the UI thread.
                Dispatcher.Invoke(() => MaterialDesignMessageBox.MaterialMessageBox.ShowDialog(Messages.UserAlreadyExist, null, null, MessageBoxButton.OK, MaterialDesignThemes.Wpf.PackIconKind.Dangerous));
                e.Result = null;
            }
            else
            {
                e.Result = e.Argument;
            }
        }

        private void editUserWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Convert.ToBoolean turns the object returned by updateUser into the dialog result. A
            // null result gives false, which still closes a modal window.
            this.DialogResult = Convert.ToBoolean(e.Result);
        }

        private void editUserWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as EditUserWorkerArgs;
           
               
            
            // Runs on the worker thread. The result is read in editUserWorker_RunWorkerCompleted
            // on the UI thread.
            e.Result = UsersManager.updateUser(args);
        }

        private void AddUserButton_Click(object sender, RoutedEventArgs e)
        {
            // Adding needs the username and both password boxes to be non-empty.
            if (!this.checkForm())
            {
                MaterialDesignMessageBox.MaterialMessageBox.ShowDialog(Messages.FillTheForm, null, null, MessageBoxButton.OK, MaterialDesignThemes.Wpf.PackIconKind.Dangerous);
                 return;
            }

            if (this.TXT_Password.Password != this.TXT_PasswordConfirm.Password)
            {
                MaterialDesignMessageBox.MaterialMessageBox.ShowDialog(Messages.PasswordNotMatch, null, null, MessageBoxButton.OK, MaterialDesignThemes.Wpf.PackIconKind.Dangerous);
                return;
            }

            // New users get App.defaultBackupPath. IsChecked is a nullable bool, so "== true"
            // turns both unchecked and indeterminate into false.
            UserModel user = new UserModel()
            {
                Username = this.TXT_Username.Text,
                Password = this.TXT_Password.Password,
                CanView = this.CanViewCheckbox.IsChecked == true,
                CanDelete = this.CanDeleteCheckbox.IsChecked == true,
                CanExport = this.CanExportCheckbox.IsChecked == true,
                ManageUsers = this.ManageUsersCheckbox.IsChecked == true,
                BackupPath = App.defaultBackupPath,
                ViewLogs = this.ViewLogsCheckbox.IsChecked == true,
                ManageSettings = this.ManageSettingsCheckbox.IsChecked == true

            };

            // First checks that the name is free, then adds the user on a second worker from the
            // completed handler. A click while either runs is ignored.
            if (checkUserExistsWorkerForAdd.IsBusy || addUserWorker.IsBusy)
                return;
            checkUserExistsWorkerForAdd.RunWorkerAsync(user);

        }

        private void checkUserExistsWorkerForAdd_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Null comes from the check worker when the name is already in use, so the add is
            // skipped.
            var result = e.Result as UserModel;
            if (result != null)
            {
                addUserWorker.RunWorkerAsync(result);
            }
            
        }

        private void checkUserExistsWorkerForAdd_DoWork(object sender, DoWorkEventArgs e)
        {
            // A name already in use stops the add, and the message box is shown on the UI thread.
            if (UsersManager.getUserByUsername((e.Argument as UserModel).Username) != null)
            {
                Dispatcher.Invoke(() => MaterialDesignMessageBox.MaterialMessageBox.ShowDialog(Messages.UserAlreadyExist, null, null, MessageBoxButton.OK, MaterialDesignThemes.Wpf.PackIconKind.Dangerous));
                e.Result = null;
            }
            else
            {
                e.Result = e.Argument;
            }
        }

        private void addUserWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The boolean form of addUser's result becomes the dialog result, and null gives
            // false.
            this.DialogResult = Convert.ToBoolean(e.Result);
        }

        private void addUserWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var user = e.Argument as UserModel;
            // Runs on the worker thread. The returned object is converted to a bool in
            // addUserWorker_RunWorkerCompleted.
            e.Result = UsersManager.addUser(user);
        }

        private bool checkForm()
        {
            if (this.TXT_Username == null || this.TXT_Username.Text.Length == 0)
                return false;

            if (this.TXT_Password == null || this.TXT_Password.Password.Length == 0)
                return false;

            if (this.TXT_PasswordConfirm == null || this.TXT_PasswordConfirm.Password.Length == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Unlike checkForm, this allows empty password boxes, because an empty password leaves the
        /// password out of the update.
        /// </summary>
        private bool checkFormForEdit()
        {
            if (this.TXT_Username == null || this.TXT_Username.Text.Length == 0)
                return false;

            if (this.TXT_Password == null)
                return false;

            if (this.TXT_PasswordConfirm == null)
                return false;
          

            return true;
        }

        private void EditUserButton_Click(object sender, RoutedEventArgs e)
        {
            if (!this.checkFormForEdit())
            {
                MaterialDesignMessageBox.MaterialMessageBox.ShowDialog(Messages.FillTheForm, null, null, MessageBoxButton.OK, MaterialDesignThemes.Wpf.PackIconKind.Dangerous);
                return;
            }

            // The two boxes are compared only when a new password was typed. So an empty password
            // passes whatever the confirm box holds.
            if (this.TXT_Password.Password.Length > 0 && this.TXT_Password.Password != this.TXT_PasswordConfirm.Password)
            {
                MaterialDesignMessageBox.MaterialMessageBox.ShowDialog(Messages.PasswordNotMatch, null, null, MessageBoxButton.OK, MaterialDesignThemes.Wpf.PackIconKind.Dangerous);
                return;
            }

            EditUserWorkerArgs args = new EditUserWorkerArgs();
            args.OldModel = editModel;

            // The edited model carries no BackupPath. The unedited user goes along in
            // args.OldModel for the name check.
            UserModel user = new UserModel()
            {
                Username = this.TXT_Username.Text
            };

            if (this.TXT_Password.Password.Length > 0)
            {
                user.Password = this.TXT_Password.Password;
            }
            else
                user.Password = null;

            user.CanView = this.CanViewCheckbox.IsChecked == true;
            user.CanDelete = this.CanDeleteCheckbox.IsChecked == true;
            user.CanExport = this.CanExportCheckbox.IsChecked == true;
            user.ManageUsers = this.ManageUsersCheckbox.IsChecked == true;
            user.ViewLogs = this.ViewLogsCheckbox.IsChecked == true;
            user.ManageSettings= this.ManageSettingsCheckbox.IsChecked == true;
            
            args.NewModel =user;
            // A click while either edit worker is running is ignored.
            if (checkUserExistsWorkerForEdit.IsBusy || editUserWorker.IsBusy)
                return;
            checkUserExistsWorkerForEdit.RunWorkerAsync(args);
        }

        private void CanExportCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking export also checks view, so a user who can export can always view when
            // saved from this form.
            if (!this.CanViewCheckbox.IsChecked.Value)
            {
                this.CanViewCheckbox.IsChecked = true;
            }
        }
    }
}
