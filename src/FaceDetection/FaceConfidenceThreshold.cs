namespace Tordavia.FCM.FaceDetection
{
    /// <summary>
    /// The least probability, in percent, that a face candidate needs.
    /// </summary>
    public enum FaceConfidenceThreshold
    {
        Low = 50,
        Medium = 70,
        High = 90
    }
}
