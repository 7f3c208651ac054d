/*
 * Builds the selector model from the devices present at construction and turns a nullable list
 * position into the model's selected device.
 */
using System;
using System.Linq;
using Tordavia.FCM.WebcamStream;

namespace Tordavia.FCM.MVVM.WebcamSelector
{
    internal class WebcamSelectorViewModel : IDisposable
    {
        public WebcamSelectorModel Model { get; private set; }

        public WebcamSelectorViewModel()
        {
            // Init Webcam collection
            var webcams = WebcamInfo.GetWebcamDevices();
            Model = new WebcamSelectorModel(webcams);
        }

        /// <summary>
        /// Null clears the selection; an index at or past the list end throws here, while a
        /// negative one reaches ElementAt, which throws ArgumentOutOfRangeException as well.
        /// </summary>
        public void SelectWebcam(int? index)
        {
            if (!index.HasValue)
            {
                Model.SelectedWebcam = null;
                return;
            }

            var selectedIndex = (int)index;
            if (selectedIndex >= Model.Webcams.Count())
            {
                throw new ArgumentOutOfRangeException("Invalid webcam index");
            }

            var selectedWebcam = Model.Webcams.ElementAt(selectedIndex);
            Model.SelectedWebcam = selectedWebcam;
        }

        #region Dispose methods

        /// <summary>
        /// Handlers attached to Model must come off before this call, as WebcamSelector.Dispose
        /// does, since Model is null afterwards.
        /// </summary>
        public void Dispose()
        {
            Model = null;
        }

        #endregion
    }
}
