// Stand-in for AForge.NET's DirectShow webcam capture (AForge.Video): the frame and end-of-play
// events that VideoCaptureDevice raises.
using System;
using System.Drawing;

namespace AForge.Video
{
    public enum ReasonToFinishPlaying
    {
        EndOfStreamReached,
        StoppedByUser,
        DeviceLost,
        VideoSourceError
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public delegate void PlayingFinishedEventHandler(object sender, ReasonToFinishPlaying reason);

    /// <summary>
    /// The frame belongs to the device and is disposed once the handlers return.
    /// </summary>
    public class NewFrameEventArgs : EventArgs
    {
        public Bitmap Frame { get; private set; }

        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }
    }
}
