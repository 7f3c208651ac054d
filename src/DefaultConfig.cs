/*
 * Supplies the default settings for the face capture control. It extends the face-detection
 * defaults with cropping, debug, detection-ticker and webcam values. FaceCaptureProperties builds
 * one shared instance and reads each of its values as the default of the matching dependency
 * property.
 */
using Tordavia.FCM.FaceDetection;
using Tordavia.FCM.WebcamStream;

namespace Tordavia.FCM
{
    public class DefaultConfig : FaceDetection.DefaultConfig, IFaceCaptureConfig
    {
        public DefaultConfig()
            : base()
        {
            NumberStableFrames = 4;
            Crop = true;
            Debug = false;
            FaceDetectionTickerInterval = 160;

            WebcamIndex = 0;
            WebcamStartTimeout = 5000;
            CameraResolution = Resolution.HD720P;
            CameraAverageFrameRate = 30;
            RotateDegrees = 0;
        }

        public virtual bool Crop { get; set; }
        public virtual bool Debug { get; set; }
        public virtual int FaceDetectionTickerInterval { get; set; }
        public virtual int? WebcamIndex { get; set; }
        public virtual int WebcamStartTimeout { get; set; }
        public virtual Resolution? CameraResolution { get; set; }
        public virtual int? CameraAverageFrameRate { get; set; }
        public virtual int? RotateDegrees { get; set; }
    }
}
