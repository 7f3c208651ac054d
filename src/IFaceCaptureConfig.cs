using Tordavia.FCM.MVVM.FaceCapture;
using Tordavia.FCM.WebcamStream;

namespace Tordavia.FCM
{
    /// <summary>
    /// The whole configuration of a FaceCapture: the face detection half and the webcam half,
    /// which FaceCaptureViewModel hands to the detector and to the stream.
    /// </summary>
    public interface IFaceCaptureConfig : IFaceDetectionConfig, IWebcamConfig
    {
    }
}
