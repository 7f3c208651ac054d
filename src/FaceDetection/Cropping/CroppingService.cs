using System.Drawing;

namespace Tordavia.FCM.FaceDetection.Cropping
{
    public class CroppingService : ICroppingService
    {
        private readonly float _relativeMargin;

        public CroppingService(float relativeMargin)
        {
            _relativeMargin = relativeMargin;
        }

        /// <summary>
        /// Cuts out the area grown by the margin of its size on each side, clipped to the image.
        /// </summary>
        public Image Crop(Bitmap image, Rectangle area)
        {
            Rectangle grown = Rectangle.Inflate(area,
                (int)(area.Width * _relativeMargin), (int)(area.Height * _relativeMargin));
            grown.Intersect(new Rectangle(Point.Empty, image.Size));
            return image.Clone(grown, image.PixelFormat);
        }
    }
}
