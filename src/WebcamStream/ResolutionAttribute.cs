/*
 * Attaches a pixel size to each Resolution enum field; ResolutionExtensions.Size reads it back and
 * takes the first when several are present.
 */
using System;
using System.Drawing;

namespace Tordavia.FCM.WebcamStream
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    internal class ResolutionAttribute : Attribute
    {
        public Size Size { get; private set; }

        public ResolutionAttribute(int width, int height)
        {
            Size = new Size { Width = width, Height = height };
        }
    }
}
