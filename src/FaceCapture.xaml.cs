/*
 * Wraps a FaceCaptureViewModel in a WPF user control and exposes every capture setting as a
 * dependency property registered in FaceCaptureProperties, with defaults taken from one shared
 * DefaultConfig. A change to a property runs a static callback that forwards to a static delegate,
 * and every live FaceCapture hears it. Each instance ignores changes made on other controls and
 * hands itself, as the whole IFaceCaptureConfig, to the view model: detector settings go to
 * SetFaceDetectionConfig and webcam settings to SelectWebcam. Events from the view model are
 * queued onto the control's dispatcher and re-raised with the control as sender. Dispose must run
 * once to unhook the static delegates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Tordavia.FCM.Exceptions;
using Tordavia.FCM.FaceDetection;
using Tordavia.FCM.FaceDetection.Images;
using Tordavia.FCM.WebcamStream;
using Tordavia.FCM.MVVM.FaceCapture;

namespace Tordavia.FCM
{
    /// <summary>
    /// Interaction logic for FaceCapture.xaml
    /// </summary>
    public partial class FaceCapture : UserControl, IFaceCaptureConfig, IFaceCapture, IDisposable
    {
        /// <summary>
        /// Created in the constructor and set to null by Dispose; Play, Stop and the re-raise
        /// handlers all go through it, so none of them may be used after Dispose.
        /// </summary>
        private FaceCaptureViewModel viewModel;

        public event EventHandler<FacesDetectedEventArgs> FaceDetected;
        public event EventHandler<ExceptionEventArgs> OnError;
        public event EventHandler ReadyToCapture;

        /// <summary>
        /// InitializeComponent must run first because FCMPanel is created by it, and the view model
        /// must exist before it is set as the panel's DataContext.
        /// </summary>
        public FaceCapture()
        {
            InitializeComponent();
            // The control itself is passed as the view model's config, so later setting changes
            // reach it by handing over this same object again.
            viewModel = new FaceCaptureViewModel(this);
            viewModel.FaceDetected += ViewModel_FaceDetected;
            viewModel.OnError += ViewModel_OnError;
            viewModel.ReadyToCapture += ViewModel_ReadyToCapture;
            FCMPanel.DataContext = viewModel;
            // These static events fire for a property change on any FaceCapture, so each instance
            // keeps to the changes of its own properties.
            FaceCaptureProperties.FaceDetectorConfigChanged += OnFaceDetectorConfigChanged;
            FaceCaptureProperties.WebcamConfigChanged += OnWebcamConfigChanged;
        }

        /// <summary>
        /// Runs for a change to camera resolution, frame rate, webcam index, start timeout or
        /// rotation; args are unused because the view model is given every webcam setting at once.
        /// </summary>
        private void OnWebcamConfigChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // The sender is the DependencyObject whose property changed, compared by reference, so
            // changes on other FaceCapture controls are ignored here.
            if (sender != this)
            {
                return;
            }
            viewModel.SelectWebcam(this);
        }

        /// <summary>
        /// Runs for a change to any detection, cropping, output or timing setting; the view model
        /// receives the full current configuration, not just the changed value.
        /// </summary>
        private void OnFaceDetectorConfigChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (sender != this)
            {
                return;
            }
            viewModel.SetFaceDetectionConfig(this);
        }

        #region data-bindings

        // Only define properties and bindings that are intended to be used outside this library
        public FaceConfidenceThreshold ProbabilityThreshold { get => (FaceConfidenceThreshold)GetValue(FaceCaptureProperties.ProbabilityThresholdProperty); set => SetValue(FaceCaptureProperties.ProbabilityThresholdProperty, value); }
        /// <summary>
        /// Each property stores its value in the matching DependencyProperty, so a set that changes
        /// the value runs that property's change callback and then one of the two handlers above.
        /// </summary>
        public float CroppingRelativeMargin { get => (float)GetValue(FaceCaptureProperties.CroppingRelativeMarginProperty); set => SetValue(FaceCaptureProperties.CroppingRelativeMarginProperty, value); }
        public float GrayScaleThreshold { get => (float)GetValue(FaceCaptureProperties.GrayScaleThresholdProperty); set => SetValue(FaceCaptureProperties.GrayScaleThresholdProperty, value); }
        public int MultiFaceAreaThreshold { get => (int)GetValue(FaceCaptureProperties.MultiFaceAreaThresholdProperty); set => SetValue(FaceCaptureProperties.MultiFaceAreaThresholdProperty, value); }
        public float FaceOverlapingThreshold { get => (float)GetValue(FaceCaptureProperties.FaceOverlapingThresholdProperty); set => SetValue(FaceCaptureProperties.FaceOverlapingThresholdProperty, value); }
        public float LowBrightnessThreshold { get => (float)GetValue(FaceCaptureProperties.LowBrightnessThresholdProperty); set => SetValue(FaceCaptureProperties.LowBrightnessThresholdProperty, value); }
        public float HighBrightnessThreshold { get => (float)GetValue(FaceCaptureProperties.HighBrightnessThresholdProperty); set => SetValue(FaceCaptureProperties.HighBrightnessThresholdProperty, value); }
        public int MinMainFaceArea { get => (int)GetValue(FaceCaptureProperties.MinMainFaceAreaProperty); set => SetValue(FaceCaptureProperties.MinMainFaceAreaProperty, value); }
        public float MinRelativeAreaAroundFace { get => (float)GetValue(FaceCaptureProperties.MinRelativeAreaAroundFaceProperty); set => SetValue(FaceCaptureProperties.MinRelativeAreaAroundFaceProperty, value); }
        public float MinFaceRelativeSize { get => (float)GetValue(FaceCaptureProperties.MinFaceRelativeSizeProperty); set => SetValue(FaceCaptureProperties.MinFaceRelativeSizeProperty, value); }
        public float MaxFaceRelativeSize { get => (float)GetValue(FaceCaptureProperties.MaxFaceRelativeSizeProperty); set => SetValue(FaceCaptureProperties.MaxFaceRelativeSizeProperty, value); }
        public ImageQuality OutputQuality { get => (ImageQuality)GetValue(FaceCaptureProperties.OutputQualityProperty); set => SetValue(FaceCaptureProperties.OutputQualityProperty, value); }
        /// <summary>
        /// Its default comes from a constant in FaceCaptureProperties rather than from
        /// DefaultConfig; both give 4 stable frames.
        /// </summary>
        public int NumberStableFrames { get => (int)GetValue(FaceCaptureProperties.NumberStableFramesProperty); set => SetValue(FaceCaptureProperties.NumberStableFramesProperty, value); }
        public float StabilityConfidenceThreshold { get => (float)GetValue(FaceCaptureProperties.StabilityConfidenceThresholdProperty); set => SetValue(FaceCaptureProperties.StabilityConfidenceThresholdProperty, value); }
        public bool Crop { get => (bool)GetValue(FaceCaptureProperties.CropProperty); set => SetValue(FaceCaptureProperties.CropProperty, value); }
        public bool Debug { get => (bool)GetValue(FaceCaptureProperties.DebugProperty); set => SetValue(FaceCaptureProperties.DebugProperty, value); }
        public int FaceDetectionTickerInterval { get => (int)GetValue(FaceCaptureProperties.FaceDetectionTickerIntervalProp); set => SetValue(FaceCaptureProperties.FaceDetectionTickerIntervalProp, value); }
        /// <summary>
        /// The nullable webcam settings cast with int? or Resolution?, so a null value set from
        /// outside reads back as null without an exception.
        /// </summary>
        public int? WebcamIndex { get => (int?)GetValue(FaceCaptureProperties.WebcamIndexProperty); set => SetValue(FaceCaptureProperties.WebcamIndexProperty, value); }
        public int WebcamStartTimeout { get => (int)GetValue(FaceCaptureProperties.WebcamStartTimeoutProperty); set => SetValue(FaceCaptureProperties.WebcamStartTimeoutProperty, value); }
        public Resolution? CameraResolution { get => (Resolution?)GetValue(FaceCaptureProperties.CameraResolutionProperty); set => SetValue(FaceCaptureProperties.CameraResolutionProperty, value); }
        public int? CameraAverageFrameRate { get => (int?)GetValue(FaceCaptureProperties.CameraAverageFrameRateProperty); set => SetValue(FaceCaptureProperties.CameraAverageFrameRateProperty, value); }
        public int? RotateDegrees { get => (int?)GetValue(FaceCaptureProperties.RotateDegreesProperty); set => SetValue(FaceCaptureProperties.RotateDegreesProperty, value); }
        #endregion

        /// <summary>
        /// WebcamStartTimeout is read at the moment Play is called, so the value in effect then is
        /// the one the view model starts with.
        /// </summary>
        public void Play()
        {
            viewModel.Start(WebcamStartTimeout);
        }

        public void Stop()
        {
            viewModel.Stop();
        }

        /// <summary>
        /// The static delegates hold a reference to this instance, so it stays reachable and keeps
        /// reacting to property changes until they are removed here. They are removed first so no
        /// setting change can reach the view model while it is torn down.
        /// </summary>
        public void Dispose()
        {
            FaceCaptureProperties.FaceDetectorConfigChanged -= OnFaceDetectorConfigChanged;
            FaceCaptureProperties.WebcamConfigChanged -= OnWebcamConfigChanged;

            viewModel.FaceDetected -= ViewModel_FaceDetected;
            viewModel.OnError -= ViewModel_OnError;
            viewModel.ReadyToCapture -= ViewModel_ReadyToCapture;
            // Clearing the DataContext detaches the panel's bindings before the view model they
            // point at is disposed.
            FCMPanel.DataContext = null;
            viewModel.Dispose();
            // After this line a second Dispose, Play or Stop would dereference null, so each may
            // only run while viewModel is set.
            viewModel = null;
        }

        /// <summary>
        /// BeginInvoke queues the re-raise on the control's dispatcher and returns at once, so
        /// subscribers run on that thread and see this control as the sender instead of the view
        /// model.
        /// </summary>
        private void ViewModel_FaceDetected(object sender, FacesDetectedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    // FaceDetected is read when the queued action runs, so a handler removed
                    // before then is not called.
                    FaceDetected?.Invoke(this, e);
                }));
        }

        /// <summary>
        /// Errors from the view model are re-raised the same way, as OnError on the dispatcher
        /// thread.
        /// </summary>
        private void ViewModel_OnError(object sender, ExceptionEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    OnError?.Invoke(this, e);
                }));
        }

        /// <summary>
        /// Signals readiness on the dispatcher thread; the original EventArgs is passed through
        /// unchanged.
        /// </summary>
        private void ViewModel_ReadyToCapture(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    ReadyToCapture?.Invoke(this, e);
                }));
        }
    }

    // Properties defaults and change handlers
    static class FaceCaptureProperties
    {
        /// <summary>
        /// Has the same parameters as PropertyChangedCallback so the static callbacks can forward
        /// their arguments unchanged.
        /// </summary>
        internal delegate void PropertyChangeHandler(object sender, DependencyPropertyChangedEventArgs args);

        /// <summary>
        /// Shared change callback of every detector-related property; it forwards to all
        /// FaceCapture instances, each of which filters on the sender.
        /// </summary>
        private static void OnFaceDetectorConfigChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            FaceDetectorConfigChanged?.Invoke(obj, args);
        }

        /// <summary>
        /// Default for NumberStableFrames, matching the 4 that DefaultConfig sets.
        /// </summary>
        const int _defaultNumberStableFramesProperty = 4;
        /// <summary>
        /// Multicast delegate that each FaceCapture adds to in its constructor and removes from in
        /// Dispose.
        /// </summary>
        internal static PropertyChangeHandler FaceDetectorConfigChanged;

        /// <summary>
        /// Shared change callback of the webcam properties: resolution, average frame rate, index,
        /// start timeout and rotation.
        /// </summary>
        private static void OnWebcamConfigChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            WebcamConfigChanged?.Invoke(obj, args);
        }
        internal static PropertyChangeHandler WebcamConfigChanged;

        /// <summary>
        /// Static field initializers run in textual order, so this must stay above the
        /// DependencyProperty fields that read it, or they would read a null config while
        /// initializing.
        /// </summary>
        internal static IFaceCaptureConfig DefaultConfig = new DefaultConfig();

        // Only define properties and bindings that are intended to be used outside this library
        // Unsupported and internal properties could still show in intellisense
        public static readonly DependencyProperty ProbabilityThresholdProperty = DependencyProperty.Register("ProbabilityThreshold", typeof(FaceConfidenceThreshold), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.ProbabilityThreshold, OnFaceDetectorConfigChanged));
        /// <summary>
        /// Each registration ties a property name on FaceCapture to its type, a default from
        /// DefaultConfig and one of the two callbacks; the callback chosen decides whether a change
        /// goes to the detector or the webcam path.
        /// </summary>
        public static readonly DependencyProperty CroppingRelativeMarginProperty = DependencyProperty.Register("CroppingRelativeMargin", typeof(float), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.CroppingRelativeMargin, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty GrayScaleThresholdProperty = DependencyProperty.Register("GrayScaleThreshold", typeof(float), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.GrayScaleThreshold, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty MultiFaceAreaThresholdProperty = DependencyProperty.Register("MultiFaceAreaThreshold", typeof(int), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.MultiFaceAreaThreshold, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty FaceOverlapingThresholdProperty = DependencyProperty.Register("FaceOverlapingThreshold", typeof(float), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.FaceOverlapingThreshold, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty LowBrightnessThresholdProperty = DependencyProperty.Register("LowBrightnessThreshold", typeof(float), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.LowBrightnessThreshold, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty HighBrightnessThresholdProperty = DependencyProperty.Register("HighBrightnessThreshold", typeof(float), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.HighBrightnessThreshold, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty MinMainFaceAreaProperty = DependencyProperty.Register("MinMainFaceArea", typeof(int), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.MinMainFaceArea, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty MinRelativeAreaAroundFaceProperty = DependencyProperty.Register("MinRelativeAreaAroundFace", typeof(float), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.MinRelativeAreaAroundFace, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty OutputQualityProperty = DependencyProperty.Register("OutputQuality", typeof(ImageQuality), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.OutputQuality, OnFaceDetectorConfigChanged));
        /// <summary>
        /// The only registration whose default is not read from DefaultConfig.
        /// </summary>
        public static readonly DependencyProperty NumberStableFramesProperty = DependencyProperty.Register("NumberStableFrames", typeof(int), typeof(FaceCapture), new PropertyMetadata(_defaultNumberStableFramesProperty, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty StabilityConfidenceThresholdProperty = DependencyProperty.Register("StabilityConfidenceThreshold", typeof(float), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.StabilityConfidenceThreshold, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty MinFaceRelativeSizeProperty = DependencyProperty.Register("MinFaceRelativeSize", typeof(float), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.MinFaceRelativeSize, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty MaxFaceRelativeSizeProperty = DependencyProperty.Register("MaxFaceRelativeSize", typeof(float), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.MaxFaceRelativeSize, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty CropProperty = DependencyProperty.Register("Crop", typeof(bool), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.Crop, OnFaceDetectorConfigChanged));
        public static readonly DependencyProperty DebugProperty = DependencyProperty.Register("Debug", typeof(bool), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.Debug, OnFaceDetectorConfigChanged));
        /// <summary>
        /// This field is named with Prop rather than Property; the getter and setter of
        /// FaceDetectionTickerInterval refer to it by this name.
        /// </summary>
        public static readonly DependencyProperty FaceDetectionTickerIntervalProp = DependencyProperty.Register("FaceDetectionTickerInterval", typeof(int), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.FaceDetectionTickerInterval, OnFaceDetectorConfigChanged));
        /// <summary>
        /// From here on the properties use the webcam callback, so a change to one of them calls
        /// SelectWebcam instead of SetFaceDetectionConfig.
        /// </summary>
        public static readonly DependencyProperty CameraResolutionProperty = DependencyProperty.Register("CameraResolution", typeof(Resolution?), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.CameraResolution, OnWebcamConfigChanged));
        public static readonly DependencyProperty CameraAverageFrameRateProperty = DependencyProperty.Register("CameraAverageFrameRate", typeof(int?), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.CameraAverageFrameRate, OnWebcamConfigChanged));
        public static readonly DependencyProperty WebcamIndexProperty = DependencyProperty.Register("WebcamIndex", typeof(int?), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.WebcamIndex, OnWebcamConfigChanged));
        public static readonly DependencyProperty WebcamStartTimeoutProperty = DependencyProperty.Register("WebcamStartTimeout", typeof(int), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.WebcamStartTimeout, OnWebcamConfigChanged));
        /// <summary>
        /// Rotation is grouped with the webcam settings, so a change to it is sent through
        /// SelectWebcam.
        /// </summary>
        public static readonly DependencyProperty RotateDegreesProperty = DependencyProperty.Register("RotateDegrees", typeof(int?), typeof(FaceCapture), new PropertyMetadata(DefaultConfig.RotateDegrees, OnWebcamConfigChanged));
    }
}
