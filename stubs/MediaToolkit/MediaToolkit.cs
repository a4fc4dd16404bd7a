// Stand-in for the MediaToolkit package (not served here): the media file and option types that RenvoFen uses,
// and an Engine that runs ffmpeg from PATH.
using System;
using System.Diagnostics;
using System.Globalization;
using MediaToolkit.Model;
using MediaToolkit.Options;

namespace MediaToolkit.Model
{
    public class MediaFile
    {
        public MediaFile()
        {
        }

        public MediaFile(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; set; }
    }
}

namespace MediaToolkit.Options
{
    public enum Target { Default }
    public enum TargetStandard { Default }
    public enum AudioSampleRate { Default }
    public enum VideoSize { Default, Custom }
    public enum VideoAspectRatio { Default }

    public class CropRectangle
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class ConversionOptions
    {
        public TimeSpan? Seek { get; set; }
        public TimeSpan? MaxVideoDuration { get; set; }
        public Target Target { get; set; }
        public TargetStandard TargetStandard { get; set; }
        public int? AudioBitRate { get; set; }
        public AudioSampleRate AudioSampleRate { get; set; }
        public int? VideoBitRate { get; set; }
        public int? VideoFps { get; set; }
        public VideoSize VideoSize { get; set; }
        public int? CustomWidth { get; set; }
        public int? CustomHeight { get; set; }
        public VideoAspectRatio VideoAspectRatio { get; set; }
        public CropRectangle SourceCrop { get; set; }
        public bool BaselineProfile { get; set; }

        /// <summary>Keeps <paramref name="length"/> of the media from <paramref name="seek"/> on.</summary>
        public void CutMedia(TimeSpan seek, TimeSpan length)
        {
            Seek = seek;
            MaxVideoDuration = length;
        }
    }
}

namespace MediaToolkit
{
    public class Engine : IDisposable
    {
        /// <summary>Writes the frame at options.Seek (the start when unset) of input to output as an image.</summary>
        public void GetThumbnail(MediaFile inputFile, MediaFile outputFile, ConversionOptions options)
        {
            var seek = (options?.Seek ?? TimeSpan.Zero).TotalSeconds.ToString(CultureInfo.InvariantCulture);
            CustomCommand($"-ss {seek} -i \"{inputFile.Filename}\" -vframes 1 -y \"{outputFile.Filename}\"");
        }

        /// <summary>Runs ffmpeg with these arguments and waits; a failure throws with ffmpeg's error text.</summary>
        public void CustomCommand(string ffmpegCommand)
        {
            var startInfo = new ProcessStartInfo("ffmpeg", "-nostdin -hide_banner -loglevel error " + ffmpegCommand)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("ffmpeg failed: " + error);
            }
        }

        public void Dispose()
        {
        }
    }
}
