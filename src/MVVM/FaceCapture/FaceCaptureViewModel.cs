/*
 * Drives a webcam preview and timed face detection for the face capture view. A Stream pushes
 * frames that become frozen bitmaps on the model, with the latest detection's boxes drawn on them
 * in debug mode. A Ticker takes captures from the same stream, runs the detector and reports each
 * result. A result without an error stops both and raises FaceDetected; a result with an error
 * shows its code as feedback. Changing webcam or detection settings stops what is running, swaps
 * the stream or detector, and resumes the earlier running state.
 */
using Tordavia.FCM.Exceptions;
using Tordavia.FCM.FaceDetection;
using Tordavia.FCM.FaceDetection.Drawing;
using Tordavia.FCM.FaceDetection.Result;
using Tordavia.FCM.Utils.Extensions;
using Tordavia.FCM.WebcamStream;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;

namespace Tordavia.FCM.MVVM.FaceCapture
{
    internal class FaceCaptureViewModel : IDisposable
    {
        /// <summary>
        /// Both constants are passed to the debug drawing, to show the label text and to mirror it.
        /// </summary>
        private const bool _showDebugText = true;
        private const bool _mirrorDebugText = true;

        private Ticker _faceDetectorTicker;
        /// <summary>
        /// The latest detection result, used for debug boxes. It is cleared on stop and on a webcam
        /// change so that old boxes are not drawn.
        /// </summary>
        private FaceDetectorResult _currentFaceResult;
        private Stream _stream;

        private bool IsStreamRunning
        {
            get { return _stream != null && _stream.IsRunning; }
        }

        private bool IsTickerRunning
        {
            get
            {
                return _faceDetectorTicker != null && _faceDetectorTicker.IsRunning;
            }
        }

        public FaceCaptureModel Model { get; private set; }

        public event EventHandler<FacesDetectedEventArgs> FaceDetected;
        public event EventHandler<ExceptionEventArgs> OnError;
        public event EventHandler ReadyToCapture;

        public FaceCaptureViewModel(IFaceCaptureConfig config)
        {
            Model = new FaceCaptureModel(config.Debug);
            // An incomplete config leaves no stream, so the ticker is built with a null capture
            // and ReadyToCapture is not raised.
            if (config.IsComplete())
            {
                _stream = CreateStreamInstance(config);
            }

            IFaceDetector faceDetector = FaceDetectorFactory.NewInstance(config);
            _faceDetectorTicker = new Ticker(config.FaceDetectionTickerInterval, config.Crop, _stream, faceDetector);
            _faceDetectorTicker.NewFace += FaceDetectorTicker_NewFace;
            _faceDetectorTicker.OnError += FaceDetectorTicker_OnError;

            Model.IsValid = true;

            TriggerReadyToCaptureEvent();
        }

        /// <summary>
        /// If validation or detector creation fails, the model is marked invalid, so Start does
        /// nothing, and the ticker stays stopped. On success the ticker gets the new detector and
        /// disposes the old one once any detection on it ends. The ticker restarts only if it was
        /// running.
        /// </summary>
        public void SetFaceDetectionConfig(IFaceDetectionConfig config)
        {
            bool isTickerRunning = IsTickerRunning;
            if (isTickerRunning)
            {
                _faceDetectorTicker.Stop();
            }

            try
            {
                config.Validate();
                IFaceDetector faceDetector = FaceDetectorFactory.NewInstance(config);
                _faceDetectorTicker.FaceDetector = faceDetector;
                _faceDetectorTicker.Crop = config.Crop;
                // SetInterval keeps the ticker's state, so a stopped ticker stays stopped.
                _faceDetectorTicker.SetInterval(config.FaceDetectionTickerInterval);
                Model.IsValid = true;
                TriggerReadyToCaptureEvent();
            }
            catch (Exception ex)
            {
                if (IsTickerRunning)
                {
                    Stop();
                }
                Model.IsValid = false;
                ExceptionEventArgs args = new ExceptionEventArgs(ex);
                OnError?.Invoke(this, args);
                return;
            }

            // Debug drawing changes only after the new config has been accepted.
            Model.Debug = config.Debug;

            if (isTickerRunning)
            {
                _faceDetectorTicker.Start();
            }
        }

        public void SelectWebcam(IWebcamConfig webcamConfig)
        {
            try
            {
                // Returns early when the device, resolution and frame rate all match the current
                // stream. A bad index throws here and is reported through OnError.
                if (!ShouldRefreshWebcam(webcamConfig))
                {
                    return;
                }
                // Validation runs before teardown, so an invalid config leaves the current stream
                // untouched.
                webcamConfig.Validate();

                _currentFaceResult = null;

                bool isStreamRunning = IsStreamRunning;
                bool isTickerRunning = IsTickerRunning;

                if (isStreamRunning)
                {
                    _stream.Stop();
                }

                if (isTickerRunning)
                {
                    _faceDetectorTicker.Stop();
                }

                if (_stream != null)
                {
                    _stream.NewFrame -= Stream_NewFrame;
                    _stream.OnError -= Stream_OnError;
                    _stream.Dispose();
                    _stream = null;
                }

                // An incomplete config ends with no stream, so Start does nothing until a complete
                // config is selected.
                if (!webcamConfig.IsComplete())
                {
                    return;
                }

                _stream = CreateStreamInstance(webcamConfig);
                _faceDetectorTicker.Capture = _stream;

                if (isStreamRunning)
                {
                    _stream.Play(webcamConfig.WebcamStartTimeout);
                }

                if (isTickerRunning)
                {
                    _faceDetectorTicker.Start();
                }

                TriggerReadyToCaptureEvent();
            }
            catch (ArgumentOutOfRangeException aoex)
            {
                OnError?.Invoke(this, new ExceptionEventArgs(aoex));
            }
            catch (WebcamStreamException wsex)
            {
                OnError?.Invoke(this, new ExceptionEventArgs(wsex));
            }
        }

        public void Start(int webcamStartTimeout)
        {
            // Without a stream, as after an incomplete config, there is nothing to play.
            if (!Model.IsValid || _stream == null)
            {
                return;
            }

            _stream.Play(webcamStartTimeout);
            _faceDetectorTicker.Start();
        }

        /// <summary>
        /// Clears the shown frame, hides the feedback and drops the last result, so a later start
        /// shows no old boxes.
        /// </summary>
        public void Stop()
        {
            _faceDetectorTicker.Stop();
            _stream?.Stop();

            Model.CurrentFrame = null;
            Model.FeedbackMessageVisibility = Visibility.Collapsed;
            _currentFaceResult = null;
        }

        /// <summary>
        /// Disposing the ticker disposes its detector after any running detection ends. The model
        /// is dropped, so the instance cannot be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _stream?.Dispose();
            _faceDetectorTicker.Dispose();
            _faceDetectorTicker.NewFace -= FaceDetectorTicker_NewFace;
            _faceDetectorTicker.OnError -= FaceDetectorTicker_OnError;
            _faceDetectorTicker = null;
            Model = null;
        }

        /// <summary>
        /// A null index means no webcam and returns null. With two devices, index 2 or -1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private WebcamInfo GetWebcamInfo(int? index)
        {
            if(index == null)
            {
                return null;
            }

            var webcams = WebcamInfo.GetWebcamDevices();
            if(index < 0 || index >= webcams.Count())
            {
                throw new ArgumentOutOfRangeException("invalid camera index");
            }

            return webcams.ElementAt(index.Value);
        }

        /// <summary>
        /// With no stream, a config whose index, resolution and frame rate are all null compares
        /// equal at each step and returns false. With index 0 and a device present, the non-null
        /// moniker differs from the null Id, so it returns true.
        /// </summary>
        private bool ShouldRefreshWebcam(IWebcamConfig config)
        {
            if(GetWebcamInfo(config.WebcamIndex)?.MonikerString != _stream?.Id)
            {
                return true;
            }
            if(config.CameraResolution != _stream?.Resolution)
            {
                return true;
            }
            if(config.CameraAverageFrameRate != _stream?.AverageFrameRate)
            {
                return true;
            }
            return false;
        }

        private Stream CreateStreamInstance(IWebcamConfig webcamConfig)
        {
            var stream = new Stream(GetWebcamInfo(webcamConfig.WebcamIndex).MonikerString, webcamConfig);
            stream.NewFrame += Stream_NewFrame;
            stream.OnError += Stream_OnError;
            return stream;
        }

        /// <summary>
        /// Stream errors stop detection but leave the stream as it is before the error is
        /// forwarded.
        /// </summary>
        private void Stream_OnError(object sender, ExceptionEventArgs e)
        {
            _faceDetectorTicker.Stop();
            OnError?.Invoke(this, e);
        }

        private void FaceDetectorTicker_OnError(object sender, ExceptionEventArgs e)
        {
            OnError?.Invoke(this, e);
        }

        private void Stream_NewFrame(object sender, NewFrameEventArgs e)
        {
            Image image = e.Frame;

            // In debug mode with a result, DrawFaces returns the image to show; otherwise the
            // original frame is shown.
            if (Model.Debug && _currentFaceResult != null)
            {
                BBox mainBBox = _currentFaceResult.MainBBox;
                IEnumerable<BBox> otherBBoxes = _currentFaceResult.OtherBBoxes;

                image = Debug.DrawFaces(image, mainBBox, otherBBoxes, mirror: _mirrorDebugText, showText: _showDebugText);
            }

            // The frame and its copies are this handler's own, so each is freed once converted.
            using (e.Frame)
            using (image)
            using (var bitmap = new Bitmap(image))
            {
                var frame = bitmap.ToBitmapSource();
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it.
                frame.Freeze();

                Model.CurrentFrame = frame;
            }
        }

        private void FaceDetectorTicker_NewFace(object sender, NewFaceEventArgs e)
        {
            _currentFaceResult = e.FaceResult;

            if (e.FaceResult.Error == null)
            {
                // On success Stop runs first, clearing the frame and the stored result and
                // collapsing the feedback before FaceDetected. Because Error is null, the branch
                // below then sets the visibility to Hidden.
                Stop();
                FaceDetected?.Invoke(this, new FacesDetectedEventArgs(e.FaceResult));
            }

            if (e.FaceResult.Error.HasValue)
            {
                Model.FeedbackMessageVisibility = Visibility.Visible;
                Model.FeedbackCode = e.FaceResult.Error.Value;
            }
            else
            {
                Model.FeedbackMessageVisibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Raised only when a stream exists, so an incomplete webcam config never signals
        /// readiness.
        /// </summary>
        private void TriggerReadyToCaptureEvent()
        {
            if (_stream != null)
            {
                ReadyToCapture?.Invoke(this, new EventArgs());
            }
        }
    }
}
