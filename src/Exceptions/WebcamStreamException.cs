/*
 * Exception type for webcam stream failures, which only this assembly can create.
 */
using System;

namespace Tordavia.FCM.Exceptions
{
    public class WebcamStreamException : Exception
    {
        internal WebcamStreamException(string message) : base(message)
        {}
    }
}
