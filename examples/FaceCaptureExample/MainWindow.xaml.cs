using System.Windows;
using Tordavia.FCM;
using Tordavia.FCM.Exceptions;
using Tordavia.FCM.WebcamStream;

namespace FaceCaptureExample
{
    /// <summary>
    /// Picks a webcam and its resolution, shows the live view and the face once it is captured.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Closed += (sender, e) =>
            {
                Capture.Dispose();
                Webcams.Dispose();
            };
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SelectWebcam(WebcamInfo.GetWebcamInfo(Webcams.SelectedIndex));
        }

        private void Webcams_SelectionChanged(object sender, WebcamSelectionEventArgs e)
        {
            SelectWebcam(e.WebcamInfo);
        }

        /// <summary>
        /// The resolution selector picks the new webcam's first resolution when it cannot keep the
        /// old one, so the capture takes both at once.
        /// </summary>
        private void SelectWebcam(WebcamInfo webcam)
        {
            Resolutions.SelectedWebcam = webcam?.MonikerString;
            Capture.WebcamIndex = webcam?.Index;
            SelectResolution(Resolutions.SelectedCapabilities);
        }

        private void Resolutions_SelectionChanged(object sender, ResolutionSelectionEventArgs e)
        {
            SelectResolution(e.WebcamCapabilities);
        }

        private void SelectResolution(WebcamCapabilities capabilities)
        {
            if (capabilities != null)
            {
                Capture.CameraResolution = capabilities.Resolution;
                Capture.CameraAverageFrameRate = capabilities.AverageFps;
            }
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            ErrorMessage.Text = string.Empty;
            CapturedFace.Source = null;
            Capture.Play();
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            Capture.Stop();
        }

        private void Capture_FaceDetected(object sender, FacesDetectedEventArgs e)
        {
            CapturedFace.Source = e.ImageBitmapSource();
        }

        private void Capture_OnError(object sender, ExceptionEventArgs e)
        {
            ErrorMessage.Text = e.Exception.Message;
        }
    }
}
