/*
 * Wraps an AForge VideoCaptureDevice as a capture source. The constructor checks the rotation,
 * picks the device mode that matches the configured resolution and frame rate, and prepares a
 * one-shot start timer; Play starts the camera and that timer. Each frame arrives on the camera's
 * thread, where it is copied, optionally rotated, stored and cloned again for NewFrame.
 * TakeCapture clones the stored frame. Camera failures, and a start with no frame before the
 * timeout, go out through OnError rather than as exceptions.
 */
using AForge.Imaging.Filters;
using AForge.Video;
using AForge.Video.DirectShow;
using SD = System.Drawing;
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Timers;
using Tordavia.FCM.Exceptions;
using Tordavia.FCM.FaceDetection;
using Tordavia.FCM.FaceDetection.Cropping;

namespace Tordavia.FCM.WebcamStream
{
    internal class Stream : ICapture, IDisposable
    {
        /// <summary>
        /// Both events start with an empty delegate, so they are invoked with no null check.
        /// </summary>
        public event EventHandler<NewFrameEventArgs> NewFrame = delegate { };
        public event EventHandler<ExceptionEventArgs> OnError = delegate { };

        public bool IsRunning { get { return _camera.IsRunning; } }

        public string Id { get; private set; }

        public int? AverageFrameRate { get; private set; }
        public Resolution? Resolution { get; private set; }

        private readonly ICroppingService _croppingService;
        private readonly VideoCaptureDevice _camera;
        private readonly Timer _timeoutTimer;
        // Guards _currentFrame, which is replaced and freed on the camera's thread while
        // TakeCapture copies it on the ticker's.
        private readonly object _frameLock = new object();
        private SD.Image _currentFrame;
        private int? _rotateDegrees;

        public Stream(string webcamId, IWebcamConfig config)
        {
            Id = webcamId;

            // Allowed values are null, 0, 90, 180 and 270; 45 or -90 throws, and null or 0 leaves
            // frames unrotated.
            if (config.RotateDegrees.HasValue
                && config.RotateDegrees != 0
                && config.RotateDegrees != 90
                && config.RotateDegrees != 180
                && config.RotateDegrees != 270)
            {
                throw new ArgumentException("Invalid degrees value");
            }
            _rotateDegrees = config.RotateDegrees;

            _croppingService = new CroppingService(0f);
            _camera = new VideoCaptureDevice(webcamId);
            _camera.NewFrame += Cam_NewFrame;

            // Resolution and frame rate must both be set, since .Value on an empty nullable throws
            // InvalidOperationException. Matching is exact, so a 1280x720 request at 30 fps skips
            // a 1280x720 mode at 15 fps.
            var capabilities = _camera.VideoCapabilities
                .Where(c => c.FrameSize.Width == config.CameraResolution.Value.Width()
                         && c.FrameSize.Height == config.CameraResolution.Value.Height()
                         && c.AverageFrameRate == config.CameraAverageFrameRate.Value);
            if (!capabilities.Any())
            {
                throw new WebcamStreamException("webcam stream failed: no camera available with requested video capabilities");
            }

            // When several modes match, the first one listed is used.
            _camera.VideoResolution = capabilities.First();
            // Recorded so that FaceCaptureViewModel.ShouldRefreshWebcam can tell an unchanged
            // configuration from a new one.
            Resolution = config.CameraResolution;
            AverageFrameRate = config.CameraAverageFrameRate;
            _camera.PlayingFinished += Camera_PlayingFinished;

            // With AutoReset false, the timer fires at most once per Start.
            _timeoutTimer = new Timer { AutoReset = false };
            _timeoutTimer.Elapsed += (sender, e) => ThrowStartTimeoutError();
        }

        private void Camera_PlayingFinished(object sender, ReasonToFinishPlaying reason)
        {
            // let webcam init handle camera stop for some reasons
            var allowedReasons = new[] { ReasonToFinishPlaying.StoppedByUser };

            // Every other reason, such as DeviceLost or VideoSourceError, becomes a
            // WebcamStreamException sent through OnError.
            if (!allowedReasons.Contains(reason))
            {
                var ex = new WebcamStreamException($"webcam stream failed: {reason.ToString()}");
                OnError.Invoke(this, new ExceptionEventArgs(ex));
            }
        }

        public void Play(int cameraStartTimeout)
        {
            // Calling Play while running does nothing, so the timeout is not rearmed.
            if (!IsRunning)
            {
                _camera.Start();
                _timeoutTimer.Interval = cameraStartTimeout;
                _timeoutTimer.Start();
            }
        }

        public void Stop()
        {
            if (IsRunning)
            {
                _camera.Stop();
                // Freeing the frame under the lock keeps TakeCapture from cloning an image while
                // it is being disposed.
                lock (_frameLock)
                {
                    _currentFrame?.Dispose();
                    _currentFrame = null;
                }
                // Stopping the timer keeps a later elapse from reporting a start failure after a
                // deliberate stop.
                _timeoutTimer.Stop();
            }
        }

        private void ThrowStartTimeoutError()
        {
            // Any frame that arrives before the timeout cancels the failure; with none, the camera
            // is stopped and OnError is raised.
            if (_currentFrame == null)
            {
                _camera.Stop();
                var ex = new WebcamStreamException("the webcam stream cannot be initialized");
                OnError.Invoke(this, new ExceptionEventArgs(ex));
            }
        }

        /// <summary>
        /// The caller owns the returned copy; it is null before the first frame and after Stop or
        /// Dispose.
        /// </summary>
        public SD.Image TakeCapture()
        {
            lock (_frameLock)
            {
                return (SD.Image)_currentFrame?.Clone();
            }
        }

        private void Cam_NewFrame(object sender, AForge.Video.NewFrameEventArgs eventArgs)
        {
            // The frame is kept beyond this handler, so the library's bitmap is copied first.
            var frame = (SD.Bitmap)eventArgs.Frame.Clone();
            // Rotation builds a new bitmap, so the unrotated copy is freed right after.
            if (frame != null && _rotateDegrees.HasValue && _rotateDegrees.Value != 0)
            {
                SD.Bitmap unrotated = frame;
                frame = Rotate(unrotated);
                unrotated.Dispose();
            }
            lock (_frameLock)
            {
                _currentFrame?.Dispose();
                _currentFrame = frame;
            }
            // Subscribers get their own clone, so disposing it leaves the stored frame untouched.
            NewFrame(this, new NewFrameEventArgs((SD.Image)frame.Clone()));
        }

        public void Dispose()
        {
            if (IsRunning)
            {
                Stop();
            }
            _camera.PlayingFinished -= Camera_PlayingFinished;
            _camera.NewFrame -= Cam_NewFrame;
            // A camera that stopped by itself leaves its last frame and may leave the timeout
            // pending.
            _timeoutTimer.Dispose();
            lock (_frameLock)
            {
                _currentFrame?.Dispose();
                _currentFrame = null;
            }
        }

        /// <summary>
        /// Rotates a 24bpp RGB copy of the frame; Apply returns a new bitmap, and the temporary
        /// copy is disposed on return.
        /// </summary>
        private SD.Bitmap Rotate(SD.Bitmap bmp)
        {
            var rotate = new RotateBilinear(_rotateDegrees.Value);
            using (var clone = bmp.Clone(
                new SD.Rectangle(0, 0, bmp.Width, bmp.Height),
                PixelFormat.Format24bppRgb))
            {
                return rotate.Apply(clone);
            }
        }

        private SD.Bitmap Crop(SD.Bitmap bmp)
        {
            // Takes a centered square whose side equals the height: a 640x480 frame gives x = (640
            // - 480) / 2 = 80 and a 480x480 region.
            int x = (bmp.Width - bmp.Height) / 2;
            int size = bmp.Height;
            return new SD.Bitmap(_croppingService.Crop(bmp, new SD.Rectangle(x, 0, size, bmp.Height)));
        }
    }
}
