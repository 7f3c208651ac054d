using System.Drawing;

namespace Tordavia.FCM.FaceDetection
{

    /// <summary>
    /// Capture base interface
    /// </summary>
    public interface ICapture
    {
        /// <summary>
        /// Capture a frame of video and convert it into an Image
        /// </summary>
        /// <returns>
        /// The Image as it was captured
        /// </returns>
        Image TakeCapture();
    }
}
