/*
 * Checks that the webcam start timeout lies between 1000 and 30000 inclusive. A breach throws a
 * ConfigurationException naming IWebcamConfig and the field, with the range message in an inner
 * ArgumentOutOfRangeException.
 */
using System;
using Tordavia.FCM.FaceDetection.Exceptions;
using Tordavia.FCM.WebcamStream;

namespace Tordavia.FCM.Utils.Extensions
{
    internal static class WebcamConfigExtension
    {
        private static readonly int _minWebcamStartTimeout = 1000;
        private static readonly int _maxWebcamStartTimeout = 30000;

        internal static void Validate(this IWebcamConfig config)
        {
            // Example: 999 fails this check, 30001 fails the next, and 1000 or 30000 pass both.
            if (config.WebcamStartTimeout < _minWebcamStartTimeout)
            {
                ThrowException(nameof(config.WebcamStartTimeout),
                    $"The Webcam Start Timeout cannot be lower than {_minWebcamStartTimeout}");
            }
            if (config.WebcamStartTimeout > _maxWebcamStartTimeout)
            {
                ThrowException(nameof(config.WebcamStartTimeout),
                    $"The Webcam Start Timeout cannot be higher than {_maxWebcamStartTimeout}");
            }
        }

        /// <summary>
        /// Never returns; each call ends in the throw.
        /// </summary>
        private static void ThrowException(string fieldName, string message)
        {
            throw new ConfigurationException(typeof(IWebcamConfig), fieldName,
                "Invalid webcam configuration", new ArgumentOutOfRangeException(message));
        }
    }
}
