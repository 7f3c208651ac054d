/*
 * Carries the WebcamCapabilities chosen in ResolutionSelector's combo box to SelectionChanged
 * subscribers; only this assembly creates it.
 */
using System;
using Tordavia.FCM.WebcamStream;

namespace Tordavia.FCM
{
    public class ResolutionSelectionEventArgs : EventArgs
    {
        public WebcamCapabilities WebcamCapabilities { get; private set; }

        internal ResolutionSelectionEventArgs(WebcamCapabilities webcamCapabilities)
        {
            WebcamCapabilities = webcamCapabilities;
        }
    }
}
