/*
 * True only when the index, resolution and average frame rate are all set; Stream's constructor
 * reads the last two with .Value.
 */
namespace Tordavia.FCM.WebcamStream
{
    public static class IWebcamConfigExtensions
    {
        public static bool IsComplete(this IWebcamConfig config)
        {
            return config.WebcamIndex.HasValue
                && config.CameraResolution.HasValue
                && config.CameraAverageFrameRate.HasValue;
        }
    }
}
