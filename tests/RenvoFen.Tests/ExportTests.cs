/*
 * Checks the command strings built by MediaToolKitExtendedOptionsManager by running them on real
 * clips. Each test makes its input with Media.MakeClip in a temp folder of its own, passes the
 * built command to Engine.CustomCommand, and then measures the output with ffprobe (duration,
 * frame size) or reads its first bytes. The tests check the files ffmpeg actually writes, not the
 * command text, so ffprobe must be on the path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaToolkit;
using MediaToolkit.Model;
using MediaToolkit.Options;
using RenvoFen.Managers.FFMPEG;
using RenvoFen.Model;
using Xunit;

namespace RenvoFen.Tests
{
    /// <summary>
    /// The ffmpeg commands of the trim, blur and thumbnail jobs, run by the Engine as the program runs them.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh folder and its
        /// file names cannot collide with another test's.
        /// </summary>
        private readonly string folder = Media.NewFolder();

        [Fact]
        public void TrimExportWithEditVideoWindowsOptionsKeepsTheChosenSecond()
        {
            var video = new MediaFileExtended(Media.MakeClip(folder, "clip.mp4"));
            var output = new MediaFile { Filename = Path.Combine(folder, "clip_edited.mp4") };
            var options = new ExtendedConversionOptions();
            // The clip is the 3-second default, so the output should come out about one second
            // long.
            options.CutMedia(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            options.CustomPixelFormat = "yuv420p";
            options.EnableDeinterlace = true;
            options.CustomVideoCodec = "libx264";
            options.CustomAudioCodec = "aac";

            using (var engine = new Engine())
            {
                engine.CustomCommand(MediaToolKitExtendedOptionsManager.Convert(video, output, options));
            }

            // The range allows for encoders that end a little past or before the cut, at frame or
            // audio packet boundaries.
            Assert.InRange(Media.Duration(output.Filename), 0.9, 1.2);
        }

        [Fact]
        public void SizeCropBlurAndDeinterlaceAreAllAppliedToAClipWithoutSound()
        {
            // A 1-second clip with no audio stream, so the built command must not depend on a
            // sound track being present.
            var video = new MediaFileExtended(Media.MakeClip(folder, "silent.mp4", 1, sound: false));
            var scaled = new MediaFile(Path.Combine(folder, "silent_scaled.mp4"));
            var blurred = new MediaFile(Path.Combine(folder, "silent_blurred.mp4"));
            var options = new ExtendedConversionOptions
            {
                VideoSize = VideoSize.Custom,
                CustomWidth = 160,
                SourceCrop = new CropRectangle { X = 10, Y = 20, Width = 200, Height = 100 },
                EnableDeinterlace = true
            };

            using (var engine = new Engine())
            {
                engine.CustomCommand(MediaToolKitExtendedOptionsManager.Convert(video, scaled, options));
                // The same options object is reused, so the second export keeps the crop, scale
                // and deinterlace and adds the blur on top.
                options.SourceBlur = new BlurRectangle { X = 30, Y = 30, Width = 50, Height = 40 };
                engine.CustomCommand(MediaToolKitExtendedOptionsManager.Convert(video, blurred, options));
            }

            // The 200x100 crop is scaled to width 160 with its aspect kept: 160 × 100 / 200 = 80.
            // The blurred file must match, so the blur must not change the frame size.
            Assert.Equal("160x80", Media.FrameSize(scaled.Filename));
            Assert.Equal("160x80", Media.FrameSize(blurred.Filename));
        }

        [Fact]
        public async Task BlurExportEndsWithTheClipWithOrWithoutSound()
        {
            string mask = Path.Combine(folder, "mask.png");
            using (var engine = new Engine())
            {
                // Makes one 320x240 image, the clip's own size: black with a white filled box at
                // 40,40 of 100x80. BlurVideo takes it as the mask.
                engine.CustomCommand($"-f lavfi -i color=black:size=320x240 -vf \"drawbox=x=40:y=40:w=100:h=80:color=white:t=fill\" -frames:v 1 -y \"{mask}\"");
            }

            // Both runs use the same mask; the bool is part of each file name, so the with-sound
            // and silent files stay apart.
            foreach (bool sound in new[] { true, false })
            {
                var video = new MediaFileExtended(Media.MakeClip(folder, $"clip{sound}.mp4", 2, sound));
                var output = new MediaFile(Path.Combine(folder, $"clip{sound}_blurred.mp4"));

                var blur = Task.Run(() =>
                {
                    using (var engine = new Engine())
                    {
                        engine.CustomCommand(MediaToolKitExtendedOptionsManager.BlurVideo(video, output, new FileInfo(mask)));
                    }
                });

                // Racing the export against a 120-second delay makes a hung ffmpeg fail the test
                // instead of blocking the run. WhenAny returns whichever task finished first.
                Assert.Same(blur, await Task.WhenAny(blur, Task.Delay(TimeSpan.FromSeconds(120))));
                // Awaiting rethrows any exception the export raised.
                await blur;
                // The input is 2 seconds long, so a duration in this range means the output runs
                // to the clip's end.
                Assert.InRange(Media.Duration(output.Filename), 1.9, 2.2);
            }
        }

        [Fact]
        public void ThumbnailIsWrittenAsPng()
        {
            var video = new MediaFileExtended(Media.MakeClip(folder, "clip.mp4"));
            var thumbnail = new MediaFile(Path.Combine(folder, "clip.png"));

            using (var engine = new Engine())
            {
                engine.CustomCommand(MediaToolKitExtendedOptionsManager.GetThumbnail(video, thumbnail, new ConversionOptions()));
            }

            // Only the first eight bytes are compared, so the check rests on the file header and
            // not the image. A shorter file gives a shorter sequence and fails.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, File.ReadAllBytes(thumbnail.Filename).Take(8));
        }
    }
}
