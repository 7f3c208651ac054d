/*
 * Cuts an area of a bitmap out as a separate image.
 */
using System.Drawing;

namespace Tordavia.FCM.FaceDetection.Cropping
{
    public interface ICroppingService
    {
        Image Crop(Bitmap image, Rectangle area);
    }
}
