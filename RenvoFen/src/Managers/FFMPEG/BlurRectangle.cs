/*
 * Holds a pixel rectangle as an X and Y offset plus a width and height, used to mark a region to
 * blur.
 */
using System.Security.Cryptography.X509Certificates;

namespace RenvoFen.Managers.FFMPEG
{
    public class BlurRectangle
    {
        public BlurRectangle()
        {

        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
