/*
 * Checks that DefaultConfig.Validate accepts the default values and rejects an out-of-range value
 * with a ConfigurationException that names both the field and the config interface it belongs to.
 * A helper starts from fresh defaults, applies one change and captures the exception. A fact
 * covers one field from each interface group, and a theory runs each field's range rule.
 */
using System;
using System.Collections.Generic;
using Tordavia.FCM.FaceDetection;
using Tordavia.FCM.FaceDetection.Exceptions;
using Tordavia.FCM.FaceDetection.Images;
using Tordavia.FCM.MVVM.FaceCapture;
using Tordavia.FCM.Utils.Extensions;
using Tordavia.FCM.WebcamStream;
using Xunit;

namespace Tordavia.FCM.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Each call starts from new defaults, so only the one change can break a rule.
        /// Assert.Throws fails the test if Validate throws nothing or throws another exception
        /// type.
        /// </summary>
        private static ConfigurationException Rejection(Action<DefaultConfig> change)
        {
            var config = new DefaultConfig();
            change(config);
            return Assert.Throws<ConfigurationException>(() => config.Validate());
        }

        [Fact]
        public void DefaultsPassAndEachGroupRejectsAnOutOfRangeValue()
        {
            // Validate must pass on untouched defaults; otherwise none of the rejections below
            // would prove anything.
            new DefaultConfig().Validate();

            ConfigurationException detector = Rejection(c => c.GrayScaleThreshold = 2);
            ConfigurationException ticker = Rejection(c => c.FaceDetectionTickerInterval = 50);
            ConfigurationException webcam = Rejection(c => c.WebcamStartTimeout = 500);

            // ConfigType reports the interface that owns the field, so the three asserts check one
            // group each.
            Assert.Equal((typeof(IConfig), "GrayScaleThreshold"), (detector.ConfigType, detector.FieldName));
            Assert.Equal((typeof(IFaceDetectionConfig), "FaceDetectionTickerInterval"), (ticker.ConfigType, ticker.FieldName));
            Assert.Equal((typeof(IWebcamConfig), "WebcamStartTimeout"), (webcam.ConfigType, webcam.FieldName));
            // Only the webcam rejection is checked for a wrapped ArgumentOutOfRangeException.
            Assert.IsType<ArgumentOutOfRangeException>(webcam.InnerException);
        }

        /// <summary>
        /// Each row pairs the FieldName that Validate should report with a change that breaks that
        /// field's rule. The lambdas are cast to Action&lt;DefaultConfig&gt; because an object
        /// array gives them no delegate type.
        /// </summary>
        public static IEnumerable<object[]> OutOfRange()
        {
            yield return new object[] { "CroppingRelativeMargin", (Action<DefaultConfig>)(c => c.CroppingRelativeMargin = -0.1f) };
            yield return new object[] { "MultiFaceAreaThreshold", (Action<DefaultConfig>)(c => c.MultiFaceAreaThreshold = -1) };
            // Setting the low bound equal to the high one is rejected, so the low bound must be
            // strictly below the high bound; the same holds for the face sizes on the next line.
            yield return new object[] { "LowBrightnessThreshold", (Action<DefaultConfig>)(c => c.LowBrightnessThreshold = c.HighBrightnessThreshold) };
            yield return new object[] { "MinFaceRelativeSize", (Action<DefaultConfig>)(c => c.MinFaceRelativeSize = c.MaxFaceRelativeSize) };
            yield return new object[] { "ProbabilityThreshold", (Action<DefaultConfig>)(c => c.ProbabilityThreshold = (FaceConfidenceThreshold)42) };
            yield return new object[] { "OutputQuality", (Action<DefaultConfig>)(c => c.OutputQuality = (ImageQuality)1) };
            yield return new object[] { "NumberStableFrames", (Action<DefaultConfig>)(c => c.NumberStableFrames = 0) };
            // 600 is rejected here and 50 above, so the ticker interval has a bound on each side.
            yield return new object[] { "FaceDetectionTickerInterval", (Action<DefaultConfig>)(c => c.FaceDetectionTickerInterval = 600) };
            yield return new object[] { "WebcamStartTimeout", (Action<DefaultConfig>)(c => c.WebcamStartTimeout = 40000) };
        }

        [Theory]
        [MemberData(nameof(OutOfRange))]
        public void RangeRulesNameTheField(string field, Action<DefaultConfig> change)
        {
            // Only FieldName is compared here; ConfigType is covered by the fact above.
            Assert.Equal(field, Rejection(change).FieldName);
        }
    }
}
