/*
 * Validates face detection settings: the shared ConfigExtension checks run first, then the ticker
 * interval must lie between 100 and 500 inclusive. Any breach surfaces as a ConfigurationException
 * that wraps an ArgumentOutOfRangeException.
 */
using System;
using Tordavia.FCM.FaceDetection.Exceptions;
using Tordavia.FCM.FaceDetection.Utils.Extensions;
using Tordavia.FCM.MVVM.FaceCapture;

namespace Tordavia.FCM.Utils.Extensions
{
    internal static class FaceDetectionConfigExtension
    {
        private static readonly int _minFaceDetectionTickerInterval = 100;
        private static readonly int _maxFaceDetectionTickerInterval = 500;

        internal static void Validate(this IFaceDetectionConfig config)
        {
            ConfigExtension.Validate(config);
            // Both bounds are inclusive: 100 and 500 pass, 99 fails here and 501 fails the next
            // check.
            if (config.FaceDetectionTickerInterval < _minFaceDetectionTickerInterval)
            {
                ThrowException(nameof(config.FaceDetectionTickerInterval),
                    $"The Face Detection Ticker Interval cannot be lower than {_minFaceDetectionTickerInterval}");
            }
            if (config.FaceDetectionTickerInterval > _maxFaceDetectionTickerInterval)
            {
                ThrowException(nameof(config.FaceDetectionTickerInterval),
                    $"The Face Detection Ticker Interval cannot be higher than {_maxFaceDetectionTickerInterval}");
            }
        }

        /// <summary>
        /// Always throws; the ConfigurationException names IFaceDetectionConfig and the field, and
        /// the range message travels in the inner exception.
        /// </summary>
        private static void ThrowException(string fieldName, string message)
        {
            throw new ConfigurationException(typeof(IFaceDetectionConfig), fieldName,
                "Invalid face detection configuration", new ArgumentOutOfRangeException(message));
        }
    }
}
