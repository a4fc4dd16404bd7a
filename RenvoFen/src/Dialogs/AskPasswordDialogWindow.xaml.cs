/*
 * Shows a modal prompt for a password tied to a device ID, centred on the application's main
 * window. Either Return or the auth button sets DialogResult to true. The caller then reads
 * Password straight from the password box, and Remember, which the checkbox handlers keep in step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenvoFen.Dialogs
{
    /// <summary>
    /// Interaction logic for AskPasswordDialogWindow.xaml
    /// </summary>
    public partial class AskPasswordDialogWindow : Window
    {
        public string Password {
            get {
                return this.TXT_Password.Password;
            }
        }

        public string DeviceID { get; set; }

        public bool Remember { get; set; }
        public AskPasswordDialogWindow(string deviceID)
        {
            InitializeComponent();
            var owner = Application.Current.MainWindow;

            // The window is not yet laid out, so its set Width and Height centre it on the owner.
            this.Left = owner.Left + (owner.Width - this.Width) / 2;
            this.Top = owner.Top + (owner.Height - this.Height) / 2;
            // The window is its own DataContext, so bindings in its XAML resolve against DeviceID
            // and Remember.
            this.DataContext = this;
            this.DeviceID = deviceID;
            this.KeyUp += AskPasswordDialogWindow_KeyUp;
            this.TXT_Password.Focus();

        }

        private void AskPasswordDialogWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // Handled on KeyUp, so the dialog closes when Return is released.
            if (e.Key == Key.Return)
            {
                DialogResult = true;
            }
            
        }

        private void AuthButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void RememberCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            this.Remember = true;
        }

        private void RememberCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Remember = false;
        }
    }
}
