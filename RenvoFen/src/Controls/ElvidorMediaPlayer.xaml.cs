/*
 * Wraps a media element with play/pause, a millisecond progress slider and a fullscreen toggle. A
 * 1 ms DispatcherTimer polls the player. It pauses at the end, keeps the slider in step unless the
 * user is dragging, and publishes the position as whole seconds in CurrentTime. Dragging pauses
 * playback, seeks while the value changes, and resumes on release. Fullscreen builds a second
 * instance of this control inside a FullscreenVideoDialog for the same media file. That instance
 * holds the dialog reference and closes the dialog when toggled back.
 */
using MaterialDesignThemes.Wpf;
using RenvoFen.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace RenvoFen.Controls
{
    /// <summary>
    /// Interaction logic for ElvidorMediaPlayer.xaml
    /// </summary>

    public partial class ElvidorMediaPlayer : UserControl
    {
        public static readonly DependencyProperty VideoSourceProperty =
            DependencyProperty.Register("VideoSource", typeof(Uri), typeof(ElvidorMediaPlayer));

        private double _currentTime;
        public double CurrentTime
        {
            get
            {
                return _currentTime;
            }
            set
            {
                _currentTime = value;
                // The event is raised with a null sender, so handlers cannot tell which player
                // changed.
                CurrentTimeChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        private bool _isPlaying;


        /// <summary>
        /// The event is static: it fires for an isPlaying change on any instance, again with a null
        /// sender.
        /// </summary>
        public static event EventHandler isPlayingChanged;
        public event EventHandler CurrentTimeChanged;

        public bool isPlaying
        {
            get
            {
                return _isPlaying;
            }
            set
            {
                _isPlaying = value;
                isPlayingChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public Uri VideoSource
        {
            get
            {
                return this.GetValue(VideoSourceProperty) as Uri;
            }
            set
            {
                this.SetValue(VideoSourceProperty, value);
            }
        }

        public double TotalSeconds
        {
            get
            {
                // Zero while NaturalDuration has no value, that is, before media has opened.
                return mePlayer.NaturalDuration.GetValueOrDefault().TotalSeconds;
            }
        }

        private bool isUserDraggingSlider;
        private Dialogs.FullscreenVideoDialog fsDialogRef;

        public ElvidorMediaPlayer(MediaFileExtended mediaFile = null,Dialogs.FullscreenVideoDialog dialogRef = null)
        {
            this.InitializeComponent();

            // The fullscreen path needs a non-null mediaFile and is the only place DataContext is
            // set here. Other callers must bind it themselves for FullscreenButton_Click to work.
            if (dialogRef != null)
            {
                fsDialogRef = dialogRef;
                this.DataContext = mediaFile;
                mediaFile.IsFullscreen = true;
            }

            var timer = new DispatcherTimer();
            // At 1 ms the timer effectively ticks as often as the dispatcher allows.
            timer.Interval = TimeSpan.FromMilliseconds(1);
            timer.Tick += Timer_Tick;

            // The timer only runs when a file was given, and only while the player is shown.
            if(mediaFile != null)
            {
                mePlayer.Open(new Uri(mediaFile.Filename));
                timer.Start();
                // Restarting on Loaded and stopping on Unloaded lets polling resume when the
                // control is shown again.
                Loaded += (s, e) => timer.Start();
                Unloaded += (s, e) => timer.Stop();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // End of media is detected by exact equality. For example, with a 60000 ms duration,
            // it pauses only once Position reports 60000 ms.
            if (this.mePlayer.NaturalDuration.HasValue && this.mePlayer.NaturalDuration.Value.TotalMilliseconds == mePlayer.Position.TotalMilliseconds)
            {
                mePlayer.Pause();
                isPlaying = false;
            }
            if (mePlayer.Source != null)
            {
                if (mePlayer.NaturalDuration.HasValue && !isUserDraggingSlider)
                {
                    progressSlider.Minimum = 0;
                    progressSlider.Maximum = mePlayer.NaturalDuration.Value.TotalMilliseconds;
                    // Slider units are milliseconds, the same units ProgressSlider_ValueChanged
                    // reads back.
                    progressSlider.Value = mePlayer.Position.TotalMilliseconds;
                }
            }
            // Floors to whole seconds, so 12.7 s gives 12. The setter already raises
            // CurrentTimeChanged, and the next line raises it a second time each tick.
            this.CurrentTime = Math.Floor(mePlayer.Position.TotalSeconds);
            CurrentTimeChanged?.Invoke(null, EventArgs.Empty);
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // Playback is gated on the current user's CanView, checked again on each click.
            if(!App.UserManager.User.CanView)
            {
                MaterialDesignMessageBox.MaterialMessageBox.ShowDialog("You don't have permission to do that.", null, null, MessageBoxButton.OK, PackIconKind.ExclamationThick, null, null);
                return;
            }
            if(isPlaying)
            {
                this.mePlayer.Pause();
                isPlaying = false;
            }
            else
            {
                this.mePlayer.Play();
                isPlaying = true;
            }
        }

        private void ProgressSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isUserDraggingSlider)
            {
                // Only user drags seek. Timer_Tick updates arrive while the flag is false, so they
                // only move the thumb.
                mePlayer.Position = TimeSpan.FromMilliseconds(progressSlider.Value);
            }
            // The label is refreshed for every change. For example, 3725000 ms shows as 01:02:05.
            timeText.Text = TimeSpan.FromMilliseconds(progressSlider.Value).ToString(@"hh\:mm\:ss");
        }

        private void ProgressSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            mePlayer.Pause();
            isUserDraggingSlider = true;
        }

        private void ProgressSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Release always resumes playback and sets no isPlaying, even if the video was paused
            // before the drag.
            this.mePlayer.Play();
            isUserDraggingSlider = false;
        }

        private void FullscreenButton_Click(object sender, RoutedEventArgs e)
        {
            // Relies on the button's DataContext being the MediaFileExtended being played.
            var video = (sender as Button).DataContext as MediaFileExtended;
            if (video.IsFullscreen)
            {
                if(fsDialogRef != null)
                {
                    // Only the fullscreen instance holds a dialog reference, so toggling off in
                    // the inline player just clears the flag.
                    fsDialogRef.Close();
                    fsDialogRef = null;
                }
                video.IsFullscreen = false;
            }
            else
            {
                video.IsFullscreen = true;
                // The inline player is stopped so only the new fullscreen instance plays. Its
                // constructor opens the same file and sets IsFullscreen again.
                mePlayer.Stop();

                var fullscreen = new Dialogs.FullscreenVideoDialog();
                var fullscreenPlayer = new ElvidorMediaPlayer(video, fullscreen);
                fullscreen.Content = fullscreenPlayer;
                fullscreen.Show();
            }
        }

        private void Player_IsFullscreenChanged(object sender, bool e)
        {

        }

        private void FullscreenButton_Initialized(object sender, EventArgs e)
        {

        }
    }
}
