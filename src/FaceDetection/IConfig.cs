using Tordavia.FCM.FaceDetection.Images;

namespace Tordavia.FCM.FaceDetection
{
    /// <summary>
    /// The detector settings; FaceDetectorFactory applies each of them to every frame.
    /// </summary>
    public interface IConfig
    {
        // Least probability a face candidate needs
        FaceConfidenceThreshold ProbabilityThreshold { get; }
        // Margin added around the face when it is cropped, relative to the face's size
        float CroppingRelativeMargin { get; }
        // Least mean colour saturation (0 to 1) of a frame that is not gray scale
        float GrayScaleThreshold { get; }
        // Area in pixels from which a second face counts as another person
        int MultiFaceAreaThreshold { get; }
        // Overlap (intersection over union) above which two candidates are the same face
        float FaceOverlapingThreshold { get; }
        // Bounds of the mean luminance (0 to 1) of the face
        float LowBrightnessThreshold { get; }
        float HighBrightnessThreshold { get; }
        // Least area in pixels of the main face
        int MinMainFaceArea { get; }
        // Room that must be left around the face inside the frame, relative to the face's size
        float MinRelativeAreaAroundFace { get; }
        // Bounds of the face's width relative to the frame's width
        float MinFaceRelativeSize { get; }
        float MaxFaceRelativeSize { get; }
        // JPEG quality of the result image
        ImageQuality OutputQuality { get; }
        // Frames in a row the face must hold still before it is captured
        int NumberStableFrames { get; }
        // Least overlap (intersection over union) of the face with the previous frame's face
        float StabilityConfidenceThreshold { get; }
    }
}
