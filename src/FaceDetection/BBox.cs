using System.Drawing;

namespace Tordavia.FCM.FaceDetection
{
    /// <summary>
    /// A face's box in frame pixels and its probability, from 0 to 1.
    /// </summary>
    public class BBox
    {
        public Rectangle Box { get; private set; }
        public float Probability { get; private set; }

        public BBox(Rectangle box, float probability)
        {
            Box = box;
            Probability = probability;
        }
    }
}
