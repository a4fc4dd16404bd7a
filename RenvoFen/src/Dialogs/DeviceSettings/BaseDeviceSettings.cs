/*
 * Hosts a drive's settings dialog: GetModal builds the dialog type that a DeviceDrive names, and a
 * subclass can hook BaseWorker_RunWorkerCompleted to a BackgroundWorker whose result is a
 * BaseAsyncResponse, so that its title and message are shown and the window is enabled again.
 */
using System;
using System.Windows;
using RenvoFen.Managers.FFMPEG;
using RenvoFen.Model;
using System.Security.Principal;
using System.ComponentModel;
using MaterialDesignMessageBox;

namespace RenvoFen.Dialogs.DeviceSettings {
    public class BaseDeviceSettings : Window {
        protected Model.DeviceDrive DriveDetails { get; set; }

        public BaseDeviceSettings(Model.DeviceDrive driveDetails) : this() {
            DriveDetails = driveDetails;
        }

        protected BaseDeviceSettings() {}

        public static BaseDeviceSettings GetModal(Model.DeviceDrive driveDetails) {
            // Returns null unless SettingsModal is BaseDeviceSettings or a subclass of it; the
            // created type needs a public constructor that takes a DeviceDrive.
            if (!typeof(BaseDeviceSettings).IsAssignableFrom(driveDetails.SettingsModal)) return null;
            return (BaseDeviceSettings)Activator.CreateInstance(driveDetails.SettingsModal, driveDetails);
        }

        protected async void BaseWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            var result = e.Result as BaseAsyncResponse;

            if (!result.IsSuccess)
                MaterialMessageBox.ShowDialog(result.Message, icon: MaterialDesignThemes.Wpf.PackIconKind.AlertCircleOutline, caption: result.Title);
            else
                MaterialMessageBox.ShowDialog(result.Message, icon: MaterialDesignThemes.Wpf.PackIconKind.AlertDecagram, caption: result.Title);

            // Runs after the message box is dismissed, for success and failure alike.
            IsEnabled = true;
        }
        protected class BaseAsyncResponse {
            public bool IsSuccess { get; set; }
            public string Message { get; set; }
            public string Title { get; set; }
        }
    }
}
