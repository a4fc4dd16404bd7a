/*
 * Tests VideoManager on files in a temp folder. The tests cover reading GPS points through
 * exiftool, the JSON sidecar written beside a video and read back by LoadVideo, and the recursive
 * listing of video files. The GPS test needs exiftool on the path, and it passes the program name
 * to GetLatLongs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RenvoFen.Managers;
using RenvoFen.Model;
using Xunit;

namespace RenvoFen.Tests
{
    public class VideoManagerTests
    {
        private readonly string folder = Media.NewFolder();

        [Fact]
        public void GpsRouteIsReadByExiftoolAndEmptyWithoutGps()
        {
            string withGps = Media.MakeClip(folder, "gps.mp4", 1);
            string withoutGps = Media.MakeClip(folder, "plain.mp4", 1);
            // Writes one coordinate pair into the clip's metadata; the second clip gets none.
            Media.Run("exiftool", $"-overwrite_original -GPSCoordinates=\"35.5, -139.25\" \"{withGps}\"");

            List<string[]> route = VideoManager.GetLatLongs("exiftool", withGps);

            // The point comes back as one pair of strings, latitude then longitude, and a clip
            // without GPS gives an empty list.
            Assert.Equal(new[] { new[] { "35.5", "-139.25" } }, route);
            Assert.Empty(VideoManager.GetLatLongs("exiftool", withoutGps));
        }

        [Fact]
        public void SidecarWrittenAtBackupIsReadWithTheVideo()
        {
            string video = Path.Combine(folder, "clip.mp4");
            // The video file is empty; only its path, its sidecar data and its file date are
            // checked.
            File.WriteAllText(video, "");
            VideoManager.SaveVideoInfo(video, new JsonVideoInfo
            {
                BackupBy = "officer",
                RecordDate = "2026/12/01 10:00:00",
                DeviceID = "CAM01",
                DeviceModelName = "RX3Pro",
                LatLongs = new List<string[]> { new[] { "1.5", "2.5" }, new[] { "1.6", "2.6" } }
            });

            MediaFileExtended loaded = VideoManager.LoadVideo(video);

            Assert.Equal(video, loaded.Filename);
            Assert.Equal(("officer", "CAM01", "RX3Pro", "2026/12/01 10:00:00"), (loaded.BackupBy, loaded.DeviceID, loaded.DeviceName, loaded.MediaCreated));
            Assert.Equal(new[] { new[] { "1.5", "2.5" }, new[] { "1.6", "2.6" } }, loaded.LatLongs);
            Assert.NotNull(loaded.DateModified);

            VideoManager.DeleteVideo(video);
            // The folder ends up empty, so DeleteVideo removes the sidecar along with the video.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void OnlyVideoFilesAreListedFromEveryFolderLevel()
        {
            Directory.CreateDirectory(Path.Combine(folder, "DCIM", "100"));
            // The files include a sidecar and a text file that must be skipped, an upper-case
            // extension, and a file two levels deep.
            foreach (string name in new[] { "a.mp4", "a.mp4.json", "notes.txt", Path.Combine("DCIM", "b.MOV"), Path.Combine("DCIM", "100", "c.avi") })
            {
                File.WriteAllText(Path.Combine(folder, name), "");
            }

            // Sorting by name makes the check independent of the order in which the files are
            // listed.
            var names = VideoManager.GetVideoFiles(folder).Select(Path.GetFileName).OrderBy(name => name);

            Assert.Equal(new[] { "a.mp4", "b.MOV", "c.avi" }, names);
            // A folder that does not exist yields an empty list rather than an exception.
            Assert.Empty(VideoManager.GetVideoFiles(Path.Combine(folder, "missing")));
        }
    }
}
