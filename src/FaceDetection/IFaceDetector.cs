using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using Tordavia.FCM.FaceDetection.Result;

namespace Tordavia.FCM.FaceDetection
{
    /// <summary>
    /// Checks frames against the detection rules. Detection runs off the calling thread; a
    /// cancelled detection throws OperationCanceledException with the given token.
    /// </summary>
    public interface IFaceDetector : IDisposable
    {
        Task<FaceDetectorResult> DetectAsync(Image image, bool crop, CancellationToken token);
    }
}
