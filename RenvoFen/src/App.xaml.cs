/*
 * Starts the application. The constructor picks the UI culture from the saved Language setting and
 * swaps in a newer launcher and its config from the bin folder. It then hooks unhandled-exception
 * reporting, loads FFmpeg and sets the ExifTool path. Application_Startup stops the run unless the
 * process got a "launcher" argument. Static members hold state shared across windows: the running
 * backup worker count and its change event, the SQL, user and theme managers, and the default
 * backup folder.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;

namespace RenvoFen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Raised with a null sender after every assignment to RunningBackupWorkerCount, even when
        /// the new value equals the old one.
        /// </summary>
        public static event EventHandler RunningBackupWorkerCountChanged;
        private static int _runningBackupWorkerCount = 0;
        /// <summary>
        /// Number of backup workers now running. MainWindow refuses to open the videos page while
        /// this is above zero.
        /// </summary>
        public static int RunningBackupWorkerCount
        {
            get { return _runningBackupWorkerCount; }
            set
            {
                _runningBackupWorkerCount = value;
                RunningBackupWorkerCountChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Default backup folder, a fixed subfolder under the current user's Videos folder, joined
        /// with a backslash.
        /// </summary>
        public static string defaultBackupPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + "\\IxlaLio\\videos";
        /// <summary>
        /// Database connection getter setter
        /// </summary>
        public static Class.SQLManager sqlManager { get; set; } = new Class.SQLManager();
        public static Managers.UserManager UserManager { get; set; } = new Managers.UserManager();
        public static Managers.Theme.ThemeManager ThemeManager { get; set; } = new Managers.Theme.ThemeManager();
        /// <summary>
        /// Exiftool.exe Binary Path
        /// </summary>
        public static string ExifToolPath;
        public App()
        {
            //check whether current language is supported, if supported change culture to current else change to english
            if (Class.CultureLabelResources.SupportedCultures.Any(p => p.TwoLetterISOLanguageName == RenvoFen.Properties.Settings.Default.Language))
                System.Globalization.CultureInfo.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(RenvoFen.Properties.Settings.Default.Language);
            else
                System.Globalization.CultureInfo.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("en");
            //update translation source to new culture info
            Class.WpfLocalizationWithMultipleResourceManagers.TranslationSource.Instance.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture;

            // get bin and prod directory path
            string binDir = AppDomain.CurrentDomain.BaseDirectory;
            // The base directory ends with a separator, so FileInfo treats it as a file with an
            // empty name. For example, with a base directory of C:\app\bin\, Directory is
            // C:\app\bin and Parent gives C:\app, which is used as the production folder.
            FileInfo directoryInfo = new FileInfo(AppDomain.CurrentDomain.BaseDirectory);
            string prodDir = directoryInfo.Directory.Parent.FullName;

            // move new config file from bin to prod
            string configFile = "RENVOFEN_Launcher.exe.config";
            // The config is swapped only when both copies exist. The production copy is deleted
            // first because File.Move fails when the destination already exists.
            if (File.Exists(Path.Combine(binDir, configFile)) && File.Exists(Path.Combine(prodDir, configFile)))
            {
                File.Delete(Path.Combine(prodDir, configFile));

                File.Move(Path.Combine(binDir, configFile),
                          Path.Combine(prodDir, configFile));
            }

            // move new launcher exe from bin to prod
            string launcherFileName = "RENVOFEN_Launcher.exe";
            // The launcher executable is swapped the same way. After the swap the new launcher is
            // started and this application asks to shut down.
            if (File.Exists(Path.Combine(binDir, launcherFileName)) && File.Exists(Path.Combine(prodDir, launcherFileName)))
            {
                File.Delete(Path.Combine(prodDir, launcherFileName));
                File.Move(Path.Combine(binDir, launcherFileName),
                          Path.Combine(prodDir, launcherFileName));

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = Path.Combine(prodDir, launcherFileName);
                Process.Start(startInfo);
                Shutdown();
            }

            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Reports any exception that reaches the AppDomain unhandled, whatever thread it came
            // from.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionHandlerFn);

            // Setting FFmpeg lib and to support multi-threaded Wpf
            Unosquare.FFME.Library.FFmpegDirectory = System.IO.Path.Combine(currentDomain.BaseDirectory, "ffmpeg");
            // Lets FFME render video off the main UI thread. LoadFFmpeg then loads the libraries
            // from the ffmpeg folder next to the executable.
            Unosquare.FFME.Library.EnableWpfMultiThreadedVideo = true;
            Unosquare.FFME.Library.LoadFFmpeg();

            // setting exiftool.exe binary path
            ExifToolPath = Path.Combine(currentDomain.BaseDirectory, "exiftool", "exiftool.exe");
        }
        /// <summary>
        /// Starts the Sentry SDK for this one report and sends the exception. Leaving the using
        /// block disposes the SDK instance again.
        /// </summary>
        private void UnhandledExceptionHandlerFn(object sender, UnhandledExceptionEventArgs e)
        {
            using (Sentry.SentrySdk.Init("https://publickey@sentry.example/0"))
            {
                Sentry.SentrySdk.CaptureException((Exception)e.ExceptionObject);
            }
        }

        public static string GetVersionInfo()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Needs a command-line argument exactly equal to "launcher", case-sensitive and in any
        /// position. Without it the method shows the localized message and throws, so the app does
        /// not start when run directly.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool validApplication = false;
            foreach (var arg in e.Args)
            {
                if (arg == "launcher")
                {
                    validApplication = true;
                }
            }

            if (!validApplication)
            {
                MessageBox.Show(RenvoFen.Resources.Labels.Launcher);
                throw new Exception(RenvoFen.Resources.Labels.LauncherEx);
            }
        }
    }
}
