using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tordavia.FCM.FaceDetection;
using Tordavia.FCM.FaceDetection.Result;

namespace Tordavia.FCM.Tests
{
    /// <summary>
    /// 1280x720 webcam frames: a plain wall with a skin-toned ellipse for each face.
    /// </summary>
    internal static class TestFrames
    {
        internal static readonly Color Wall = Color.FromArgb(170, 190, 220);
        internal static readonly Color Skin = Color.FromArgb(224, 172, 140);
        // A face at arm's length, in the middle of the frame
        internal static readonly Rectangle Face = new Rectangle(520, 200, 240, 320);

        internal static Bitmap Frame(params Rectangle[] faces)
        {
            return Frame(Wall, Skin, faces);
        }

        internal static Bitmap Frame(Color wall, Color skin, params Rectangle[] faces)
        {
            var frame = new Bitmap(1280, 720);
            using (var graphics = Graphics.FromImage(frame))
            using (var brush = new SolidBrush(skin))
            {
                graphics.Clear(wall);
                foreach (Rectangle face in faces)
                {
                    graphics.FillEllipse(brush, face);
                }
            }
            return frame;
        }
    }

    internal class StillCapture : ICapture
    {
        private readonly Image _frame;

        internal StillCapture(Image frame)
        {
            _frame = frame;
        }

        public Image TakeCapture()
        {
            lock (_frame)
            {
                return (Image)_frame.Clone();
            }
        }
    }

    /// <summary>
    /// A detector whose detections wait for Release and then fail if it was disposed meanwhile, as
    /// one that frees its model on Dispose would.
    /// </summary>
    internal class HeldDetector : IFaceDetector
    {
        internal readonly ManualResetEventSlim Detecting = new ManualResetEventSlim();
        internal readonly ManualResetEventSlim Release = new ManualResetEventSlim();
        internal readonly ManualResetEventSlim Disposed = new ManualResetEventSlim();

        public Task<FaceDetectorResult> DetectAsync(Image image, bool crop, CancellationToken token)
        {
            return Task.Run(() =>
            {
                Detecting.Set();
                Release.Wait(5000);
                if (Disposed.IsSet)
                {
                    throw new ObjectDisposedException(nameof(HeldDetector));
                }
                token.ThrowIfCancellationRequested();
                return new FaceDetectorResult(ErrorCode.NoFaceDetected, null, Enumerable.Empty<BBox>(), null);
            });
        }

        public void Dispose()
        {
            Disposed.Set();
        }
    }
}
