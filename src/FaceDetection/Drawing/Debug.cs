using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Tordavia.FCM.FaceDetection.Drawing
{
    public static class Debug
    {
        private static readonly Color _mainColor = Color.LimeGreen;
        private static readonly Color _otherColor = Color.OrangeRed;
        private const float _lineWidth = 3;

        /// <summary>
        /// Returns a copy of the image with the other boxes, then the main box and a cross at its
        /// centre, drawn on it. With showText each box's probability stands above it; with mirror
        /// the text is drawn mirrored, so that it reads right in a mirrored view.
        /// </summary>
        public static Image DrawFaces(Image image, BBox mainBBox, IEnumerable<BBox> otherBBoxes, bool mirror, bool showText)
        {
            var drawn = new Bitmap(image);
            using (var graphics = Graphics.FromImage(drawn))
            using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(10f, drawn.Height / 40f), GraphicsUnit.Pixel))
            {
                foreach (BBox bbox in otherBBoxes ?? Enumerable.Empty<BBox>())
                {
                    DrawBox(graphics, font, bbox, _otherColor, mirror, showText);
                }
                if (mainBBox != null)
                {
                    DrawBox(graphics, font, mainBBox, _mainColor, mirror, showText);
                    Rectangle box = mainBBox.Box;
                    int centerX = box.Left + box.Width / 2;
                    int centerY = box.Top + box.Height / 2;
                    int arm = Math.Min(box.Width, box.Height) / 8;
                    using (var pen = new Pen(_mainColor, _lineWidth))
                    {
                        graphics.DrawLine(pen, centerX - arm, centerY, centerX + arm, centerY);
                        graphics.DrawLine(pen, centerX, centerY - arm, centerX, centerY + arm);
                    }
                }
            }
            return drawn;
        }

        private static void DrawBox(Graphics graphics, Font font, BBox bbox, Color color, bool mirror, bool showText)
        {
            using (var pen = new Pen(color, _lineWidth))
            {
                graphics.DrawRectangle(pen, bbox.Box);
            }
            if (!showText)
            {
                return;
            }

            string text = bbox.Probability.ToString("P0", CultureInfo.InvariantCulture);
            var state = graphics.Save();
            // Mirrored, the text runs leftwards from the box's right edge, which the mirrored view
            // shows as its left edge.
            graphics.TranslateTransform(mirror ? bbox.Box.Right : bbox.Box.Left, bbox.Box.Top - font.Height);
            if (mirror)
            {
                graphics.ScaleTransform(-1, 1);
            }
            using (var brush = new SolidBrush(color))
            {
                graphics.DrawString(text, font, brush, 0, 0);
            }
            graphics.Restore(state);
        }
    }
}
