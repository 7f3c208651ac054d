/*
 * A complete set of detector settings, which FaceDetector also uses to copy any configuration it
 * is given. Ratios are fractions from 0 to 1 and areas are in pixels. The two enums carry their
 * own numbers: FaceConfidenceThreshold counts in percent, and ImageQuality gives the JPEG quality.
 */
using Tordavia.FCM.FaceDetection.Images;

namespace Tordavia.FCM.FaceDetection
{
    /// <summary>
    /// Settings that pass validation and let a face at arm's length in a 1280x720 webcam frame
    /// pass the detector.
    /// </summary>
    public class DefaultConfig : IConfig
    {
        public DefaultConfig()
        {
            // Medium is 70, so a candidate needs a probability of at least 0.7.
            ProbabilityThreshold = FaceConfidenceThreshold.Medium;
            CroppingRelativeMargin = 0.2f;
            GrayScaleThreshold = 0.05f;
            MultiFaceAreaThreshold = 5000;
            FaceOverlapingThreshold = 0.3f;
            LowBrightnessThreshold = 0.25f;
            HighBrightnessThreshold = 0.85f;
            // In a 1280 pixel wide frame, the face must be at least 128 and at most 768 pixels
            // wide. A 128x128 face, at 16384 pixels, also clears this area.
            MinMainFaceArea = 10000;
            MinRelativeAreaAroundFace = 0.1f;
            MinFaceRelativeSize = 0.1f;
            MaxFaceRelativeSize = 0.6f;
            OutputQuality = ImageQuality.High;
            NumberStableFrames = 3;
            StabilityConfidenceThreshold = 0.8f;
        }

        public virtual FaceConfidenceThreshold ProbabilityThreshold { get; set; }
        public virtual float CroppingRelativeMargin { get; set; }
        public virtual float GrayScaleThreshold { get; set; }
        public virtual int MultiFaceAreaThreshold { get; set; }
        public virtual float FaceOverlapingThreshold { get; set; }
        public virtual float LowBrightnessThreshold { get; set; }
        public virtual float HighBrightnessThreshold { get; set; }
        public virtual int MinMainFaceArea { get; set; }
        public virtual float MinRelativeAreaAroundFace { get; set; }
        public virtual float MinFaceRelativeSize { get; set; }
        public virtual float MaxFaceRelativeSize { get; set; }
        public virtual ImageQuality OutputQuality { get; set; }
        public virtual int NumberStableFrames { get; set; }
        public virtual float StabilityConfidenceThreshold { get; set; }
    }
}
