/*
 * Trims a video. An FFME player previews the file, a range slider picks the start and end seconds,
 * and a progress slider tracks and seeks the playhead inside that range. A dispatcher timer loops
 * playback back to the range start and keeps the progress slider in step unless the user is
 * dragging it. Export checks the user's permission and asks for a folder. A BackgroundWorker then
 * cuts the range into a temporary H.264/AAC file with MediaToolkit, and export copies that file
 * into the folder, showing progress on the button and writing a log entry.
 */
using RenvoFen.Managers.FFMPEG;
using RenvoFen.Model;
using System;
using System.ComponentModel;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Unosquare.FFME.Common;
using System.Windows.Forms;
using MaterialDesignThemes.Wpf;
using MediaToolkit.Model;
using RenvoFen.Resources;
using MaterialDesignMessageBox;

namespace RenvoFen.Dialogs {
    public partial class EditVideoWindow : Window {
        /// <summary>
        /// Static, so subscribers hear changes from every EditVideoWindow; it is raised with a null
        /// sender on each set, even when the value stays the same.
        /// </summary>
        public static event EventHandler isPlayingChanged;

        private bool _isPlaying;
        public bool isPlaying {
            get {
                return _isPlaying;
            }
            set {
                _isPlaying = value;
                isPlayingChanged?.Invoke(null, EventArgs.Empty);
            }
        }
        /// <summary>
        /// True from drag start to drag end on the progress slider; while it is true the timer
        /// stops moving the slider and ValueChanged seeks the player instead.
        /// </summary>
        private bool isUserDraggingSlider;
        RenvoFen.Model.MediaFileExtended mediaFile;

        public EditVideoWindow(RenvoFen.Model.MediaFileExtended mediaFile = null) {
            this.InitializeComponent();
            var timer = new DispatcherTimer();
            // A zero interval makes the timer tick as often as the dispatcher allows; it is only
            // started when a file was passed in, and stopped when the window closes.
            timer.Interval = TimeSpan.FromMilliseconds(0);
            timer.Tick += new EventHandler(this.Timer_Tick);
            if (mediaFile != null) {
                this.mediaFile = mediaFile;
                this.mePlayer.Open(new Uri(mediaFile.Filename));
                timer.Start();
                Closed += (s, e) => timer.Stop();
            }
        }

        private void Timer_Tick(object sender, EventArgs e) {
            // Loops playback: with a range of 10 to 20 seconds, a position of 20.4 jumps back to
            // 10.
            if (this.mePlayer.Position.TotalSeconds > this.VideoRangeSlider.UpperValue) {
                this.mePlayer.Position = TimeSpan.FromSeconds(this.VideoRangeSlider.LowerValue);
            }

            if (this.mePlayer.Source != null) {
                if (this.mePlayer.NaturalDuration.HasValue && !this.isUserDraggingSlider) {
                    // Whole seconds only, so a position of 12.8 shows as 12.
                    this.ProgressSlider.Value = Math.Floor(this.mePlayer.Position.TotalSeconds);
                }
            }
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e) {
            if (!App.UserManager.User.CanView) {
                MaterialMessageBox.ShowDialog(Messages.NotHavePermission, icon: PackIconKind.WarningCircle);
                return;
            }
            // Both branches seek to the range start first, so pausing rewinds instead of holding
            // the current frame, and play always starts from the range start.
            if (isPlaying) {
                mePlayer.Position = TimeSpan.FromSeconds(this.VideoRangeSlider.LowerValue);
                mePlayer.Pause();
                isPlaying = false;
            } else {
                mePlayer.Position = TimeSpan.FromSeconds(this.VideoRangeSlider.LowerValue);
                mePlayer.Play();
                isPlaying = true;
            }
        }

        private void ProgressSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Seeks only while the user drags and the value lies past the range start; values set
            // by the timer do not seek, because the flag is false then.
            if (isUserDraggingSlider && this.VideoRangeSlider.LowerValue < this.ProgressSlider.Value) {
                mePlayer.Position = TimeSpan.FromSeconds(ProgressSlider.Value);
            }
            // The label always follows the slider; for example, 75 becomes 00:01:15.
            timeText.Text = TimeSpan.FromSeconds(ProgressSlider.Value).ToString(@"hh\:mm\:ss");
        }

        private void ProgressSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e) {
            isUserDraggingSlider = true;
        }

        private void ProgressSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            isUserDraggingSlider = false;
        }

        private void MePlayer_MediaReady(object sender, EventArgs e) {
            VideoRangeSlider.Minimum = 0;
            // The slider ends are floored to whole seconds: a 125.7 second video gives a maximum
            // of 125.
            VideoRangeSlider.Maximum = Math.Floor(mePlayer.NaturalDuration.Value.TotalSeconds);
            VideoRangeSlider.LowerValue = 0;
            VideoRangeSlider.UpperValue = Math.Floor(mePlayer.NaturalDuration.Value.TotalSeconds);
            // One thousand ticks across the duration with snapping on, so for a 120 second video
            // the range bounds move in steps of 0.12 seconds.
            VideoRangeSlider.TickFrequency = mePlayer.NaturalDuration.Value.TotalSeconds / 1000;
            VideoRangeSlider.IsSnapToTickEnabled = true;

            ProgressSlider.Minimum = 0;
            ProgressSlider.Maximum = Math.Floor(mePlayer.NaturalDuration.Value.TotalSeconds);

            // Shows the full length until a range bound moves, when the handlers below replace it
            // with the length of the selected span.
            totalTimeText.Text = TimeSpan.FromSeconds(mePlayer.NaturalDuration.Value.TotalSeconds).ToString(@"hh\:mm\:ss");
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
        }


        private void VideoRangeSlider_LowerValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // Shows the length of the selected span: a range of 30 to 90 shows 00:01:00.
            var totalSeconds = VideoRangeSlider.UpperValue - VideoRangeSlider.LowerValue;
            totalTimeText.Text = TimeSpan.FromSeconds(totalSeconds).ToString(@"hh\:mm\:ss");
            mePlayer.Position = TimeSpan.FromSeconds(e.NewValue);
            // Moving the progress slider's bounds with the range keeps the playhead inside the
            // selected span.
            ProgressSlider.Minimum = e.NewValue;
            ProgressSlider.Value = e.NewValue;

        }

        private void VideoRangeSlider_UpperValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            var totalSeconds = VideoRangeSlider.UpperValue - VideoRangeSlider.LowerValue;
            totalTimeText.Text = TimeSpan.FromSeconds(totalSeconds).ToString(@"hh\:mm\:ss");
            // Seeks to the range start, not to the new end, and resets the progress slider to that
            // start.
            mePlayer.Position = TimeSpan.FromSeconds(VideoRangeSlider.LowerValue);
            ProgressSlider.Maximum = e.NewValue;
            ProgressSlider.Value = VideoRangeSlider.LowerValue;
        }

        #region Export Code
        private void MePlayer_MediaOpened(object sender, MediaOpenedEventArgs e) {
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e) {
            if (!App.UserManager.User.CanExport) {
                MaterialMessageBox.ShowDialog(Messages.NotHaveExportPermission, icon: PackIconKind.WarningCircle);
                return;
            }
            var buttonRef = sender as System.Windows.Controls.Button;

            // A visible indicator means an export from this button is still running, so a second
            // click is ignored.
            if (MaterialDesignThemes.Wpf.ButtonProgressAssist.GetIsIndicatorVisible(buttonRef))
                return;

            using (var fbd = new System.Windows.Forms.FolderBrowserDialog()) {
                var result = fbd.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath)) {
                    // The button stays disabled with its progress indicator shown until
                    // RunWorkerCompleted runs on the UI thread.
                    MaterialDesignThemes.Wpf.ButtonProgressAssist.SetIsIndicatorVisible(buttonRef, true);
                    buttonRef.IsEnabled = false;
                    buttonRef.Content = Messages.SingleExporting;

                    var backgroundWorker = new BackgroundWorker();

                    // 作業を別スレッドで実行するメソッドを登録
                    backgroundWorker.DoWork += (doWorkSender, doWorkArgs) => {
                        // The range values arrive as the worker argument because slider properties
                        // can only be read on the UI thread.
                        var workerArgs = doWorkArgs.Argument as EditExportVideoWorkerArgs;

                        // The temporary name keeps the source extension, which the exported name
                        // also uses.
                        var trimmedFile = new MediaFile { Filename = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(mediaFile.Filename)) };

                        using (var engine = new MediaToolkit.Engine()) {
                            var options = new ExtendedConversionOptions();
                            // Takes a start and a length, not a start and an end: a range of 10 to
                            // 25 cuts 15 seconds starting at 10.
                            options.CutMedia(TimeSpan.FromSeconds(workerArgs.LowerValue), TimeSpan.FromSeconds(workerArgs.UpperValue - workerArgs.LowerValue));

                            // Re-encodes to H.264 video in yuv420p with AAC audio and
                            // deinterlacing, instead of copying the streams.
                            options.CustomPixelFormat = "yuv420p";
                            options.EnableDeinterlace = true;
                            options.CustomVideoCodec = "libx264";
                            options.CustomAudioCodec = "aac";

                            engine.CustomCommand(MediaToolKitExtendedOptionsManager.Convert(mediaFile, trimmedFile, options));
                        }

                        var exportFilename = Path.GetFileNameWithoutExtension(mediaFile.Filename) + "_edited" + Path.GetExtension(mediaFile.Filename);
                        // The output is named after the source plus "_edited" and keeps the source
                        // extension. A declined overwrite marks the work cancelled.
                        try {
                            doWorkArgs.Cancel = !export(trimmedFile.Filename, fbd.SelectedPath + "\\" + exportFilename, buttonRef);
                        } finally {
                            // The temporary trimmed file is removed whether the copy succeeds, is
                            // declined or throws.
                            File.Delete(trimmedFile.Filename);
                        }

                    };

                    // バックグラウンドでの作業が完了したときに実行されるメソッドを登録
                    backgroundWorker.RunWorkerCompleted += (completedSender, completedArgs) => {
                        // Runs on the UI thread and restores the button after a success, a failure
                        // or a declined overwrite.
                        MaterialDesignThemes.Wpf.ButtonProgressAssist.SetIsIndicatorVisible(buttonRef, false);
                        buttonRef.IsEnabled = true;
                        buttonRef.Content = Labels.ExportUpper;

                        // Nothing is reported when the user declined to overwrite; a failure shows its
                        // message.
                        if (!completedArgs.Cancelled)
                            MainWindow.ShowSnackbar(completedArgs.Error == null ? Messages.ExportCompleted : completedArgs.Error.Message);
                        return;

                    };

                    // 非同期での処理開始
                    backgroundWorker.RunWorkerAsync(new EditExportVideoWorkerArgs() { LowerValue = VideoRangeSlider.LowerValue, UpperValue = VideoRangeSlider.UpperValue });
                }

            }

        }
        /// <summary>
        /// Copies sourceFilePath to destinationFilePath in 4 MiB chunks and returns false only when
        /// the user declines to overwrite an existing file. It runs on the worker thread, so the
        /// dialog and the progress updates are marshalled to the UI through the dispatcher.
        /// </summary>
        public bool export(string sourceFilePath, string destinationFilePath,DependencyObject buttonRef) {
            // 1024 * 4096 = 4,194,304 bytes per read.
            byte[] buffer = new byte[1024 * 4096];
            var isCanceled = false;
            using (var source = new FileStream(sourceFilePath, FileMode.Open, FileAccess.Read)) {
                long fileSize = source.Length;

                // The question is asked on the UI thread with Invoke, which blocks the worker
                // until the user answers; Yes deletes the old file before the copy starts.
                if (System.IO.File.Exists(destinationFilePath)) {
                    var alreadyExistDialogResult = System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        MaterialDesignMessageBox.MaterialMessageBox.ShowDialog(string.Format(Messages.AlreadyExist, destinationFilePath), null, Labels.AlreadyExist,
                                                               MessageBoxButton.YesNo, MaterialDesignThemes.Wpf.PackIconKind.AlertOctagram));
                    if (alreadyExistDialogResult == MessageBoxResult.Yes) {
                        File.Delete(destinationFilePath);
                    } else {
                        return false;
                    }
                }
                // CreateNew throws if the file exists, and the exception reaches
                // RunWorkerCompleted as the worker's Error.
                using (var destination = new FileStream(destinationFilePath, FileMode.CreateNew, FileAccess.Write)) {
                    long totalBytes = 0;
                    int currentBlockSize = 0;
                    DateTime startAccess = DateTime.Now;

                    while ((currentBlockSize = source.Read(buffer, 0, buffer.Length)) > 0) {
                        totalBytes += currentBlockSize;
                        // Percent of bytes written so far: a 10 MiB file reports 40, 80 and then
                        // 100. An empty source never enters the loop, so the division never runs
                        // with a zero size.
                        double percentage = (totalBytes * 100.0) / fileSize;

                        destination.Write(buffer, 0, currentBlockSize);
                        isCanceled = false;

                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                            ButtonProgressAssist.SetValue(buttonRef, percentage);
                        }));
                        if (isCanceled) {
                            break;
                        }
                    }
                    if (!isCanceled) {
                        // One log row per finished export, stamped with the time the copy began
                        // and naming only the output file.
                        App.sqlManager.AddLog(new Class.SQLManager.Logs {
                            DateCreated = startAccess,
                            UserName = App.UserManager.User.Username,
                            FileName = Path.GetFileName(destinationFilePath),
                            Operation = "EditExport"
                        });
                    }

                }

            }
            return true;
        }
        #endregion
    }
}
