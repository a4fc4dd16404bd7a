/*
 * Extends MediaToolkit's ConversionOptions with custom codec and pixel-format strings, a
 * deinterlace switch and a blur rectangle. The ffmpeg argument builder turns these into
 * command-line options.
 */
using MediaToolkit.Options;

namespace RenvoFen.Managers.FFMPEG
{
    public class ExtendedConversionOptions : ConversionOptions
    {
        public string CustomVideoCodec { get; set; }
        public string CustomAudioCodec { get; set; }
        public string CustomPixelFormat { get; set; }

        public bool EnableDeinterlace { get; set; }
        public BlurRectangle SourceBlur { get; set; }
    }
}
