// Stand-in for the ffme.win package (not served here): its MediaElement plays through WPF's own MediaElement,
// so no FFmpeg libraries are loaded.
using System;
using System.Windows;
using System.Windows.Controls;
using Unosquare.FFME.Common;

namespace Unosquare.FFME
{
    public static class Library
    {
        public static string FFmpegDirectory { get; set; }
        public static bool EnableWpfMultiThreadedVideo { get; set; }

        /// <summary>WPF's player needs no FFmpeg, so there is nothing to load.</summary>
        public static bool LoadFFmpeg()
        {
            return true;
        }
    }

    public class MediaElement : ContentControl
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(MediaElement),
            new PropertyMetadata(null, (d, e) => ((MediaElement)d).Load((Uri)e.NewValue)));

        private readonly System.Windows.Controls.MediaElement player = new System.Windows.Controls.MediaElement
        {
            LoadedBehavior = MediaState.Manual
        };

        public event EventHandler<MediaOpenedEventArgs> MediaOpened;
        public event EventHandler MediaReady;

        public MediaElement()
        {
            Content = player;
            player.MediaOpened += (s, e) =>
            {
                MediaOpened?.Invoke(this, new MediaOpenedEventArgs());
                MediaReady?.Invoke(this, EventArgs.Empty);
            };
        }

        public Uri Source
        {
            get { return (Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>Zero until the media has opened.</summary>
        public TimeSpan? NaturalDuration
        {
            get { return player.NaturalDuration.HasTimeSpan ? player.NaturalDuration.TimeSpan : TimeSpan.Zero; }
        }

        public TimeSpan Position
        {
            get { return player.Position; }
            set { player.Position = value; }
        }

        public void Open(Uri source)
        {
            Source = source;
        }

        public void Play() { player.Play(); }
        public void Pause() { player.Pause(); }
        public void Stop() { player.Stop(); }

        /// <summary>Manual mode opens the media on the first Pause, which shows its first frame.</summary>
        private void Load(Uri source)
        {
            player.Source = source;
            if (source != null) player.Pause();
        }
    }
}

namespace Unosquare.FFME.Common
{
    public class MediaOpenedEventArgs : EventArgs
    {
    }
}
