/*
 * Maps a pixel size back to the first Resolution with that size; First throws
 * InvalidOperationException when none matches, and WebcamCapabilities.IsValid turns that into
 * false.
 */
using System;
using System.Drawing;
using System.Linq;

namespace Tordavia.FCM.WebcamStream
{
    internal static class ResolutionUtils
    {
        internal static Resolution GetResolution(Size size)
        {
            return ((Resolution[])Enum
               .GetValues(typeof(Resolution)))
               .Cast<Resolution>()
               .First(field => field.Size().Equals(size));
        }
    }
}
