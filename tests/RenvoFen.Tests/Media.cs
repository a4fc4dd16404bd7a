/*
 * Test helpers that make clips with ffmpeg through MediaToolkit's Engine and read facts about them
 * back from ffprobe's text output. Run starts ffprobe or any other program and returns its
 * standard output.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using MediaToolkit;

namespace RenvoFen.Tests
{
    /// <summary>
    /// Makes the test clips with ffmpeg in a temp folder, and measures them with ffprobe.
    /// </summary>
    internal static class Media
    {
        internal static string NewFolder()
        {
            // The random name keeps parallel test classes apart. These folders are never deleted
            // here.
            string folder = Path.Combine(Path.GetTempPath(), "RenvoFenTests", Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A 320x240 clip, with a sound track unless told otherwise.</summary>
        internal static string MakeClip(string folder, string name, int seconds = 3, bool sound = true)
        {
            string file = Path.Combine(folder, name);
            using (var engine = new Engine())
            {
                // Both inputs come from lavfi sources bounded by the same duration. The aac codec
                // option is added only when the sine input is, and -y overwrites an existing file.
                engine.CustomCommand($"-f lavfi -i testsrc=duration={seconds}:size=320x240:rate=25 " + (sound ? $"-f lavfi -i sine=duration={seconds} -c:a aac " : "") +
                    $"-c:v libx264 -pix_fmt yuv420p -y \"{file}\"");
            }
            return file;
        }

        internal static string Run(string program, string arguments)
        {
            // Redirecting standard output needs UseShellExecute set to false.
            var startInfo = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(startInfo))
            {
                // Reading to the end before waiting keeps a full output pipe from blocking the
                // child process, which would stall WaitForExit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>The video's width and height, as "160x80".</summary>
        internal static string FrameSize(string file)
        {
            // With p=0 the entry names are dropped and s=x joins the two values, so the output is
            // for example "160x80". Trim removes the trailing newline.
            return Run("ffprobe", $"-v error -select_streams v:0 -show_entries stream=width,height -of csv=s=x:p=0 \"{file}\"").Trim();
        }

        internal static double Duration(string file)
        {
            // ffprobe prints the duration with a dot decimal point, hence the invariant culture.
            // Empty output, as for a missing file, makes Parse throw.
            return double.Parse(Run("ffprobe", $"-v error -show_entries format=duration -of csv=p=0 \"{file}\"").Trim(), CultureInfo.InvariantCulture);
        }
    }
}
