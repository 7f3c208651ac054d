namespace Tordavia.FCM.FaceDetection.Images
{
    /// <summary>
    /// The JPEG quality of the result image.
    /// </summary>
    public enum ImageQuality
    {
        Low = 50,
        Medium = 75,
        High = 95
    }
}
