using System;
using System.Drawing;
using System.Windows.Media.Imaging;
using Tordavia.FCM.FaceDetection.Result;
using Tordavia.FCM.Utils.Extensions;

namespace Tordavia.FCM
{
    /// <summary>
    /// Holds data relative to a detection faces event
    /// </summary>
    public class FacesDetectedEventArgs : EventArgs
    {
        /// <summary>
        /// Passed to DrawResultFace whenever the debug image is requested.
        /// </summary>
        private const bool _drawDebugText = true;
        private readonly FaceDetectorResult _faceDetectorResult;

        internal FacesDetectedEventArgs(FaceDetectorResult res)
        {
            _faceDetectorResult = res;
        }

        /// <summary>
        /// The captured Image of the face. 
        /// </summary>
        public Image Image => _faceDetectorResult.Image;

        /// <summary>
        /// The Base64 representation of the captured image of the face. 
        /// </summary>
        public string Base64Image => _faceDetectorResult.ResultB64;

        /// <summary>
        /// Converts the captured Image into a BitmapSource.
        /// </summary>
        /// <param name="debug">If true draws a cross in the middle of the eyes of the face</param>
        /// <param name="mirror">If false mirrors the field of view (a mirror does the inverse so by default it would look normal)</param>
        /// <returns></returns>
        public BitmapSource ImageBitmapSource(bool debug = false, bool mirror = false)
        {
            // A new Bitmap is made from the image before conversion; with debug true the drawn
            // result face is used instead of the captured Image. Both copies are freed after it.
            using (Image drawn = debug ? _faceDetectorResult.DrawResultFace(_drawDebugText, mirror) : null)
            using (var bitmap = new Bitmap(drawn ?? Image))
            {
                return bitmap.ToBitmapSource();
            }
        }
    }
}
