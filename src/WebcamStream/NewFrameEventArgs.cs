/*
 * Carries one frame to NewFrame subscribers; Stream gives each event a fresh clone of its stored
 * frame.
 */
using System;
using System.Drawing;

namespace Tordavia.FCM.WebcamStream
{
    internal class NewFrameEventArgs : EventArgs
    {
        public Image Frame { get; private set; }

        public NewFrameEventArgs(Image frame)
        {
            Frame = frame;
        }
    }
}
