/*
 * Describes one capture mode, a named resolution plus an average frame rate, with value equality.
 * GetValidCapabilities keeps only the device modes whose frame size maps to a Resolution.
 */
using AForge.Video.DirectShow;
using System;
using System.Collections.Generic;
using System.Linq;
using Tordavia.FCM.WebcamStream;

namespace Tordavia.FCM.WebcamStream
{
    public class WebcamCapabilities : IEquatable<WebcamCapabilities>
    {
        public Resolution Resolution { get; internal set; }
        public int AverageFps { get; internal set; }

        public string Description { get { return $"{Resolution}, Fps={AverageFps} "; } }

        public WebcamCapabilities(Resolution resolution, int averageFps)
        {
            Resolution = resolution;
            AverageFps = averageFps;
        }

        /// <summary>
        /// Any exception from the lookup counts as unsupported, so a frame size with no matching
        /// Resolution yields false instead of throwing.
        /// </summary>
        public static bool IsValid(VideoCapabilities capabilities)
        {
            try
            {
                ResolutionUtils.GetResolution(capabilities.FrameSize);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static IEnumerable<WebcamCapabilities> GetValidCapabilities(string webcamMoniker)
        {
            // VideoCapabilities is read here, but the Where and Select run lazily each time the
            // result is enumerated, after Stop, and build new objects on every pass. A mode listed
            // twice yields two equal entries.
            var camera = new VideoCaptureDevice(webcamMoniker);
            var resolutions = camera.VideoCapabilities
                .Where(c => IsValid(c))
                .Select(c => new WebcamCapabilities(ResolutionUtils.GetResolution(c.FrameSize), c.AverageFrameRate));

            camera.Stop();

            return resolutions;
        }

        public bool Equals(WebcamCapabilities other)
        {
            if (other == null)
                return false;

            // Description is built from the other two fields, so equality rests on resolution and
            // frame rate.
            return this.Resolution.Equals(other.Resolution) &&
                this.AverageFps.Equals(other.AverageFps) &&
                this.Description.Equals(other.Description);
        }

        public sealed override bool Equals(Object obj)
        {
            // A null argument or one of another type gives false; otherwise the typed Equals
            // decides.
            var otherWebcamInfo = obj as WebcamCapabilities;
            if (otherWebcamInfo == null)
                return false;
            else
                return otherWebcamInfo.Equals(this);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-add wrap on overflow; the hash uses the same two fields
            // as Equals, so equal values hash alike.
            unchecked
            {
                return (341053006 * -1521134295 + Resolution.GetHashCode()) * -1521134295
                    + this.AverageFps.GetHashCode();
            }
        }

        public static bool operator ==(WebcamCapabilities webcamCapabilities1, WebcamCapabilities webcamCapabilities2)
        {
            // Object.Equals gives true for two nulls and false for one, so neither operator
            // dereferences null.
            return Object.Equals(webcamCapabilities1, webcamCapabilities2);
        }

        public static bool operator !=(WebcamCapabilities webcamCapabilities1, WebcamCapabilities webcamCapabilities2)
        {
            return (!(webcamCapabilities1 == webcamCapabilities2));
        }
    }
}
