// Stand-in for a face detection model. No package served here finds faces on both x86 and Arm,
// so each 4-connected region of skin-toned pixels, sampled on a grid, is a face candidate: its
// bounding box, and as its probability the share of skin-toned samples in that box.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FaceModel
{
    public class FaceCandidate
    {
        public Rectangle Box { get; private set; }
        public float Probability { get; private set; }

        internal FaceCandidate(Rectangle box, float probability)
        {
            Box = box;
            Probability = probability;
        }
    }

    public static class SkinToneModel
    {
        // Every 4th pixel of every 4th row is read
        private const int _step = 4;
        // Regions fewer samples across than this are noise
        private const int _minSamplesAcross = 4;
        private static readonly Size[] _neighbours = { new Size(-1, 0), new Size(1, 0), new Size(0, -1), new Size(0, 1) };

        /// <summary>
        /// Finds the candidates in a frame given as 32 bpp ARGB pixels, row after row.
        /// </summary>
        public static IList<FaceCandidate> FindFaces(int[] argb, int width, int height)
        {
            int columns = (width + _step - 1) / _step;
            int rows = (height + _step - 1) / _step;
            var skin = new bool[columns, rows];
            // skinAbove[x + 1, y + 1] counts the skin samples in columns 0..x of rows 0..y
            var skinAbove = new int[columns + 1, rows + 1];
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    skin[x, y] = IsSkin(Color.FromArgb(argb[y * _step * width + x * _step]));
                    skinAbove[x + 1, y + 1] = (skin[x, y] ? 1 : 0)
                        + skinAbove[x, y + 1] + skinAbove[x + 1, y] - skinAbove[x, y];
                }
            }

            var candidates = new List<FaceCandidate>();
            var seen = new bool[columns, rows];
            var queue = new Queue<Point>();
            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    if (!skin[x, y] || seen[x, y])
                    {
                        continue;
                    }
                    int left = x, right = x, top = y, bottom = y;
                    seen[x, y] = true;
                    queue.Enqueue(new Point(x, y));
                    while (queue.Count > 0)
                    {
                        Point p = queue.Dequeue();
                        left = Math.Min(left, p.X);
                        right = Math.Max(right, p.X);
                        top = Math.Min(top, p.Y);
                        bottom = Math.Max(bottom, p.Y);
                        foreach (Size offset in _neighbours)
                        {
                            Point n = p + offset;
                            if (n.X >= 0 && n.Y >= 0 && n.X < columns && n.Y < rows && skin[n.X, n.Y] && !seen[n.X, n.Y])
                            {
                                seen[n.X, n.Y] = true;
                                queue.Enqueue(n);
                            }
                        }
                    }

                    int across = right - left + 1, down = bottom - top + 1;
                    if (across < _minSamplesAcross || down < _minSamplesAcross)
                    {
                        continue;
                    }
                    int skinSamples = skinAbove[right + 1, bottom + 1] - skinAbove[left, bottom + 1]
                        - skinAbove[right + 1, top] + skinAbove[left, top];
                    var box = Rectangle.Intersect(
                        new Rectangle(left * _step, top * _step, across * _step, down * _step),
                        new Rectangle(0, 0, width, height));
                    candidates.Add(new FaceCandidate(box, skinSamples / (float)(across * down)));
                }
            }
            return candidates;
        }

        private static bool IsSkin(Color c)
        {
            return c.R > 95 && c.G > 40 && c.B > 20
                && c.R - Math.Min(c.G, c.B) > 15
                && c.R > c.G && c.R > c.B;
        }
    }
}
