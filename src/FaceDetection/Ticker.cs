using Tordavia.FCM.FaceDetection.Result;
using Tordavia.FCM.Exceptions;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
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
        // 1 while a detection runs
        private int _runningFaceDetection;
        private CancellationTokenSource _faceDetectioncancelationTokenSource;
        private Task<FaceDetectorResult> _faceDetection;
        // Keeps a swap of the detector apart from the start of a detection on it
        private readonly object _faceDetectorLock = new object();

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

                // The old detector is disposed once a detection in flight on it has ended, so it
                // must not be shared with other code.
                lock (_faceDetectorLock)
                {
                    IFaceDetector oldFaceDetector = _faceDetector;
                    (_faceDetection ?? Task.CompletedTask).ContinueWith(t => oldFaceDetector.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
                    _faceDetector = value;
                }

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
            _runningFaceDetection = 0;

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
            bool isRunning = IsRunning;
            Stop();
            _timer.Interval = interval;
            if (isRunning)
            {
                Start();
            }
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
            // produces no NewFace. A detection that fails after Dispose still comes here.
            _faceDetectioncancelationTokenSource?.Cancel();
            _timer?.Stop();
        }

        private async void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            FaceDetectorResult result = null;
            // System.Timers fires on pool threads, so a tick is skipped while an earlier detection
            // is still running. Checked and set in one step, as two ticks can come at once.
            if (Interlocked.Exchange(ref _runningFaceDetection, 1) == 1)
            {
                return;
            }

            try
            {
                Image image = _capture.TakeCapture();
                if (image != null)
                {
                    // The capture is this run's own copy, freed once the detection has ended.
                    using (image)
                    {
                        // A fresh token source is made per detection and cleared in finally, so
                        // Stop only cancels the current run.
                        _faceDetectioncancelationTokenSource = new CancellationTokenSource();
                        lock (_faceDetectorLock)
                        {
                            _faceDetection = _faceDetector.DetectAsync(image, Crop, _faceDetectioncancelationTokenSource.Token);
                        }
                        result = await _faceDetection;
                    }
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
                _runningFaceDetection = 0;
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
            lock (_faceDetectorLock)
            {
                IFaceDetector faceDetector = _faceDetector;
                (_faceDetection ?? Task.CompletedTask).ContinueWith(t => faceDetector?.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            }
        }

        public event EventHandler<NewFaceEventArgs> NewFace;
        public event EventHandler<ExceptionEventArgs> OnError;
    }
}
