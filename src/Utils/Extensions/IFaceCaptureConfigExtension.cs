/*
 * Runs the face detection checks before the webcam checks, so a bad ticker interval is reported
 * ahead of a bad start timeout.
 */
namespace Tordavia.FCM.Utils.Extensions
{
    public static class IFaceCaptureConfigExtension
    {
        public static void Validate(this IFaceCaptureConfig config)
        {
            FaceDetectionConfigExtension.Validate(config);
            WebcamConfigExtension.Validate(config);
        }
    }
}
