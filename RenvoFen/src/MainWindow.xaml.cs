/*
 * Main window of the app. A frame hosts the pages and a snackbar shows messages, and both are
 * published through static fields once the frame loads so other code can navigate or post
 * messages. Each button carries a Tag that names either a theme or a page to pass to the page
 * manager. Logout clears the frame history, the current user and the page manager's opened pages
 * before it returns to the login page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using MaterialDesignMessageBox;
using MaterialDesignThemes.Wpf;
using CYRITRA.WPF.PageManager.Base;
using RenvoFen.Managers.Theme;
using RenvoFen.Pages;
using Sentry;

namespace RenvoFen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public static CYRITRA.WPF.PageManager.PageManager PageManager { get; set; } = new CYRITRA.WPF.PageManager.PageManager();
        /// <summary>
        /// Set in MainFrame_Loaded and null until then, so static users such as ShowSnackbar need
        /// the window to have loaded first.
        /// </summary>
        public static Frame mainFrame;
        public static Snackbar mainSnackbar;
        public MainWindow()
        {
            InitializeComponent();
        }

        private void ThemeChangeButton_Click(object sender, RoutedEventArgs e)
        {
            // The Tag is parsed case-insensitively as a theme name. A button with no Tag selects
            // Dark, and a Tag that names no theme makes Enum.Parse throw.
            string tag = ((Button)sender).Tag?.ToString();
            Managers.Theme.Theme theme = Managers.Theme.Theme.Dark;
            if (tag != null)
            {
                theme = (Managers.Theme.Theme)Enum.Parse(typeof(Managers.Theme.Theme), tag, true);
            }

            App.ThemeManager.Init(theme);
        }

        private void PageOpenerButton_Click(object sender, RoutedEventArgs e)
        {
            string tag = ((Button)sender).Tag?.ToString();
            BaseWPFPage page = PageManager.GetPage(tag);
            mainFrame.Navigate(page);
            // The settings page always opens on its first entry, with the backup settings shown.
            if (page.GetType() == typeof(SettingsPage))
            {
                SettingsPage settingsPage = (SettingsPage)page;
                settingsPage.SettingsListView.SelectedIndex = 0;
                settingsPage.BackupSettingsListViewItem_Selected(null, null);
            }

            // Closes the user popup and resets StaysOpen, which UsernameBlock_MouseDown sets to
            // true to keep it open.
            UserToggleBox.StaysOpen = false;
            UserToggleBox.IsPopupOpen = false;
        }

        private void MainFrame_Loaded(object sender, RoutedEventArgs e)
        {
            mainFrame = MainFrame;
            mainSnackbar = MainSnackbar;
            // Goes to LoginPage when the check returns true, and to InitialConfigPage when it
            // returns false.
            if (Class.SQLManager.CheckInitialPasswordStatus())
            {
                mainFrame.Navigate(new LoginPage());
            }
            else
            {
                mainFrame.Navigate(new InitialConfigPage());
            }
        }

        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // History is cleared before logout so Back cannot return to pages shown to the
            // logged-out user.
            ClearHistory();
            App.UserManager.Logout();
            PageManager.ClearOpenedPage();
            MainFrame.Navigate(new LoginPage());
        }

        private void VideosButton_Click(object sender, RoutedEventArgs e)
        {
            // Video browsing is refused while any backup worker runs. The modal dialog shows
            // first, and the method then returns without navigating.
            if (App.RunningBackupWorkerCount > 0)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    MaterialMessageBox.ShowDialog(RenvoFen.Resources.Messages.VideosBackup, null, RenvoFen.Resources.Labels.Information, MessageBoxButton.OK, PackIconKind.Information, null, null);
                });
                return;
            }
            MainFrame.Navigate(new VideosPage());
        }

        private void UsernameBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UserToggleBox.StaysOpen = true;
            UserToggleBox.IsPopupOpen = true;
        }

        private void ThemeBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Send Message to Snackbar
        /// </summary>
        /// <param name="message">Message</param>
        public static void ShowSnackbar(Object message)
        {
            mainSnackbar.MessageQueue.Enqueue(message);
        }

        /// <summary>
        /// Empties the frame's journal. It removes every back entry, then navigates to a throwaway
        /// PageFunction marked RemoveFromJournal, so the new navigation drops the forward entries
        /// and the placeholder does not stay as a back entry.
        /// </summary>
        public void ClearHistory()
        {
            // Nothing to clear when the journal has neither back nor forward entries.
            if (!MainFrame.CanGoBack && !MainFrame.CanGoForward)
            {
                return;
            }

            var entry = MainFrame.RemoveBackEntry();
            while (entry != null)
            {
                entry = MainFrame.RemoveBackEntry();
            }

            MainFrame.Navigate(new System.Windows.Navigation.PageFunction<string> { RemoveFromJournal = true });
        }
    }
}
