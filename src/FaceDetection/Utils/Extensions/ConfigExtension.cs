/*
 * Validates a detector configuration before use. Enums must be defined values, ratios must lie
 * between 0 and 1 inclusive, and areas must not be negative. Each low bound must lie below its
 * high bound, and at least one stable frame is required. A failure throws a ConfigurationException
 * whose FieldName names the offending setting.
 */
using System;
using Tordavia.FCM.FaceDetection.Exceptions;
using Tordavia.FCM.FaceDetection.Images;

namespace Tordavia.FCM.FaceDetection.Utils.Extensions
{
    public static class ConfigExtension
    {
        /// <summary>
        /// Checks every setting in declaration order; only the first violated rule is reported,
        /// because ThrowException always throws.
        /// </summary>
        public static void Validate(this IConfig config)
        {
            // Enum.IsDefined rejects cast numbers such as 60, which lies between Low and Medium
            // but names no value.
            if (!Enum.IsDefined(typeof(FaceConfidenceThreshold), config.ProbabilityThreshold))
            {
                ThrowException(nameof(config.ProbabilityThreshold), "The Probability Threshold is not a defined value");
            }
            CheckRatio(nameof(config.CroppingRelativeMargin), config.CroppingRelativeMargin);
            CheckRatio(nameof(config.GrayScaleThreshold), config.GrayScaleThreshold);
            CheckArea(nameof(config.MultiFaceAreaThreshold), config.MultiFaceAreaThreshold);
            CheckRatio(nameof(config.FaceOverlapingThreshold), config.FaceOverlapingThreshold);
            CheckRatio(nameof(config.LowBrightnessThreshold), config.LowBrightnessThreshold);
            CheckRatio(nameof(config.HighBrightnessThreshold), config.HighBrightnessThreshold);
            // Each bound passes its own range check first. Low 0.9 with High 0.85 then fails here,
            // and the error names LowBrightnessThreshold.
            if (config.LowBrightnessThreshold >= config.HighBrightnessThreshold)
            {
                ThrowException(nameof(config.LowBrightnessThreshold),
                    "The Low Brightness Threshold must be lower than the High Brightness Threshold");
            }
            CheckArea(nameof(config.MinMainFaceArea), config.MinMainFaceArea);
            CheckRatio(nameof(config.MinRelativeAreaAroundFace), config.MinRelativeAreaAroundFace);
            CheckRatio(nameof(config.MinFaceRelativeSize), config.MinFaceRelativeSize);
            CheckRatio(nameof(config.MaxFaceRelativeSize), config.MaxFaceRelativeSize);
            // Equal bounds fail as well, because the comparison is >=.
            if (config.MinFaceRelativeSize >= config.MaxFaceRelativeSize)
            {
                ThrowException(nameof(config.MinFaceRelativeSize),
                    "The Min Face Relative Size must be lower than the Max Face Relative Size");
            }
            if (!Enum.IsDefined(typeof(ImageQuality), config.OutputQuality))
            {
                ThrowException(nameof(config.OutputQuality), "The Output Quality is not a defined value");
            }
            // FaceDetector counts the first passing frame as 1, so a value of 1 captures on the
            // first frame that passes every rule.
            if (config.NumberStableFrames < 1)
            {
                ThrowException(nameof(config.NumberStableFrames), "The Number Stable Frames cannot be lower than 1");
            }
            CheckRatio(nameof(config.StabilityConfidenceThreshold), config.StabilityConfidenceThreshold);
        }

        private static void CheckRatio(string fieldName, float value)
        {
            if (value < 0 || value > 1)
            {
                ThrowException(fieldName, $"The {fieldName} must be between 0 and 1");
            }
        }

        private static void CheckArea(string fieldName, int value)
        {
            if (value < 0)
            {
                ThrowException(fieldName, $"The {fieldName} cannot be negative");
            }
        }

        private static void ThrowException(string fieldName, string message)
        {
            // ConfigType is always IConfig, and the outer message is the same for every field. The
            // rule's own text goes into the inner ArgumentOutOfRangeException.
            throw new ConfigurationException(typeof(IConfig), fieldName,
                "Invalid face detection configuration", new ArgumentOutOfRangeException(message));
        }
    }
}
