/*
 * Checks webcam frames on a worker thread against the face rules and returns the face once it has
 * held still. Each frame is copied to a flat ARGB pixel array. A gray scale frame is rejected
 * before any face search. Otherwise the skin tone model's candidates are filtered and merged, the
 * largest becomes the main face, and CheckMainFace tests it rule by rule. Only a frame that passes
 * every rule moves the stability count kept between calls, so the outcome depends on the order the
 * frames arrive in.
 */
using FaceModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Tordavia.FCM.FaceDetection.Cropping;
using Tordavia.FCM.FaceDetection.Result;

namespace Tordavia.FCM.FaceDetection
{
    /// <summary>
    /// Applies every IConfig rule to each frame; the first rule that fails gives the result's
    /// Error. It keeps the stability count between frames, so one instance serves one stream.
    /// </summary>
    internal class FaceDetector : IFaceDetector
    {
        // Saturation and luminance are read on every 4th pixel of every 4th row
        private const int _sampleStep = 4;

        private readonly IConfig _config;
        private readonly ICroppingService _croppingService;
        private Rectangle? _previousMainBox;
        /// <summary>
        /// Counts passing frames in a row whose main boxes overlapped enough. It keeps growing
        /// after a capture, so later steady frames are captured too.
        /// </summary>
        private int _stableFrames;

        /// <summary>
        /// FaceCapture hands in itself, and its dependency properties can only be read on the UI
        /// thread, so the settings are copied here rather than read during detection.
        /// </summary>
        public FaceDetector(IConfig config)
        {
            _config = new DefaultConfig
            {
                ProbabilityThreshold = config.ProbabilityThreshold,
                CroppingRelativeMargin = config.CroppingRelativeMargin,
                GrayScaleThreshold = config.GrayScaleThreshold,
                MultiFaceAreaThreshold = config.MultiFaceAreaThreshold,
                FaceOverlapingThreshold = config.FaceOverlapingThreshold,
                LowBrightnessThreshold = config.LowBrightnessThreshold,
                HighBrightnessThreshold = config.HighBrightnessThreshold,
                MinMainFaceArea = config.MinMainFaceArea,
                MinRelativeAreaAroundFace = config.MinRelativeAreaAroundFace,
                MinFaceRelativeSize = config.MinFaceRelativeSize,
                MaxFaceRelativeSize = config.MaxFaceRelativeSize,
                OutputQuality = config.OutputQuality,
                NumberStableFrames = config.NumberStableFrames,
                StabilityConfidenceThreshold = config.StabilityConfidenceThreshold
            };
            _croppingService = new CroppingService(config.CroppingRelativeMargin);
        }

        public Task<FaceDetectorResult> DetectAsync(Image image, bool crop, CancellationToken token)
        {
            // Because Task.Run also gets the token, a token that is already cancelled leaves the
            // task cancelled without Detect running.
            return Task.Run(() => Detect(image, crop, token), token);
        }

        private FaceDetectorResult Detect(Image image, bool crop, CancellationToken token)
        {
            // Works on a copy, so the caller may dispose its image. The result keeps the copy.
            var frame = new Bitmap(image);
            int[] pixels = ReadPixels(frame);
            var frameBox = new Rectangle(Point.Empty, frame.Size);
            token.ThrowIfCancellationRequested();

            BBox mainBBox = null;
            var otherBBoxes = new List<BBox>();
            ErrorCode? error;
            if (MeanOf(pixels, frame.Width, frameBox, Saturation) < _config.GrayScaleThreshold)
            {
                error = ErrorCode.GrayScaleImage;
            }
            else
            {
                List<BBox> faces = FindFaces(pixels, frame.Width, frame.Height);
                mainBBox = faces.FirstOrDefault();
                otherBBoxes = faces.Skip(1).ToList();
                error = mainBBox == null ? ErrorCode.NoFaceDetected : CheckMainFace(mainBBox.Box, otherBBoxes, pixels, frameBox);
            }
            // This check comes before the stability fields change, so a cancelled frame leaves the
            // count as it was.
            token.ThrowIfCancellationRequested();

            if (error == null)
            {
                // Take NumberStableFrames 3 and threshold 0.8. The first passing frame counts 1.
                // Frames overlapping the previous one by IoU 0.9 and then 0.85 count 2 and 3, and
                // the third is captured. An overlap of 0.5 restarts the count at 1.
                _stableFrames = _previousMainBox.HasValue
                    && IntersectionOverUnion(_previousMainBox.Value, mainBBox.Box) >= _config.StabilityConfidenceThreshold
                    ? _stableFrames + 1 : 1;
                _previousMainBox = mainBBox.Box;
                if (_stableFrames < _config.NumberStableFrames)
                {
                    error = ErrorCode.FaceNotStable;
                }
            }
            else
            {
                // The next face then counts as the first stable frame
                _previousMainBox = null;
            }

            if (error != null)
            {
                return new FaceDetectorResult(error, mainBBox, otherBBoxes, frame);
            }
            // Cropping grows the box by the margin and clips it to the frame. The uncropped frame
            // stays in the result for drawing.
            Image result = crop ? _croppingService.Crop(frame, mainBBox.Box) : frame;
            return new FaceDetectorResult(null, mainBBox, otherBBoxes, frame, result, ToBase64Jpeg(result));
        }

        /// <summary>
        /// The candidates at or above the probability threshold, only the more probable of two
        /// overlapping ones, largest first.
        /// </summary>
        private List<BBox> FindFaces(int[] pixels, int width, int height)
        {
            var faces = new List<BBox>();
            // Candidates are taken most probable first, so of two that overlap by more than
            // FaceOverlapingThreshold, the more probable one stays. With 0.3, a 0.8 candidate at
            // IoU 0.5 against a kept 0.95 one is dropped.
            foreach (FaceCandidate candidate in SkinToneModel.FindFaces(pixels, width, height)
                .Where(c => c.Probability * 100 >= (int)_config.ProbabilityThreshold)
                .OrderByDescending(c => c.Probability))
            {
                if (!faces.Any(f => IntersectionOverUnion(f.Box, candidate.Box) > _config.FaceOverlapingThreshold))
                {
                    faces.Add(new BBox(candidate.Box, candidate.Probability));
                }
            }
            // Sorting by area makes the largest face, not the most probable one, the main face.
            return faces.OrderByDescending(f => f.Box.Width * f.Box.Height).ToList();
        }

        private ErrorCode? CheckMainFace(Rectangle main, IEnumerable<BBox> otherBBoxes, int[] pixels, Rectangle frameBox)
        {
            // Smaller faces are background faces, which are only drawn
            if (otherBBoxes.Any(b => b.Box.Width * b.Box.Height >= _config.MultiFaceAreaThreshold))
            {
                return ErrorCode.MultipleFacesDetected;
            }
            // Size is judged by width only. A 200x200 face in a 1280 wide frame is 0.156 of it,
            // with an area of 40000.
            float relativeSize = main.Width / (float)frameBox.Width;
            if (main.Width * main.Height < _config.MinMainFaceArea || relativeSize < _config.MinFaceRelativeSize)
            {
                return ErrorCode.FaceTooSmall;
            }
            if (relativeSize > _config.MaxFaceRelativeSize)
            {
                return ErrorCode.FaceTooBig;
            }
            // With 0.1, a 200x200 face grows by 20 pixels on each side, and the grown box must lie
            // wholly inside the frame.
            Rectangle surroundings = Rectangle.Inflate(main,
                (int)(main.Width * _config.MinRelativeAreaAroundFace), (int)(main.Height * _config.MinRelativeAreaAroundFace));
            if (!frameBox.Contains(surroundings))
            {
                return ErrorCode.FaceTooCloseToBorder;
            }
            // Brightness is the mean luminance of the face box only, so the background does not
            // count.
            float brightness = MeanOf(pixels, frameBox.Width, main, Luminance);
            if (brightness < _config.LowBrightnessThreshold)
            {
                return ErrorCode.LowBrightness;
            }
            if (brightness > _config.HighBrightnessThreshold)
            {
                return ErrorCode.HighBrightness;
            }
            return null;
        }

        private string ToBase64Jpeg(Image image)
        {
            ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            using (var stream = new MemoryStream())
            {
                // The enum's number, such as 95 for High, is passed as the JPEG quality, which the
                // encoder takes as a long.
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)_config.OutputQuality);
                image.Save(stream, jpeg, parameters);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        private static int[] ReadPixels(Bitmap frame)
        {
            var pixels = new int[frame.Width * frame.Height];
            // Locking as Format32bppArgb makes each int an ARGB value that Color.FromArgb reads
            // back, whatever the frame's own format.
            BitmapData data = frame.LockBits(new Rectangle(Point.Empty, frame.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < frame.Height; y++)
            {
                // Rows are copied one by one because Stride may exceed a row's width in bytes. The
                // array holds pixel (x, y) at y * width + x.
                Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * frame.Width, frame.Width);
            }
            frame.UnlockBits(data);
            return pixels;
        }

        private static float MeanOf(int[] pixels, int width, Rectangle area, Func<Color, float> measure)
        {
            float sum = 0;
            int count = 0;
            // Sampling starts at the area's top left corner. A 10x10 area is read at offsets 0, 4
            // and 8 on each axis, nine pixels in all. An empty area gives 0.
            for (int y = area.Top; y < area.Bottom; y += _sampleStep)
            {
                for (int x = area.Left; x < area.Right; x += _sampleStep)
                {
                    sum += measure(Color.FromArgb(pixels[y * width + x]));
                    count++;
                }
            }
            return count == 0 ? 0 : sum / count;
        }

        private static float Saturation(Color c)
        {
            int max = Math.Max(c.R, Math.Max(c.G, c.B));
            // This is the HSV saturation. For (200, 100, 50) it is (200 - 50) / 200 = 0.75, and
            // black and every gray give 0.
            return max == 0 ? 0 : (max - Math.Min(c.R, Math.Min(c.G, c.B))) / (float)max;
        }

        private static float Luminance(Color c)
        {
            // These are the BT.601 luma weights, divided by 255 so that white is 1 and black is 0.
            return (0.299f * c.R + 0.587f * c.G + 0.114f * c.B) / 255;
        }

        private static float IntersectionOverUnion(Rectangle a, Rectangle b)
        {
            Rectangle intersection = Rectangle.Intersect(a, b);
            float overlap = intersection.Width * intersection.Height;
            // Two 10x10 boxes shifted 5 pixels sideways overlap by 50 of 150 pixels, which gives
            // 0.33. Disjoint boxes give 0.
            return overlap / (a.Width * a.Height + b.Width * b.Height - overlap);
        }

        /// <summary>
        /// Holds no unmanaged resources; the frames belong to the results.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
