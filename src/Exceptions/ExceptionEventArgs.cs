/*
 * Carries an exception to error event handlers; only this assembly can create one.
 */
using System;

namespace Tordavia.FCM.Exceptions
{
    public class ExceptionEventArgs : EventArgs
    {
        public Exception Exception { get; private set; }

        internal ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
