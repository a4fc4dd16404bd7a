using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RenvoFen.Model;

namespace RenvoFen.Managers
{
    /// <summary>
    /// The video files of a camera drive or of the backup folder, and the JSON sidecar
    /// (<c>&lt;video&gt;.json</c>) that a backup writes beside each copy.
    /// </summary>
    internal static class VideoManager
    {
        internal const string DateFormat = "yyyy/MM/dd HH:mm:ss";

        private static readonly string[] VideoExtensions = { ".mp4", ".mov", ".avi" };

        /// <summary>
        /// The videos in the folder and below it; folders that can't be read (such as a drive's
        /// System Volume Information) are passed over, and a missing folder gives none.
        /// </summary>
        internal static List<string> GetVideoFiles(string folder)
        {
            var files = new List<string>();
            if (!Directory.Exists(folder))
            {
                return files;
            }
            try
            {
                files.AddRange(Directory.GetFiles(folder).Where(file => VideoExtensions.Contains(Path.GetExtension(file).ToLowerInvariant())));
                foreach (string subfolder in Directory.GetDirectories(folder))
                {
                    files.AddRange(GetVideoFiles(subfolder));
                }
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            return files;
        }

        /// <summary>
        /// The GPS route that exiftool reads from the video's metadata (embedded tracks included),
        /// one {latitude, longitude} pair per point; empty when the video has no GPS.
        /// </summary>
        internal static List<string[]> GetLatLongs(string exifToolPath, string videoFile)
        {
            var startInfo = new ProcessStartInfo(exifToolPath, "-ee -n -p \"$GPSLatitude,$GPSLongitude\" \"" + videoFile + "\"")
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output.Split('\n')
                    .Select(line => line.Trim().Split(','))
                    .Where(point => point.Length == 2)
                    .ToList();
            }
        }

        /// <summary>
        /// Deletes the video and its sidecar.
        /// </summary>
        internal static void DeleteVideo(string videoFile)
        {
            File.Delete(videoFile);
            File.Delete(videoFile + ".json");
        }

        internal static void SaveVideoInfo(string videoFile, JsonVideoInfo videoInfo)
        {
            File.WriteAllText(videoFile + ".json", JsonConvert.SerializeObject(videoInfo, Formatting.Indented));
        }

        /// <summary>
        /// The video with its file dates and, when it has a sidecar, who backed it up from which
        /// device, when it was recorded and its route.
        /// </summary>
        internal static MediaFileExtended LoadVideo(string videoFile)
        {
            var file = new FileInfo(videoFile);
            var video = new MediaFileExtended(videoFile)
            {
                DateCreated = file.CreationTime.ToString(DateFormat),
                DateModified = file.LastWriteTime.ToString(DateFormat)
            };
            string sidecar = videoFile + ".json";
            if (File.Exists(sidecar))
            {
                var videoInfo = JsonConvert.DeserializeObject<JsonVideoInfo>(File.ReadAllText(sidecar));
                video.BackupBy = videoInfo.BackupBy;
                video.DeviceID = videoInfo.DeviceID;
                video.DeviceName = videoInfo.DeviceModelName;
                video.MediaCreated = videoInfo.RecordDate;
                video.LatLongs = videoInfo.LatLongs;
            }
            return video;
        }
    }
}
