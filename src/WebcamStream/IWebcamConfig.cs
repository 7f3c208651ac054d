namespace Tordavia.FCM.WebcamStream
{
    /// <summary>
    /// Null values leave the stream incomplete, and the view model then creates no stream.
    /// </summary>
    public interface IWebcamConfig
    {
        // Desired resolution
        Resolution? CameraResolution { get; }
        // Desired Frame Rate 
        int? CameraAverageFrameRate { get; }
        // Index for the device as it is shown in the SelectCamera
        int? WebcamIndex { get; }
        // Maximum time (milliseconds) to wait for the webcam to start sending images
        int WebcamStartTimeout { get; }
        // Clockwise rotation in degrees to properly orientate the frames 
        int? RotateDegrees { get; }
    }
}
