/*
 * Holds the webcam list and the chosen device for the selector view, preselecting the first device
 * when the list is not empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tordavia.FCM.WebcamStream;

namespace Tordavia.FCM.MVVM.WebcamSelector
{
    internal class WebcamSelectorModel : NotifyPropertyChangedBase
    {
        private IEnumerable<WebcamInfo> _webcams;
        private WebcamInfo _selectedWebcam;

        public WebcamSelectorModel(IEnumerable<WebcamInfo> webcams)
        {
            _webcams = webcams;
            // An empty list leaves the selection null; the constructor raises no notifications.
            if (webcams.Any())
            {
                _selectedWebcam = webcams.First();
            }
        }

        public IEnumerable<WebcamInfo> Webcams
        {
            get { return _webcams; }
            set
            {
                _webcams = value;
                OnPropertyChanged();
            }
        }

        public WebcamInfo SelectedWebcam
        {
            get { return _selectedWebcam; }
            set
            {
                // WebcamInfo defines no operator, so this != compares references, and a new
                // instance of the same device still counts as a change and raises.
                if (_selectedWebcam != value)
                {
                    _selectedWebcam = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
