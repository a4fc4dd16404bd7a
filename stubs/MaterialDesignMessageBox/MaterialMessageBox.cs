// Stand-in for the MaterialDesignMessageBox package (not served here): a WPF MessageBox shown on the UI thread.
using System.Windows;
using MaterialDesignThemes.Wpf;

namespace MaterialDesignMessageBox
{
    public static class MaterialMessageBox
    {
        /// <summary>
        /// Callable from a worker thread: the box is shown through the application's dispatcher.
        /// The last two arguments are taken for the callers' sake and not used.
        /// </summary>
        public static MessageBoxResult ShowDialog(string message, Window owner = null, string caption = null,
            MessageBoxButton button = MessageBoxButton.OK, PackIconKind icon = PackIconKind.Information, object unused1 = null, object unused2 = null)
        {
            MessageBoxImage image = icon == PackIconKind.Information ? MessageBoxImage.Information : MessageBoxImage.Warning;
            return Application.Current.Dispatcher.Invoke(() => owner == null
                ? MessageBox.Show(message, caption ?? string.Empty, button, image)
                : MessageBox.Show(owner, message, caption ?? string.Empty, button, image));
        }
    }
}
