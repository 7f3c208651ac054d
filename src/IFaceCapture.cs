using System;
using Tordavia.FCM.Exceptions;
using Tordavia.FCM.FaceDetection;

namespace Tordavia.FCM
{
    /// <summary>
    /// Enables users to capture an image of their face
    /// </summary>
    public interface IFaceCapture
    {
        /// <summary>
        /// Starts the capture and detection of faces 
        /// </summary>
        void Play();

        /// <summary>
        /// Stops detection of faces 
        /// </summary>
        void Stop();

        /// <summary>
        /// Event raised when a face has been detected
        /// </summary>
        event EventHandler<FacesDetectedEventArgs> FaceDetected;

        /// <summary>
        /// Event raised when an exception has occured 
        /// </summary>
        event EventHandler<ExceptionEventArgs> OnError;

        /// <summary>
        /// Event raised when configuration is updated and the instance is ready to capture 
        /// </summary>
        event EventHandler ReadyToCapture;
    }
}
