/*
 * Pairs a thumbnail file with the video entry it belongs to.
 */
using MediaToolkit.Model;

namespace RenvoFen.Model
{
    public class ThumbnailWorkerArgs
    {
        public MediaFile ThumbnailFile { get; set; }
        public MediaFileExtended VideoMediaFile { get; set; }
    }
}
