using Tordavia.FCM.FaceDetection;

namespace Tordavia.FCM.MVVM.FaceCapture
{
    /// <summary>
    /// Detection settings that SetFaceDetectionConfig validates before applying.
    /// </summary>
    public interface IFaceDetectionConfig : IConfig
    {
        bool Crop { get; }
        bool Debug { get; }
        int FaceDetectionTickerInterval { get; }
    }
}
