using System.Collections.Generic;
using System.Drawing;
using Tordavia.FCM.FaceDetection.Drawing;

namespace Tordavia.FCM.FaceDetection.Result
{
    /// <summary>
    /// The outcome of one frame. Image and ResultB64 are only set when Error is null.
    /// </summary>
    public class FaceDetectorResult
    {
        private readonly Image _frame;

        internal FaceDetectorResult(ErrorCode? error, BBox mainBBox, IEnumerable<BBox> otherBBoxes,
            Image frame, Image image = null, string resultB64 = null)
        {
            Error = error;
            MainBBox = mainBBox;
            OtherBBoxes = otherBBoxes;
            _frame = frame;
            Image = image;
            ResultB64 = resultB64;
        }

        public ErrorCode? Error { get; private set; }
        // Null when no face was found
        public BBox MainBBox { get; private set; }
        public IEnumerable<BBox> OtherBBoxes { get; private set; }
        public Image Image { get; private set; }
        // Image as a JPEG at the configured OutputQuality, in Base64
        public string ResultB64 { get; private set; }

        /// <summary>
        /// The whole frame with its faces drawn on a copy.
        /// </summary>
        public Image DrawResultFace(bool drawText, bool mirror)
        {
            return Debug.DrawFaces(_frame, MainBBox, OtherBBoxes, mirror, drawText);
        }
    }
}
