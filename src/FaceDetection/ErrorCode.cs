namespace Tordavia.FCM.FaceDetection
{
    /// <summary>
    /// Why the detector rejected a frame, one value for each of its rules. CodeToFeedbackConverter
    /// shows each through the resource FCMMessage_&lt;name&gt;.
    /// </summary>
    public enum ErrorCode
    {
        NoFaceDetected,
        MultipleFacesDetected,
        GrayScaleImage,
        FaceTooSmall,
        FaceTooBig,
        FaceTooCloseToBorder,
        LowBrightness,
        HighBrightness,
        FaceNotStable
    }
}
