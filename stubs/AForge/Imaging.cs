// Stand-in for AForge.NET's rotation filter (AForge.Imaging.Filters). It turns a bitmap clockwise
// by quarter turns, the only angles its caller passes; other angles are not supported.
using System;
using System.Drawing;

namespace AForge.Imaging.Filters
{
    public class RotateBilinear
    {
        private readonly double _angle;

        public RotateBilinear(double angle)
        {
            _angle = angle;
        }

        /// <summary>
        /// Returns a new bitmap; the source is left as it is.
        /// </summary>
        public Bitmap Apply(Bitmap image)
        {
            if (_angle % 90 != 0)
            {
                throw new NotSupportedException("Only quarter turns are supported");
            }
            RotateFlipType[] quarterTurns =
            {
                RotateFlipType.RotateNoneFlipNone, RotateFlipType.Rotate90FlipNone,
                RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate270FlipNone
            };
            var rotated = new Bitmap(image);
            rotated.RotateFlip(quarterTurns[((int)_angle / 90 % 4 + 4) % 4]);
            return rotated;
        }
    }
}
