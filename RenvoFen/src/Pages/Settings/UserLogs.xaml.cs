using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RenvoFen.Class;

namespace RenvoFen.Pages.Settings
{
    /// <summary>
    /// Interaction logic for UserLogs.xaml: the audit log, newest first.
    /// </summary>
    public partial class UserLogs : Page
    {
        public UserLogs()
        {
            InitializeComponent();
            List<SQLManager.Logs> logs = App.sqlManager.GetLogs();
            LogsListView.ItemsSource = logs;
            NoLogFoundText.Visibility = logs.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
