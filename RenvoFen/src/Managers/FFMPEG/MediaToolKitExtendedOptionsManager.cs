using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MediaToolkit.Model;
using MediaToolkit.Options;

namespace RenvoFen.Managers.FFMPEG
{
    /// <summary>
    /// Builds ffmpeg argument strings; file names are wrapped in double quotes so paths with spaces
    /// stay a single argument.
    /// </summary>
    public class MediaToolKitExtendedOptionsManager
    {
        /// <summary>
        /// Null options give a plain input-to-output conversion. Every option is appended in a
        /// fixed order and the output path always comes last.
        /// </summary>
        internal static string Convert(MediaFile inputFile, MediaFile outputFile, ExtendedConversionOptions conversionOptions)
        {
            
            StringBuilder sb = new StringBuilder();
            if (conversionOptions == null)
            {
                return sb.AppendFormat(" -i \"{0}\"  \"{1}\" ", inputFile.Filename, outputFile.Filename).ToString();
            }
            // -ss placed before -i seeks the input before decoding. Invariant culture keeps the
            // decimal point, so 1.5 seconds is written "1.5" and not "1,5".
            if (conversionOptions.Seek != null)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, " -ss {0} ", conversionOptions.Seek.Value.TotalSeconds);
            }

            sb.AppendFormat(" -i \"{0}\" ", inputFile.Filename);
            // The video filters are gathered here and written as one chain at the end, because
            // ffmpeg keeps only the last -vf option.
            var videoFilters = new List<string>();
            // A target preset fixes the codecs and size itself, so every later option is skipped
            // and the method returns here.
            if (conversionOptions.Target != Target.Default)
            {
                sb.Append(" -target ");
                if (conversionOptions.TargetStandard != TargetStandard.Default)
                {
                    // For example a standard of Pal and a target of Dvd give "-target pal-dvd".
                    sb.AppendFormat(" {0}-{1} \"{2}\" ", conversionOptions.TargetStandard.ToLower(), conversionOptions.Target.ToLower(),
                        outputFile.Filename);
                    return sb.ToString();
                }
                sb.AppendFormat("{0} \"{1}\" ", conversionOptions.Target.ToLower(), outputFile.Filename);

                return sb.ToString();

            }
            if (conversionOptions.AudioBitRate != null)
            {
                // The bit rate is in kilobits, so 128 becomes "-ab 128k".
                sb.AppendFormat(" -ab {0}k", conversionOptions.AudioBitRate);
            }
            if (conversionOptions.AudioSampleRate != AudioSampleRate.Default)
            {
                // The enum name carries an "Hz" suffix that ffmpeg does not accept, so it is
                // stripped to leave the bare number.
                sb.AppendFormat(" -ar {0} ", conversionOptions.AudioSampleRate.Remove("Hz"));
            }


            if (conversionOptions.MaxVideoDuration != null)
            {
                sb.AppendFormat(" -t {0} ", conversionOptions.MaxVideoDuration);
            }

            if (conversionOptions.VideoBitRate != null)
            {
                sb.AppendFormat(" -b {0}k ", conversionOptions.VideoBitRate);
            }

            if (conversionOptions.VideoFps != null)
            {
                sb.AppendFormat(" -r {0} ", conversionOptions.VideoFps);
            }

            if (conversionOptions.VideoSize == VideoSize.Custom)
            {
                // A missing dimension becomes -2, which makes ffmpeg keep the aspect ratio and
                // round that side to an even number.
                videoFilters.Add(string.Format("scale={0}:{1}", conversionOptions.CustomWidth ?? -2, conversionOptions.CustomHeight ?? -2));
            }
            else if (conversionOptions.VideoSize != VideoSize.Default)
            {
                var size = conversionOptions.VideoSize.ToLower();
                // Names that begin with "_" (for example a leading-digit size) lose every
                // underscore; any other underscore becomes "-".
                if (size.StartsWith("_"))
                {
                    size = size.Replace("_", "");
                }

                if (size.Contains("_"))
                {
                    size = size.Replace("_", "-");
                }
                sb.AppendFormat(" -s {0} ", size);
            }

            if (conversionOptions.VideoAspectRatio != VideoAspectRatio.Default)
            {
                var aspect = conversionOptions.VideoAspectRatio.ToString();
                // Aspect names drop their first character and turn "_" into ":", so a name of the
                // form "R16_9" becomes "16:9".
                aspect = aspect.Substring(1);
                aspect = aspect.Replace("_", ":");

                sb.AppendFormat(" -aspect {0} ", aspect);
            }

            if (conversionOptions.SourceCrop != null)
            {
                var crop = conversionOptions.SourceCrop;
                // The crop filter takes width:height:x:y, so the size comes before the offset. The
                // source is cropped before it is scaled.
                videoFilters.Insert(0, string.Format("crop={0}:{1}:{2}:{3}",crop.Width,crop.Height, crop.X, crop.Y));
            }

            if (conversionOptions.SourceBlur != null)
            {
                var blur = conversionOptions.SourceBlur;
                // Blurs only the rectangle: the region is cropped and blurred, then laid back over
                // the original at the same x and y, before any other video filter. The chain is then
                // written as a complex graph whose explicit maps keep the filtered video and the
                // audio streams, when there are any.
                videoFilters.Insert(0, string.Format("[0:v]crop={0}:{1}:{2}:{3},boxblur=10[fg];[0:v][fg]overlay={2}:{3}",blur.Width,blur.Height, blur.X, blur.Y));
            }

            if (conversionOptions.BaselineProfile)
            {
                sb.Append(" -profile:v baseline ");
            }

            if (!string.IsNullOrEmpty(conversionOptions.CustomVideoCodec))
            {
                sb.AppendFormat(" -c:v {0}", conversionOptions.CustomVideoCodec);
            }
            if (!string.IsNullOrEmpty(conversionOptions.CustomAudioCodec))
            {
                sb.AppendFormat(" -c:a {0}", conversionOptions.CustomAudioCodec);
            }
            if (!string.IsNullOrEmpty(conversionOptions.CustomPixelFormat))
            {
                sb.AppendFormat(" -pix_fmt {0}", conversionOptions.CustomPixelFormat);
            }
            if (conversionOptions.EnableDeinterlace) {
                // This one flag also adds -strict -2, stereo audio, overwrite (-y) and the medium
                // preset, not only deinterlacing. ffmpeg dropped its -deinterlace option, so the
                // yadif filter deinterlaces.
                videoFilters.Add("yadif");
                sb.Append(" -strict -2 -ac 2 -y -preset medium");
            }

            if (videoFilters.Count > 0)
            {
                sb.AppendFormat(conversionOptions.SourceBlur != null ? " -filter_complex \"{0}[v]\" -map \"[v]\" -map 0:a? " : " -vf \"{0}\" ", string.Join(",", videoFilters));
            }

            sb.AppendFormat(" \"{0}\"", outputFile.Filename);

            return sb.ToString();




        }

        /// <summary>
        /// The mask is read as a looped still image so it lasts the whole clip; its alpha decides
        /// which pixels are blurred. The looped mask never ends, so alphamerge stops with the clip
        /// (shortest=1) and -shortest ends the output with it. The audio, when there is any, is
        /// copied without re-encoding.
        /// </summary>
        internal static string BlurVideo(MediaFile inputFile, MediaFile outputFile, System.IO.FileInfo maskImage)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(" -i \"{0}\"", inputFile.Filename);
            sb.Append(" -loop 1");
            sb.AppendFormat(" -i \"{0}\"", maskImage.FullName);
            sb.Append(" -filter_complex \"[0:v][1:v]alphamerge=shortest=1, boxblur = 10[fg]; [0:v] [fg] overlay[v]\" -map \"[v]\" -map 0:a? -c:a copy -shortest");
            sb.AppendFormat(" \"{0}\"", outputFile.Filename);
            return sb.ToString();
        }

        /// <summary>
        /// Builds the arguments that extract a single frame of a media file as a PNG thumbnail.
        /// </summary>
        public static string GetThumbnail(MediaFile inputFile, MediaFile outputFile, ConversionOptions conversionOptions)
        {
            StringBuilder outputString = new StringBuilder();

            // With no seek given, the frame is taken at 1 second. Invariant culture keeps the
            // decimal point.
            outputString.AppendFormat(CultureInfo.InvariantCulture, " -ss {0} ",
                conversionOptions.Seek.GetValueOrDefault(TimeSpan.FromSeconds(1)).TotalSeconds);

            outputString.AppendFormat(" -i \"{0}\" ", inputFile.Filename);
            // A single frame written as PNG, with the audio dropped (-an).
            outputString.AppendFormat(" -vframes {0} ", 1);
            outputString.Append(@" -vcodec png -an");

            return outputString.AppendFormat(" \"{0}\" ", outputFile.Filename).ToString();
        }


    }
}
