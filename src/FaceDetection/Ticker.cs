using Tordavia.FCM.FaceDetection.Result;
using Tordavia.FCM.Exceptions;
using System;
using System.Drawing;
using System.Threading;
using System.Timers;

namespace Tordavia.FCM.FaceDetection
{
    public class NewFaceEventArgs
    {
        public FaceDetectorResult FaceResult { get; private set; }

        internal NewFaceEventArgs(FaceDetectorResult faceResult)
        {
            FaceResult = faceResult;
        }
    }

    /// <summary>
    /// Runs face detection on a timer, one frame at a time, and raises NewFace for each non-null
    /// result.
    /// </summary>
    public class Ticker : IDisposable
    {
        private IFaceDetector _faceDetector;
        private ICapture _capture;
        private System.Timers.Timer _timer;
        private bool _runningFaceDetection;
        private CancellationTokenSource _faceDetectioncancelationTokenSource;

        internal IFaceDetector FaceDetector
        {
            get { return _faceDetector; }
            set
            {
                bool isRunning = IsRunning;
                if (isRunning)
                {
                    Stop();
                }

                // The old detector is disposed before the swap, so it must not be shared with
                // other code.
                _faceDetector.Dispose();
                _faceDetector = value;

                if (isRunning)
                {
                    Start();
                }
            }
        }

        internal bool Crop { get; set; }

        internal ICapture Capture
        {
            get { return _capture; }
            set { _capture = value; }
        }

        public Ticker(
            int faceDetectionTickerInterval,
            bool crop,
            ICapture capture,
            IFaceDetector faceDetector)
        {
            Crop = crop;

            _capture = capture;
            _faceDetector = faceDetector;
            _runningFaceDetection = false;

            _timer = new System.Timers.Timer(faceDetectionTickerInterval);
            _timer.Elapsed += Timer_Elapsed;
        }

        //
        // Summary:
        //     Whether the ticker timer is running
        public bool IsRunning
        {
            get { return _timer.Enabled; }
        }

        //
        // Summary:
        //     Set the Ticker capture timer interval
        //
        // Parameters:
        //   interval:
        //     Ticker timer amount in milliseconds
        internal void SetInterval(int interval)
        {
            Stop();
            _timer.Interval = interval;
            Start();
        }

        //
        // Summary:
        //     Start the ticker
        public void Start()
        {
            _timer.Start();
        }

        //
        // Summary:
        //     Stop the ticker
        public void Stop()
        {
            // Cancels any detection in flight. Its OperationCanceledException is swallowed and
            // produces no NewFace.
            if (_faceDetectioncancelationTokenSource != null)
            {
                _faceDetectioncancelationTokenSource.Cancel();
            }
            _timer.Stop();
        }

        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            FaceDetectorResult result = null;
            // System.Timers fires on pool threads, so a tick is skipped while an earlier detection
            // is still running.
            if (_runningFaceDetection)
            {
                return;
            }

            _runningFaceDetection = true;

            try
            {
                Image image = _capture.TakeCapture();
                if (image != null)
                {
                    // A fresh token source is made per detection and cleared in finally, so Stop
                    // only cancels the current run.
                    _faceDetectioncancelationTokenSource = new CancellationTokenSource();
                    result = await _faceDetector.DetectAsync(image, Crop, _faceDetectioncancelationTokenSource.Token);
                }
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == _faceDetectioncancelationTokenSource.Token)
            {
            }
            catch (Exception ex)
            {
                Stop();
                OnError?.Invoke(this, new ExceptionEventArgs(ex));
            }
            finally
            {
                _faceDetectioncancelationTokenSource = null;
                _runningFaceDetection = false;
            }

            // NewFace is raised outside try, so an exception from a handler is not turned into
            // OnError.
            if (result != null)
            {
                NewFace?.Invoke(this, new NewFaceEventArgs(result));
            }
        }

        public void Dispose()
        {
            _timer.Elapsed -= Timer_Elapsed;
            _timer.Dispose();
            _timer = null;
            _faceDetector?.Dispose();
        }

        public event EventHandler<NewFaceEventArgs> NewFace;
        public event EventHandler<ExceptionEventArgs> OnError;
    }
}
