/*
 * Turns a Resolution value into its pixel size by reading, through reflection, the
 * ResolutionAttribute on the matching enum field; Width and Height each repeat that lookup.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;

namespace Tordavia.FCM.WebcamStream
{
    public static class ResolutionExtensions
    {
        public static Size Size(this Resolution resolution)
        {
            Type type = resolution.GetType();
            // An undefined value gives a null name, so GetField throws; a field with no attribute
            // makes FirstOrDefault return null, so .Size throws.
            string name = Enum.GetName(typeof(Resolution), resolution);

            return type
                 .GetField(name)
                 .GetCustomAttributes(false)
                 .OfType<ResolutionAttribute>()
                 .FirstOrDefault().Size;
        }

        public static int Width(this Resolution resolution)
        {
            return resolution.Size().Width;
        }

        public static int Height(this Resolution resolution)
        {
            return resolution.Size().Height;
        }
    }
}
