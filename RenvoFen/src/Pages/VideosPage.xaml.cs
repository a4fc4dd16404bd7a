/*
 * Lists each video under the backup folder with its sidecar data, then a worker fills in
 * thumbnails through MediaToolkit's Engine and caches them as PNGs in the temp folder. Play, map,
 * blur and edit act on the list's chosen item, while export and delete act on the ticked items.
 * Each action except edit first checks a permission and shows a message box when it is refused.
 * The player and the map are linked: while both show the same video, each time change moves the
 * map marker to the matching point of the route. Blur, export and delete add one audit log row per
 * file, and delete then reloads the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using CYRITRA.WPF.PageManager.Base;
using MaterialDesignMessageBox;
using MaterialDesignThemes.Wpf;
using MediaToolkit;
using MediaToolkit.Model;
using MediaToolkit.Options;
using RenvoFen.Class;
using RenvoFen.Controls;
using RenvoFen.Dialogs;
using RenvoFen.Managers;
using RenvoFen.Managers.FFMPEG;
using RenvoFen.Model;
using RenvoFen.Resources;

namespace RenvoFen.Pages
{
    /// <summary>
    /// Interaction logic for VideosPage.xaml: the backed-up videos, with the player, the route map
    /// and the trim, blur, export and delete actions.
    /// </summary>
    public partial class VideosPage : BaseWPFPage
    {
        /// <summary>
        /// Rebuilt by LoadVideos; the thumbnail worker writes into these same objects from its own
        /// thread.
        /// </summary>
        private List<MediaFileExtended> videos;
        private ElvidorMediaPlayer player;
        private ElvidorMapControl map;
        /// <summary>
        /// mapVideo is the video the open map shows and markerIndex is the route point its marker
        /// is on. Both are reset when a map opens and read by Player_CurrentTimeChanged.
        /// </summary>
        private MediaFileExtended mapVideo;
        private int markerIndex;

        public VideosPage()
        {
            InitializeComponent();
            LoadVideos();
        }

        private void LoadVideos()
        {
            // Each file goes through LoadVideo, so every sidecar is read up front. The .json
            // sidecars are not listed themselves, because their extension isn't a video extension.
            videos = VideoManager.GetVideoFiles(App.UserManager.User.BackupPath ?? App.defaultBackupPath).Select(VideoManager.LoadVideo).ToList();
            VideosListView.ItemsSource = videos;
            NoVideoFoundText.Visibility = videos.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

            // A video's thumbnail is kept in the temp folder under its device folder's and its own name.
            string thumbnailFolder = Path.Combine(Path.GetTempPath(), "RenvoFen");
            Directory.CreateDirectory(thumbnailFolder);
            var thumbnailWorker = new BackgroundWorker();
            thumbnailWorker.DoWork += ThumbnailWorker_DoWork;
            // Example: D:\Backup\CAM01\clip.mp4 gets %TEMP%\RenvoFen\CAM01_clip.mp4.png. The
            // device folder is part of the name, so same-named clips from two devices don't share
            // a thumbnail.
            thumbnailWorker.RunWorkerAsync(videos.Select(video => new ThumbnailWorkerArgs
            {
                VideoMediaFile = video,
                ThumbnailFile = new MediaFile(Path.Combine(thumbnailFolder,
                    Path.GetFileName(Path.GetDirectoryName(video.Filename)) + "_" + Path.GetFileName(video.Filename) + ".png"))
            }).ToList());
        }

        /// <summary>
        /// Runs on the worker thread and sets each video's Thumbnail and state there. A PNG that
        /// already exists is reused without running the engine.
        /// </summary>
        private static void ThumbnailWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            using (var engine = new Engine())
            {
                foreach (ThumbnailWorkerArgs args in (List<ThumbnailWorkerArgs>)e.Argument)
                {
                    MediaFileExtended video = args.VideoMediaFile;
                    video.Thumbnail = args.ThumbnailFile;
                    if (!File.Exists(args.ThumbnailFile.Filename))
                    {
                        video.ThumbnailGenerationState = ThumbnailGenerationState.Generating;
                        try
                        {
                            engine.CustomCommand(MediaToolKitExtendedOptionsManager.GetThumbnail(video, args.ThumbnailFile, new ConversionOptions()));
                        }
                        catch (Exception)
                        {
                            // An unreadable video keeps no thumbnail; the others still get theirs.
                        }
                    }
                    // The state depends on whether the PNG exists afterwards, not on the command,
                    // so a run that throws or writes nothing ends as Failed.
                    video.ThumbnailGenerationState = File.Exists(args.ThumbnailFile.Filename) ? ThumbnailGenerationState.Generated : ThumbnailGenerationState.Failed;
                }
            }
        }

        private MediaFileExtended ChosenVideo()
        {
            return VideosListView.SelectedItem as MediaFileExtended;
        }

        /// <summary>
        /// Returns true when the action must stop, so callers read it as "refused". The message box
        /// appears only in that case.
        /// </summary>
        private bool Refuse(bool allowed, string message)
        {
            if (!allowed)
            {
                MaterialMessageBox.ShowDialog(message, null, null, MessageBoxButton.OK, PackIconKind.Alert);
            }
            return !allowed;
        }

        /// <summary>
        /// Null means no folder: the dialog was cancelled or gave a blank path.
        /// </summary>
        private static string ChooseFolder()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath) ? dialog.SelectedPath : null;
            }
        }

        /// <summary>
        /// Only the file name is logged, without its folder.
        /// </summary>
        private static void Log(string fileName, string operation)
        {
            App.sqlManager.AddLog(new SQLManager.Logs
            {
                DateCreated = DateTime.Now,
                UserName = App.UserManager.User.Username,
                FileName = Path.GetFileName(fileName),
                Operation = operation
            });
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            MediaFileExtended video = ChosenVideo();
            // The null test comes first, so no permission message appears when nothing is chosen.
            if (video == null || Refuse(App.UserManager.User.CanView, Messages.NotHavePermission))
            {
                return;
            }
            // Any earlier player is closed first, so its handler is detached and its file
            // released.
            ClosePlayer();
            player = new ElvidorMediaPlayer(video) { DataContext = video };
            player.CurrentTimeChanged += Player_CurrentTimeChanged;
            PlayerContainer.Content = player;
        }

        private void ClosePlayer()
        {
            if (player != null)
            {
                player.CurrentTimeChanged -= Player_CurrentTimeChanged;
                // Clearing the source stops the playback and lets the file go.
                player.mePlayer.Source = null;
                PlayerContainer.Content = null;
                player = null;
            }
        }

        private void ShowMapButton_Click(object sender, RoutedEventArgs e)
        {
            MediaFileExtended video = ChosenVideo();
            if (video == null || Refuse(App.UserManager.User.CanView, Messages.NotHavePermission))
            {
                return;
            }
            // A route with no points has nothing to show, so only a snackbar appears.
            if (video.LatLongs.Count == 0)
            {
                MainWindow.ShowSnackbar(Labels.HasNoMapData);
                return;
            }
            CloseMap();
            mapVideo = video;
            markerIndex = 0;
            map = new ElvidorMapControl(video) { Width = 400 };
            // The map's own close request goes through CloseMap, so mapVideo is cleared and the
            // marker updates stop.
            map.MapCloseRequested += (mapSender, mapArgs) => CloseMap();
            MapContainer.Content = map;
        }

        private void CloseMap()
        {
            MapContainer.Content = null;
            map = null;
            mapVideo = null;
        }

        /// <summary>
        /// Moves the map's marker to the point of the route that lies as far along it as the
        /// playback is along the video.
        /// </summary>
        private void Player_CurrentTimeChanged(object sender, EventArgs e)
        {
            // The marker moves only while a map is open, the player shows the same video as the
            // map, and the video's length is known. A zero length would give no usable fraction.
            if (map == null || player.DataContext != mapVideo || player.TotalSeconds <= 0)
            {
                return;
            }
            List<string[]> route = mapVideo.LatLongs;
            // The playback fraction is scaled to the last index and capped there. Example: 30 s
            // into a 120 s video with 9 points gives 0.25 * 8 = 2, so point 2; at the end 1.0 * 8
            // = 8, the last point.
            int index = (int)Math.Min(route.Count - 1, player.CurrentTime / player.TotalSeconds * (route.Count - 1));
            // The map is moved only when the index changes, not on every time update.
            if (index != markerIndex)
            {
                markerIndex = index;
                // With -n, exiftool prints plain decimal degrees, so the text is parsed with the
                // invariant culture whatever the UI culture is.
                map.UpdateMarkerPosition(double.Parse(route[index][0], CultureInfo.InvariantCulture), double.Parse(route[index][1], CultureInfo.InvariantCulture));
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            MediaFileExtended video = ChosenVideo();
            if (video != null)
            {
                new EditVideoWindow(video) { Owner = Window.GetWindow(this) }.ShowDialog();
            }
        }

        private void BlurButton_Click(object sender, RoutedEventArgs e)
        {
            MediaFileExtended video = ChosenVideo();
            if (video == null || Refuse(App.UserManager.User.CanExport, Messages.NotHaveExportPermission))
            {
                return;
            }
            // The mask is drawn on the frame the player shows, or on the first one.
            TimeSpan position = player != null && player.DataContext == video ? TimeSpan.FromSeconds(player.CurrentTime) : TimeSpan.Zero;
            var blurWindow = new BlurAndExportWindow(video, position) { Owner = Window.GetWindow(this) };
            string folder;
            // Nothing is exported unless the blur window returns true and a folder is chosen.
            if (blurWindow.ShowDialog() != true || (folder = ChooseFolder()) == null)
            {
                return;
            }

            // Example: clip.mp4 is exported as clip_blurred.mp4 in the chosen folder.
            var output = new MediaFile(Path.Combine(folder, Path.GetFileNameWithoutExtension(video.Filename) + "_blurred" + Path.GetExtension(video.Filename)));
            var worker = new BackgroundWorker();
            // This runs on a worker thread. The video and output come from this click, and the
            // mask path comes in as the argument.
            worker.DoWork += (workerSender, workerArgs) =>
            {
                var args = (EditExportVideoWorkerArgs)workerArgs.Argument;
                try
                {
                    using (var engine = new Engine())
                    {
                        engine.CustomCommand(MediaToolKitExtendedOptionsManager.BlurVideo(video, output, new FileInfo(args.MaskImage)));
                    }
                }
                finally
                {
                    // The mask is a temp file of the blur window's, needed only by this export.
                    File.Delete(args.MaskImage);
                }
                // The log row is added only when the blur command returned, because an exception
                // skips this line and reaches RunWorkerCompleted as Error.
                Log(output.Filename, "BlurExport");
            };
            worker.RunWorkerCompleted += (workerSender, workerArgs) =>
                MainWindow.ShowSnackbar(workerArgs.Error == null ? Messages.ExportCompleted : workerArgs.Error.Message);
            MainWindow.ShowSnackbar(Messages.ExportStarting);
            worker.RunWorkerAsync(new EditExportVideoWorkerArgs { MaskImage = blurWindow.MaskFile });
        }

        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // A visible progress indicator means an export is running, so further clicks do
            // nothing until RunWorkerCompleted hides it.
            if (Refuse(App.UserManager.User.CanExport, Messages.NotHaveExportPermission) || ButtonProgressAssist.GetIsIndicatorVisible(ExportButton))
            {
                return;
            }
            // Uses the ticked items (IsSelected), not the list's SelectedItem that the
            // single-video actions use.
            List<MediaFileExtended> selected = videos.Where(video => video.IsSelected).ToList();
            string folder;
            if (selected.Count == 0 || (folder = ChooseFolder()) == null)
            {
                return;
            }

            ButtonProgressAssist.SetIsIndicatorVisible(ExportButton, true);
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.DoWork += (workerSender, workerArgs) =>
            {
                // Progress is over all the bytes to copy, reported after each 4 MB block.
                long total = Math.Max(1, selected.Sum(video => new FileInfo(video.Filename).Length));
                long done = 0;
                var buffer = new byte[4 * 1024 * 1024];
                foreach (MediaFileExtended video in selected)
                {
                    // Files go straight into the chosen folder under their own names, and
                    // File.Create overwrites a file of that name there.
                    string destination = Path.Combine(folder, Path.GetFileName(video.Filename));
                    using (var source = File.OpenRead(video.Filename))
                    using (var target = File.Create(destination))
                    {
                        int read;
                        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, read);
                            done += read;
                            // Example: 3 MB done of a 12 MB total gives 3 * 100 / 12 = 25. The
                            // product is computed as a long, and the Max(1, ...) in total keeps
                            // the division valid when every file is empty. The argument is passed
                            // on as UserState, so the progress handler can reach the button and
                            // its text.
                            worker.ReportProgress((int)(done * 100 / total), workerArgs.Argument);
                        }
                    }
                    Log(destination, "Export");
                }
            };
            // ProgressChanged runs on the UI thread, so it can set the button's value and text.
            worker.ProgressChanged += (workerSender, workerArgs) =>
            {
                var progress = (ExportProgressArgs)workerArgs.UserState;
                ButtonProgressAssist.SetValue(progress.ExportButton, workerArgs.ProgressPercentage);
                progress.ExportButtonTextBlock.Text = Messages.Exporting + " " + workerArgs.ProgressPercentage + "%";
            };
            worker.RunWorkerCompleted += (workerSender, workerArgs) =>
            {
                // Runs on success and on error alike, so the indicator is cleared and a new export
                // is allowed.
                ButtonProgressAssist.SetIsIndicatorVisible(ExportButton, false);
                ExportButtonTextBlock.Text = "Export selected";
                MainWindow.ShowSnackbar(workerArgs.Error == null ? Messages.ExportCompleted : workerArgs.Error.Message);
            };
            worker.RunWorkerAsync(new ExportProgressArgs { ExportButton = ExportButton, ExportButtonTextBlock = ExportButtonTextBlock });
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (Refuse(App.UserManager.User.CanDelete, Messages.NotHaveDeletePermission))
            {
                return;
            }
            List<MediaFileExtended> selected = videos.Where(video => video.IsSelected).ToList();
            // Nothing is deleted unless some videos are ticked and the answer is Yes.
            if (selected.Count == 0 || MaterialMessageBox.ShowDialog(Messages.WantToDeleteVideoMultiple, null, Labels.DeleteVideos, MessageBoxButton.YesNo, PackIconKind.Alert) != MessageBoxResult.Yes)
            {
                return;
            }
            // The player and the map are closed first, so the player releases the file before it
            // is deleted.
            ClosePlayer();
            CloseMap();
            foreach (MediaFileExtended video in selected)
            {
                VideoManager.DeleteVideo(video.Filename);
                // Each file is logged after its video and sidecar are gone.
                Log(video.Filename, "Delete");
            }
            MainWindow.ShowSnackbar(Messages.VideosDeleted);
            // Reloading rebuilds the list and starts a new thumbnail worker, which reuses the
            // cached PNGs.
            LoadVideos();
        }
    }

    /// <summary>
    /// Shows a path by its file name.
    /// </summary>
    public class FileNameConverter : IValueConverter
    {
        /// <summary>
        /// A value that isn't a string reaches Path.GetFileName as null, which gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Path.GetFileName(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter is one-way; a file name can't be turned back into its full path.
            throw new NotSupportedException();
        }
    }
}
