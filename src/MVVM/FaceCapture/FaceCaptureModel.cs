/*
 * Holds the face capture view's bindable state: the latest frame, the feedback error code and
 * whether the feedback message shows. Each of these three properties raises PropertyChanged
 * through NotifyPropertyChangedBase on every set, even when the value is unchanged.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using Tordavia.FCM.FaceDetection;

namespace Tordavia.FCM.MVVM.FaceCapture
{
    internal class FaceCaptureModel : NotifyPropertyChangedBase
    {
        private BitmapSource _currentFrame;
        private ErrorCode _feedbackCode;
        private Visibility _feedbackMessageVisibility;

        /// <summary>
        /// The feedback message starts hidden; every other field keeps its type's default until it
        /// is set.
        /// </summary>
        public FaceCaptureModel(bool debug)
        {
            Debug = debug;
            _feedbackMessageVisibility = Visibility.Hidden; //default value
        }

        /// <summary>
        /// Debug and IsValid are plain auto-properties, so changing them raises no notification and
        /// bound views do not see the change.
        /// </summary>
        public bool Debug { get; set; }
        public bool IsValid { get; set; }

        public BitmapSource CurrentFrame
        {
            get { return _currentFrame; }
            set
            {
                _currentFrame = value;
                OnPropertyChanged();
            }
        }
        public ErrorCode FeedbackCode
        {
            get { return _feedbackCode; }
            set
            {
                _feedbackCode = value;
                OnPropertyChanged();
            }
        }
        public Visibility FeedbackMessageVisibility
        {
            get { return _feedbackMessageVisibility; }
            set
            {
                _feedbackMessageVisibility = value;
                OnPropertyChanged();
            }
        }
    }
}
