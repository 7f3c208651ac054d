namespace Tordavia.FCM.FaceDetection
{
    public static class FaceDetectorFactory
    {
        /// <summary>
        /// Each detector keeps its own stability count, so a new one starts it again.
        /// </summary>
        public static IFaceDetector NewInstance(IConfig config)
        {
            return new FaceDetector(config);
        }
    }
}
