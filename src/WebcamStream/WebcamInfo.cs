/*
 * Reads the DirectShow video input devices through AForge, recording each one's list position,
 * name and moniker. Equality comes only through IEquatable and compares monikers. Because there is
 * no == operator, == compares references, while EqualityComparer-based code such as SequenceEqual
 * and IndexOf compares monikers.
 */
using AForge.Video.DirectShow;
using System;
using System.Collections.Generic;

namespace Tordavia.FCM.WebcamStream
{
    public class WebcamInfo : IEquatable<WebcamInfo>
    {
        public int Index { get; internal set; }
        public string Name { get; internal set; }
        public string MonikerString { get; internal set; }

        /// <summary>
        /// Enumerates the devices afresh; a null, negative or out-of-range index gives null, for
        /// example index 2 with two devices.
        /// </summary>
        public static WebcamInfo GetWebcamInfo(int? index)
        {
            if (index.HasValue)
            {
                var collection = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                if (index.Value >= 0 && index.Value < collection.Count)
                {
                    FilterInfo info = collection[index.Value];
                    return new WebcamInfo
                    {
                        Index = index.Value,
                        Name = info.Name,
                        MonikerString = info.MonikerString
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a new list on every call, which is empty when no device is present.
        /// </summary>
        public static IEnumerable<WebcamInfo> GetWebcamDevices()
        {
            var webcamInfo = new List<WebcamInfo>();
            var collection = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            for (int i = 0; i < collection.Count; i++)
            {
                var info = collection[i];
                webcamInfo.Add(new WebcamInfo { Index = i, Name = info.Name, MonikerString = info.MonikerString });
            }

            return webcamInfo;
        }

        #region IEquatable members

        public bool Equals(WebcamInfo other)
        {
            // Two instances whose monikers are both null compare equal.
            if (other == null)
                return false;

            // 2 webcams are the same if they have the same MonikerString (unique id of the device)
            return MonikerString == other.MonikerString;
        }

        #endregion
    }
}
