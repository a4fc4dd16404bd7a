/*
 * Polls the removable drives once a second and keeps one DeviceDrive in the shown list for each
 * ready drive; each backup runs on its own BackgroundWorker. A backup copies each video on the
 * drive into the backup folder, under the drive's ID. For each copy it writes a JSON sidecar
 * holding the exiftool route, adds an audit log row and, with AutoDelete, deletes the source. The
 * UI and the worker share the DeviceDrive: the UI sets CancelBackupFlag and the worker checks it
 * before each file. App.RunningBackupWorkerCount counts the backups in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CYRITRA.WPF.PageManager.Base;
using RenvoFen.Class;
using RenvoFen.Dialogs;
using RenvoFen.Dialogs.DeviceSettings;
using RenvoFen.Managers;
using RenvoFen.Model;
using RenvoFen.Resources;

namespace RenvoFen.Pages
{
    /// <summary>
    /// Interaction logic for DevicesPage.xaml: the connected camera drives, their backup and their
    /// settings.
    /// </summary>
    public partial class DevicesPage : BaseWPFPage
    {
        /// <summary>
        /// Bound to DevicesListView; the timer tick adds and removes its items.
        /// </summary>
        private readonly ObservableCollection<DeviceDrive> drives = new ObservableCollection<DeviceDrive>();
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so the tick can change drives and the page's
        /// controls directly.
        /// </summary>
        private readonly DispatcherTimer driveCheckTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };

        public DevicesPage()
        {
            InitializeComponent();
            DevicesListView.ItemsSource = drives;
            driveCheckTimer.Tick += DriveCheckTimer_Tick;
            driveCheckTimer.Start();
        }

        private void DriveCheckTimer_Tick(object sender, EventArgs e)
        {
            // PageManager drops this page at logout; the dropped page stops polling.
            if (!App.UserManager.isLoggedIn)
            {
                driveCheckTimer.Stop();
                return;
            }

            // Only removable drives that are ready are kept. The volume label also serves as the
            // device ID, so drives with the same label back up into the same folder.
            List<DriveInfoExtended> connected = DriveInfo.GetDrives()
                .Where(drive => drive.DriveType == DriveType.Removable && drive.IsReady)
                .Select(drive => new DriveInfoExtended
                {
                    DriveLetter = drive.Name,
                    DriveType = drive.DriveType,
                    IsReady = drive.IsReady,
                    VolumeLabel = drive.VolumeLabel,
                    DeviceID = drive.VolumeLabel
                })
                .ToList();

            // Devices are matched to drives by root name, such as "E:\". ToList takes the matches
            // first, because removing from the collection while enumerating it would throw.
            foreach (DeviceDrive gone in drives.Where(device => !connected.Any(drive => drive.DriveLetter == device.DriveName)).ToList())
            {
                drives.Remove(gone);
            }

            // Only drives not yet in the list are added, so the video count and the automatic
            // backup happen once per insertion and not once a second.
            foreach (DriveInfoExtended drive in connected.Where(drive => !drives.Any(device => device.DriveName == drive.DriveLetter)))
            {
                // Each new drive is set up as the RX3Pro model, with that model's settings dialog
                // type.
                var device = new DeviceDrive
                {
                    DriveCharacter = drive.DriveLetter.Substring(0, 1),
                    DriveName = drive.DriveLetter,
                    DriveType = drive.DriveType,
                    VolumeLabel = drive.VolumeLabel,
                    DeviceID = drive.DeviceID,
                    VideoCount = VideoManager.GetVideoFiles(drive.DriveLetter).Count,
                    SettingsModal = typeof(RX3Pro),
                    DeviceModelName = "RX3Pro"
                };
                device.EnableSettings = true;
                drives.Add(device);

                // The flag is set before StartBackup and marks that this DeviceDrive has had its
                // automatic backup.
                if (App.UserManager.User.AutoBackup && !device.IsAutoBackupCompleted)
                {
                    device.IsAutoBackupCompleted = true;
                    StartBackup(device);
                }
            }

            NoDeviceFoundText.Visibility = drives.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BackupButton_Click(object sender, RoutedEventArgs e)
        {
            var device = (sender as Button).DataContext as DeviceDrive;
            // A drive can't get a second backup while one runs or is still stopping; Idle,
            // Completed, Cancelled and Failed all allow a new one.
            if (device.DeviceBackupState != DeviceBackupState.BackingUp && device.DeviceBackupState != DeviceBackupState.Cancelling)
            {
                StartBackup(device);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            var device = (sender as Button).DataContext as DeviceDrive;
            if (device.DeviceBackupState == DeviceBackupState.BackingUp)
            {
                // The worker stops before its next file.
                device.CancelBackupFlag = true;
                // The state stays Cancelling until RunWorkerCompleted sets Cancelled. If the flag
                // comes during the last file, the loop ends without seeing it and the backup ends
                // as Completed.
                device.DeviceBackupState = DeviceBackupState.Cancelling;
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var device = (sender as Button).DataContext as DeviceDrive;
            // A password that the device already holds skips the dialog and leaves remember true,
            // so it stays held after the settings close.
            bool remember = true;
            if (device.DevicePassword == null)
            {
                var passwordDialog = new AskPasswordDialogWindow(device.DeviceID);
                if (passwordDialog.ShowDialog() != true)
                {
                    return;
                }
                device.DevicePassword = passwordDialog.Password;
                remember = passwordDialog.Remember;
            }

            // The modal is given the device, which now carries DevicePassword.
            BaseDeviceSettings.GetModal(device).ShowDialog();

            // Without Remember the password is asked again next time.
            if (!remember)
            {
                device.DevicePassword = null;
            }
        }

        /// <summary>
        /// Copies the drive's videos on a worker into the user's backup folder, under the device's
        /// ID. The Videos page is refused while any backup runs.
        /// </summary>
        private void StartBackup(DeviceDrive device)
        {
            // The user is read here on the UI thread and passed to the worker, so the whole backup
            // uses this account's folder, name and AutoDelete.
            UserModel user = App.UserManager.User;
            device.CancelBackupFlag = false;
            device.DeviceBackupState = DeviceBackupState.BackingUp;
            // The count goes up here and down in RunWorkerCompleted. A BackgroundWorker started on
            // the UI thread raises that event on the same thread, so the count changes on one
            // thread only.
            App.RunningBackupWorkerCount++;

            var worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => Backup(device, user, e);
            worker.RunWorkerCompleted += (sender, e) =>
            {
                // This handler runs for success, cancel and failure alike, so the count drops and
                // the video count is read again however the backup ended. With AutoDelete the new
                // count may be lower.
                App.RunningBackupWorkerCount--;
                device.CurrentBackupFile = null;
                device.VideoCount = VideoManager.GetVideoFiles(device.DriveName).Count;
                // Error is checked first: an exception in Backup, such as a copy failing when the
                // drive is pulled, ends as Failed even if a cancel was also asked for.
                if (e.Error != null)
                {
                    device.DeviceBackupState = DeviceBackupState.Failed;
                    MainWindow.ShowSnackbar(device.DeviceID + ": " + Messages.BackupFailed);
                }
                else if (e.Cancelled)
                {
                    device.DeviceBackupState = DeviceBackupState.Cancelled;
                    MainWindow.ShowSnackbar(device.DeviceID + ": " + Messages.BackupCancelled);
                }
                else
                {
                    device.DeviceBackupState = DeviceBackupState.Completed;
                    MainWindow.ShowSnackbar(device.DeviceID + ": " + Messages.BackupCompleted);
                }
            };
            worker.RunWorkerAsync();
        }

        private static void Backup(DeviceDrive device, UserModel user, DoWorkEventArgs e)
        {
            // With no BackupPath the app default is used. Example: a drive labelled CAM01 with
            // BackupPath D:\Backup is copied into D:\Backup\CAM01.
            string folder = Path.Combine(user.BackupPath ?? App.defaultBackupPath, device.DeviceID);
            Directory.CreateDirectory(folder);
            // The file list is taken once at the start. Cancel is checked before each file, so a
            // file already being copied is finished.
            foreach (string source in VideoManager.GetVideoFiles(device.DriveName))
            {
                if (device.CancelBackupFlag)
                {
                    e.Cancel = true;
                    return;
                }
                device.CurrentBackupFile = Path.GetFileName(source);
                string copy = Path.Combine(folder, Path.GetFileName(source));
                // Overwrite is on, so a file of the same name already in the folder, such as one
                // from an earlier backup, is replaced.
                File.Copy(source, copy, true);

                // RecordDate is the source file's last write time in DateFormat. The route is read
                // from the copy by running exiftool, and this call waits for it to exit.
                VideoManager.SaveVideoInfo(copy, new JsonVideoInfo
                {
                    BackupBy = user.Username,
                    RecordDate = File.GetLastWriteTime(source).ToString(VideoManager.DateFormat),
                    DeviceID = device.DeviceID,
                    DeviceModelName = device.DeviceModelName,
                    LatLongs = VideoManager.GetLatLongs(App.ExifToolPath, copy)
                });
                // One log row is added for each copied file, before the source may be deleted.
                App.sqlManager.AddLog(new SQLManager.Logs
                {
                    DateCreated = DateTime.Now,
                    UserName = user.Username,
                    FileName = Path.GetFileName(copy),
                    Operation = "Backup"
                });

                // The source is deleted only after its copy, sidecar and log row exist, so a
                // failure in any of those leaves it on the drive.
                if (user.AutoDelete)
                {
                    File.Delete(source);
                }
            }
        }
    }
}
