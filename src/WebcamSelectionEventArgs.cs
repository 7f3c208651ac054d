/*
 * Event data carrying one WebcamInfo, readable by anyone but created only inside this assembly.
 */
using System;
using Tordavia.FCM.WebcamStream;

namespace Tordavia.FCM
{
    public class WebcamSelectionEventArgs : EventArgs
    {
        public WebcamInfo WebcamInfo { get; private set; }

        internal WebcamSelectionEventArgs(WebcamInfo webcamInfo)
        {
            WebcamInfo = webcamInfo;
        }
    }
}
