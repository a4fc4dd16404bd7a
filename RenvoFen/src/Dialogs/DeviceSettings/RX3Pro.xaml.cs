/*
 * A WPF dialog for reading and changing the settings of one connected device, reached through
 * native functions imported from DLLs in the eeyelog folder. A rapid dispatcher timer calls
 * CheckDrives, which checks the device state, opens the device, reads its id, compares it with the
 * expected id, connects and logs in with the stored password, then swaps the wait grid for the
 * settings grid. The save buttons disable the window and start a BackgroundWorker with a snapshot
 * of the input, and each worker's response goes to BaseWorker_RunWorkerCompleted. Password changes
 * are checked in managed code before alert_passwd is called, while getSettings and setSettings
 * build their responses without any device call.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using RenvoFen.Model;
using RenvoFen.Resources;
using Sentry;

namespace RenvoFen.Dialogs.DeviceSettings
{
    /// <summary>
    /// Interaction logic for RX3Pro.xaml
    /// </summary>
    public partial class RX3Pro : BaseDeviceSettings
    {
        /// <summary>
        /// Each import uses the cdecl convention, and a bool return is marshalled by default as a
        /// four-byte Win32 BOOL, so any nonzero native result reads as true.
        /// </summary>
        [DllImport(@"eeyelog\wsb_protocol.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Open_Device();

        [DllImport(@"eeyelog\wsb_protocol.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Close_Device();

        [DllImport(@"eeyelog\wsb_protocol.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Login(byte[] password, int length);

        [DllImport(@"eeyelog\wsb_protocol.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool Check_Device_state();

        /// <summary>
        /// CheckDrives passes a 100-byte buffer for the id and a 4-byte buffer that receives its
        /// length.
        /// </summary>
        [DllImport(@"eeyelog\wsb_protocol.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool get_id(byte[] id, byte[] length);

        [DllImport(@"eeyelog\wsb_protocol.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool get_Timezone_info(byte[] a);

        [DllImport(@"eeyelog\eeyelog_api_protocol_v1.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CXK_ConnectDV(byte[] deviceId);

        [DllImport(@"eeyelog\eeyelog_api_protocol_v1.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int CXK_SetPassword(byte[] a, int type, byte[] newpassword);

        [DllImport(@"eeyelog\eeyelog_protocol_v1.0.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool set_id(byte[] a, int b);

        /// <summary>
        /// Called only by changePassword, which always passes a length of 6.
        /// </summary>
        [DllImport(@"eeyelog\wsb_protocol.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool alert_passwd(byte[] password, int length);

        /// <summary>
        /// Holds the password box values and device id, read on the UI thread when the button is
        /// clicked, because the worker thread cannot touch WPF controls.
        /// </summary>
        private class RX3ProSetPasswordWorkerArgs
        {
            public string DeviceId { get; set; }
            public string OldPassword { get; set; }
            public string Password { get; set; }
            public string RePassword { get; set; }
        }

        

        /// <summary>
        /// Data refers to the same model instance the UI is bound to, not a copy, so the worker
        /// reads whatever values the bindings last wrote.
        /// </summary>
        private class RX3ProSetConfigurationWorkerArgs
        {
            public string DeviceId { get; set; }
            public RX3ProModel Data { get; set; }
        }

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, so CheckDrives and its native calls run
        /// there too.
        /// </summary>
        public DispatcherTimer DriveCheckTimer = new DispatcherTimer();
        /// <summary>
        /// Set by the Closed handler and read at the end of CheckDrives, so a check still waiting
        /// on a delay when the window closes does not turn polling back on.
        /// </summary>
        private bool isClosed;



        /// <summary>
        /// The dialog sets DataContext to itself, so the XAML bindings reach these values through
        /// this property.
        /// </summary>
        public RX3ProModel Data { get; set; } = new RX3ProModel();


        /// <summary>
        /// Each setter stores the value and raises PropertyChanged every time, even when the new
        /// value equals the old one.
        /// </summary>
        public class RX3ProModel : INotifyPropertyChanged
        {
#pragma warning disable 0067
            public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 0067

            int resolution;
            int quality;
            int timezone;
            int volume;
            int recordMode;
            int infrared;
            int recordWarning;
            int loopRecord;
            int splitTime;
            int gps;
            /// <summary>
            /// Both start at the moment the model is created.
            /// </summary>
            DateTime deviceTime = DateTime.Now;
            DateTime currentTime = DateTime.Now;



            public int Resolution { get => resolution; set { resolution = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Resolution")); }
            }

            public int Quality { get => quality; set { quality = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Quality")); }
            }

            public int Timezone { get => timezone; set { timezone = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Timezone")); }
            }

            public int Volume { get => volume; set { volume = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Volume")); }
            }

            public int RecordMode { get => recordMode; set { recordMode = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RecordMode")); }
            }

            public int Infrared { get => infrared; set { infrared = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Infrared")); }
            }

            public int RecordWarning { get => recordWarning; set { recordWarning = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RecordWarning")); }
            }

            public int LoopRecord { get => loopRecord; set { loopRecord = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("LoopRecord")); }
            }

            public int SplitTime { get => splitTime; set { splitTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SplitTime")); }
            }

            public int GPS { get => gps; set { gps = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GPS")); }
            }

            public DateTime DeviceTime { get => deviceTime; set { deviceTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("deviceTime")); }
            }

            public DateTime CurrentTime { get => currentTime; set { currentTime = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("currentTime")); }
            }
        }

        /// <summary>
        /// Only the interval and handler are set in the constructor; the timer runs only once
        /// something starts it.
        /// </summary>
        public DispatcherTimer ClockTimer = new DispatcherTimer();



        /// <summary>
        /// Ticks are queued on the dispatcher, so the first check cannot run until the constructor
        /// has returned and the controls exist, even though the timer starts before
        /// InitializeComponent. A 1 ms interval means a new check is queued as soon as the
        /// dispatcher is free.
        /// </summary>
        public RX3Pro(DeviceDrive driveDetails) : base(driveDetails)
        {
            DriveCheckTimer.Interval = TimeSpan.FromMilliseconds(1);
            DriveCheckTimer.Tick += DriveCheckTimer_Tick;
            DriveCheckTimer.Start();
            // Closing ends the polling and lets the device go.
            Closed += (s, e) => { isClosed = true; DriveCheckTimer.Stop(); Close_Device(); };

            ClockTimer.Interval = TimeSpan.FromSeconds(1);
            ClockTimer.Tick += ClockTimer_Tick;

            InitializeComponent();
            DataContext = this;
            // NUL characters are trimmed from the id for display only; the untrimmed DeviceID is
            // still what CheckDrives compares against.
            Title = $"{DriveDetails.DriveName}  {DriveDetails.DeviceID.Trim(new char[] { '\0' })}";

        }

        private void DriveCheckTimer_Tick(object sender, EventArgs e)
        {
            CheckDrives();
        }

        /// <summary>
        /// CurrentTime is reread from the PC clock each tick, but DeviceTime is only advanced by
        /// one second per tick, so it falls behind if ticks are delayed.
        /// </summary>
        private void ClockTimer_Tick(object sender, EventArgs e)
        {
            Data.CurrentTime = DateTime.Now;
            Data.DeviceTime = Data.DeviceTime.AddSeconds(1);
        }

        /// <summary>
        /// The null check guards against Selected firing while InitializeComponent is still
        /// running, before the grid fields are set.
        /// </summary>
        private void GeneralSettingsListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            if (GeneralGrid != null)
            {
                GeneralGrid.Visibility = Visibility.Visible;
                PasswordGrid.Visibility = Visibility.Collapsed;
                TimeSettingsGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void PasswordChangeListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            if (PasswordGrid != null)
            {
                GeneralGrid.Visibility = Visibility.Collapsed;
                PasswordGrid.Visibility = Visibility.Visible;
                TimeSettingsGrid.Visibility = Visibility.Collapsed;
            }
        }

        private void TimeSettingsListViewItem_Selected(object sender, RoutedEventArgs e)
        {
            GeneralGrid.Visibility = Visibility.Collapsed;
            PasswordGrid.Visibility = Visibility.Collapsed;
            TimeSettingsGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The window stays disabled when this method returns; nothing here turns it back on, so
        /// the completion handler decides when input is allowed again.
        /// </summary>
        private void SaveGeneralSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            var worker = new BackgroundWorker();
            worker.DoWork += SetConfigurationWorker_DoWork;
            worker.RunWorkerCompleted += BaseWorker_RunWorkerCompleted;
            worker.RunWorkerAsync(new RX3ProSetConfigurationWorkerArgs { DeviceId = DriveDetails.DeviceID, Data = Data });
        }

        private void SavePasswordChangeButton_Click(object sender, RoutedEventArgs e)
        {
            IsEnabled = false;
            var worker = new BackgroundWorker();
            worker.DoWork += ChangePasswordWorker_DoWork;
            worker.RunWorkerCompleted += BaseWorker_RunWorkerCompleted;
            worker.RunWorkerAsync(new RX3ProSetPasswordWorkerArgs { DeviceId = DriveDetails.DeviceID, OldPassword = TXT_OldPassword.Password, Password = TXT_Password.Password, RePassword = TXT_RePassword.Password });
        }

        private void SaveTimeSettingsButton_Click(object sender, RoutedEventArgs e)
        {

        }

        

        /// <summary>
        /// async void runs on the UI thread and continues there after each await. The timer is
        /// switched off first, because at a 1 ms interval further ticks would otherwise start
        /// overlapping checks during the delays.
        /// </summary>
        private async void CheckDrives()
        {
            DriveCheckTimer.IsEnabled = false;
            // Stays true on every failed step (device state, open, id mismatch, login), so polling
            // retries.
            var timerEnable = true;
            if (Check_Device_state())
            {
                if (Open_Device())
                {
                    await Task.Delay(1000);
                    var idBytes = new byte[100];
                    var idLength = new byte[4];
                    get_id(idBytes, idLength);
                    // The first two bytes of idLength hold the id length in machine byte order. For
                    // example, {6,0,0,0} reads six bytes of idBytes. A length over 100 throws, because
                    // idBytes holds only 100 bytes. Encoding.Default is the system ANSI code page.
                    var id = Encoding.Default.GetString(idBytes, 0, BitConverter.ToUInt16(idLength, 0));
                    // The comparison is exact and case-sensitive, so an id with trailing NULs
                    // would not match one without them.
                    if (id == DriveDetails.DeviceID)
                    {
                        CXK_ConnectDV(Encoding.ASCII.GetBytes(id));
                        await Task.Delay(1000);
                        // The length is fixed at 6, the same length ChangePasswordWorker_DoWork
                        // requires of a new password.
                        if (Login(Encoding.ASCII.GetBytes(DriveDetails.DevicePassword), 6))
                        {
                            var settingsResponse = getSettings(DriveDetails.DeviceID);
                            // Cleared before the result is checked, so a login ends polling
                            // whether the settings show or the dialog closes.
                            timerEnable = false;
                            if (settingsResponse.IsSuccess)
                            {
                                WaitGrid.Visibility = Visibility.Collapsed;
                                MainGrid.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                MaterialDesignMessageBox.MaterialMessageBox.ShowDialog(settingsResponse.Message, null, null, MessageBoxButton.OK, MaterialDesignThemes.Wpf.PackIconKind.Alert, null, null);
                                // Closing runs the Closed handler, which sets isClosed and
                                // releases the device.
                                Close();
                            }
                        }
                    }
                    // A device that was not logged in is closed again before the next poll opens it.
                    if (timerEnable)
                        Close_Device();
                }
            }
            // After a successful login the timer stays off, whether the settings are shown or the
            // dialog closes. A dialog closed during the check stays without polling.
            DriveCheckTimer.IsEnabled = timerEnable && !isClosed;
        }

        /// <summary>
        /// Builds a success response with an empty message and reads nothing from the device, so
        /// after a login CheckDrives always shows MainGrid.
        /// </summary>
        BaseAsyncResponse getSettings(string deviceId)
        {
            var response = new BaseAsyncResponse
            {
                IsSuccess = true,
                Message = string.Empty,
            };
            return response;
        }

        /// <summary>
        /// Encoding.ASCII replaces any non-ASCII character with '?', so "12345é" is sent as
        /// "12345?".
        /// </summary>
        bool changePassword(string newPassword, string deviceId)
        {
            return alert_passwd(Encoding.ASCII.GetBytes(newPassword), 6);
        }

        /// <summary>
        /// Runs on a worker thread. The response starts as an error, so a false return from
        /// changePassword leaves the PasswordChangeError message. The checks go in order: old
        /// password, length exactly 6, match, device call. For example, the correct old password
        /// with "12345" stops at PasswordTooShort and nothing is sent. The title stays
        /// PasswordChangeError on every failure, since only success replaces it.
        /// </summary>
        private async void ChangePasswordWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as RX3ProSetPasswordWorkerArgs;
            var response = new BaseAsyncResponse
            {
                IsSuccess = false,
                Message = Messages.PasswordChangeError,
                Title = Labels.PasswordChangeError
            };
            if (args.OldPassword == DriveDetails.DevicePassword)
            {
                if (args.Password.Length == 6)
                {
                    if (args.Password == args.RePassword)
                    {
                        if (changePassword(args.Password, DriveDetails.DeviceID))
                        {
                            response.IsSuccess = true;
                            response.Message = Messages.PasswordChanged;
                            response.Title = Labels.PasswordChanged;
                            // Stores the new password so any later login uses it.
                            DriveDetails.DevicePassword = args.Password;
                        }
                    }
                    else
                    {
                        response.Message = Messages.PasswordNotMatch;
                    }

                }
                else
                {
                    response.Message = Messages.PasswordTooShort;
                }
            }
            else
            {
                response.Message = Messages.WrongOldPassword;
            }
            e.Result = response;
        }

        /// <summary>
        /// Passes setSettings' response through unchanged as the worker result.
        /// </summary>
        private async void SetConfigurationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var args = e.Argument as RX3ProSetConfigurationWorkerArgs;
            e.Result = setSettings(args.DeviceId, args.Data);
        }

        /// <summary>
        /// The response starts successful and nothing in between changes it, so the first branch
        /// sets the SettingsChanged title and message.
        /// </summary>
        BaseAsyncResponse setSettings(string deviceId, RX3ProModel data)
        {
            var response = new BaseAsyncResponse
            {
                IsSuccess = true,
                Message = string.Empty
            };

            if (response.IsSuccess)
            {
                response.Title = Labels.SettingsChanged;
                response.Message = Messages.SettingsChanged;
            }
            else
            {
                response.Title = Labels.SettingsChangeError;
                response.Message = Messages.SettingsChangeError;
            }
            return response;
        }



    }
}
