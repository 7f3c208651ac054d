/*
 * Runs face detection on synthetic 1280x720 frames and checks the error code of each rule, the
 * stability count across frames, probability and overlap filtering, cropping and JPEG output,
 * cancellation and box drawing. It also checks how a Ticker feeds captures to a detector and when
 * it disposes a detector it no longer uses. Detectors come from FaceDetectorFactory.NewInstance,
 * and the test thread blocks on the task from DetectAsync. A detector keeps state between calls,
 * so frames given to one detector form a sequence.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Tordavia.FCM.FaceDetection;
using Tordavia.FCM.FaceDetection.Result;
using Xunit;

namespace Tordavia.FCM.Tests
{
    public class FaceDetectionTests
    {
        /// <summary>
        /// Unless a config is passed, NumberStableFrames is 1, so a single good frame succeeds.
        /// Each call makes and disposes its own detector, so no stability count carries from one
        /// call to the next.
        /// </summary>
        private static FaceDetectorResult Detect(Image frame, DefaultConfig config = null, bool crop = true)
        {
            using (IFaceDetector detector = FaceDetectorFactory.NewInstance(config ?? new DefaultConfig { NumberStableFrames = 1 }))
            {
                return detector.DetectAsync(frame, crop, CancellationToken.None).Result;
            }
        }

        [Fact]
        public void TickerRaisesTheCroppedFaceOnceItHoldsStill()
        {
            // Default config, so the count of unstable frames expected below follows the default
            // NumberStableFrames.
            var config = new DefaultConfig();
            var results = new BlockingCollection<FaceDetectorResult>();
            var errors = new List<ErrorCode?>();
            FaceDetectorResult result;
            using (var ticker = new Ticker(config.FaceDetectionTickerInterval, config.Crop,
                new StillCapture(TestFrames.Frame(TestFrames.Face)), FaceDetectorFactory.NewInstance(config)))
            {
                // The handler runs off the test thread; the BlockingCollection hands each result
                // over to the loop below.
                ticker.NewFace += (sender, e) => results.Add(e.FaceResult);
                ticker.Start();
                do
                {
                    // TryTake waits at most 5 s, so a ticker that stops raising results fails the
                    // test instead of hanging it. The loop ends at the first result without an
                    // error.
                    Assert.True(results.TryTake(out result, 5000));
                    errors.Add(result.Error);
                }
                while (result.Error != null);
                ticker.Stop();
            }

            // The same still frame is rejected as FaceNotStable three times before it is accepted.
            Assert.Equal(new ErrorCode?[] { ErrorCode.FaceNotStable, ErrorCode.FaceNotStable, ErrorCode.FaceNotStable, null }, errors);
            Rectangle face = result.MainBBox.Box;
            // The drawn ellipse is 240 wide; the range allows 8 pixels either way.
            Assert.InRange(face.Width, 232, 248);
            // The crop adds a margin of Width times CroppingRelativeMargin, truncated, on each
            // side. For example, 0.25 on a 240-wide face gives 60, so the image is 360 wide.
            int margin = (int)(face.Width * config.CroppingRelativeMargin);
            Assert.Equal(face.Width + 2 * margin, result.Image.Width);
            byte[] jpeg = Convert.FromBase64String(result.ResultB64);
            // 0xFF 0xD8 is the JPEG start-of-image marker, so ResultB64 holds a base64 JPEG.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg.Take(2));
            using (Image decoded = Image.FromStream(new MemoryStream(jpeg)))
            {
                // The JPEG has the cropped image's size, not the frame's, so what is encoded is
                // the crop.
                Assert.Equal(result.Image.Size, decoded.Size);
            }
            // The event args expose the same Image instance and base64 string as the result.
            var args = new FacesDetectedEventArgs(result);
            Assert.Same(result.Image, args.Image);
            Assert.Equal(result.ResultB64, args.Base64Image);
        }

        [Fact]
        public void TickerDisposesADetectorOnlyOnceItsDetectionHasEnded()
        {
            // HeldDetector blocks each detection until Release and throws ObjectDisposedException
            // if it was disposed in the meantime. Disposing it too early would therefore show up
            // here through OnError.
            var errors = new List<Exception>();
            var first = new HeldDetector();
            var second = new HeldDetector();
            var ticker = new Ticker(100, true, new StillCapture(TestFrames.Frame()), first);
            ticker.OnError += (sender, e) => errors.Add(e.Exception);
            ticker.Start();
            // Waits until the ticker is inside the first detector's DetectAsync.
            Assert.True(first.Detecting.Wait(5000));

            // Swapped while it detects: the ticker goes on with the new one and reports nothing
            ticker.FaceDetector = second;
            // Replacing the detector must not dispose the old one while its detection is still
            // running.
            Assert.False(first.Disposed.IsSet);
            first.Release.Set();
            // Once its detection returns, the ticker disposes it.
            Assert.True(first.Disposed.Wait(5000));
            // The next tick uses the new detector, and the ticker keeps running.
            Assert.True(second.Detecting.Wait(5000));
            Assert.True(ticker.IsRunning);
            Assert.Empty(errors);

            // Disposed while its detector detects
            ticker.Dispose();
            // Disposing the ticker also defers disposal of a detector that is still detecting; an
            // empty error list shows the ObjectDisposedException path was never taken.
            Assert.False(second.Disposed.IsSet);
            second.Release.Set();
            Assert.True(second.Disposed.Wait(5000));
            Assert.Empty(errors);
        }

        /// <summary>
        /// Builds a frame that should break exactly one rule: colourless gray tones, no face, two
        /// full-size faces, an 80x100 face, an 800x700 face, a face 8 px from the left edge, and
        /// very dark or very bright colours. An unmapped code throws, so a new InlineData row
        /// without a case here fails at once.
        /// </summary>
        private static Bitmap FrameFor(ErrorCode code)
        {
            switch (code)
            {
                case ErrorCode.GrayScaleImage: return TestFrames.Frame(Color.Gray, Color.Silver, TestFrames.Face);
                case ErrorCode.NoFaceDetected: return TestFrames.Frame();
                case ErrorCode.MultipleFacesDetected: return TestFrames.Frame(new Rectangle(200, 200, 240, 320), new Rectangle(840, 200, 240, 320));
                case ErrorCode.FaceTooSmall: return TestFrames.Frame(new Rectangle(600, 300, 80, 100));
                case ErrorCode.FaceTooBig: return TestFrames.Frame(new Rectangle(240, 10, 800, 700));
                case ErrorCode.FaceTooCloseToBorder: return TestFrames.Frame(new Rectangle(8, 200, 240, 320));
                case ErrorCode.LowBrightness: return TestFrames.Frame(Color.FromArgb(20, 30, 60), Color.FromArgb(100, 50, 30), TestFrames.Face);
                case ErrorCode.HighBrightness: return TestFrames.Frame(Color.FromArgb(220, 235, 255), Color.FromArgb(255, 220, 200), TestFrames.Face);
                default: throw new ArgumentException(code.ToString());
            }
        }

        [Theory]
        [InlineData(ErrorCode.GrayScaleImage)]
        [InlineData(ErrorCode.NoFaceDetected)]
        [InlineData(ErrorCode.MultipleFacesDetected)]
        [InlineData(ErrorCode.FaceTooSmall)]
        [InlineData(ErrorCode.FaceTooBig)]
        [InlineData(ErrorCode.FaceTooCloseToBorder)]
        [InlineData(ErrorCode.LowBrightness)]
        [InlineData(ErrorCode.HighBrightness)]
        public void EachRuleRejectsTheFrameMadeForIt(ErrorCode code)
        {
            FaceDetectorResult result = Detect(FrameFor(code));

            Assert.Equal(code, result.Error);
            // A rejected frame produces neither an image nor base64 text.
            Assert.Null(result.Image);
            Assert.Null(result.ResultB64);
        }

        [Fact]
        public void StabilityCountStartsAgainAfterAFailedOrMovedFrame()
        {
            // With NumberStableFrames = 2, the trace is: face gives count 1, not stable; the empty
            // frame gives NoFaceDetected and clears the count; face gives count 1 again; moved,
            // whose box sits 200 px to the left, starts over at 1; moved again reaches 2 and
            // succeeds.
            Bitmap face = TestFrames.Frame(TestFrames.Face);
            Bitmap moved = TestFrames.Frame(new Rectangle(320, 200, 240, 320));
            var frames = new[] { face, TestFrames.Frame(), face, moved, moved };
            using (IFaceDetector detector = FaceDetectorFactory.NewInstance(new DefaultConfig { NumberStableFrames = 2 }))
            {
                ErrorCode?[] errors = frames.Select(f => detector.DetectAsync(f, true, CancellationToken.None).Result.Error).ToArray();

                Assert.Equal(new ErrorCode?[] { ErrorCode.FaceNotStable, ErrorCode.NoFaceDetected, ErrorCode.FaceNotStable, ErrorCode.FaceNotStable, null }, errors);
            }
        }

        [Fact]
        public void CandidatesLessProbableThanTheThresholdAreDropped()
        {
            // An ellipse fills about 78% of its box
            Bitmap frame = TestFrames.Frame(TestFrames.Face);

            // Medium accepts the ellipse and High drops it, so these asserts hold only while
            // Medium is at or below the ellipse's fill and High is above it.
            Assert.Null(Detect(frame, new DefaultConfig { NumberStableFrames = 1, ProbabilityThreshold = FaceConfidenceThreshold.Medium }).Error);
            Assert.Equal(ErrorCode.NoFaceDetected, Detect(frame, new DefaultConfig { NumberStableFrames = 1, ProbabilityThreshold = FaceConfidenceThreshold.High }).Error);
        }

        [Fact]
        public void OfTwoOverlappingCandidatesOnlyTheMoreProbableStays()
        {
            // A skin-toned ring around the face: its box holds the face's box and is less full
            Bitmap frame = TestFrames.Frame(new Rectangle(460, 140, 360, 440));
            // The skin rectangle minus the wall rectangle leaves a 30 px band. The face ellipse
            // sits 30 px inside that band, so the ring and the face are separate regions, and the
            // face's box lies wholly within the ring's box.
            using (var graphics = Graphics.FromImage(frame))
            using (var wall = new SolidBrush(TestFrames.Wall))
            using (var skin = new SolidBrush(TestFrames.Skin))
            {
                graphics.FillRectangle(skin, 460, 140, 360, 440);
                graphics.FillRectangle(wall, 490, 170, 300, 380);
                graphics.FillEllipse(skin, TestFrames.Face);
            }

            // Low admits the ring, whose 360x440 box is only about 28% skin (44400 of 158400
            // pixels). The default overlap threshold merges the two candidates, while 0.9 keeps
            // both.
            FaceDetectorResult merged = Detect(frame, new DefaultConfig { NumberStableFrames = 1, ProbabilityThreshold = FaceConfidenceThreshold.Low });
            FaceDetectorResult apart = Detect(frame, new DefaultConfig { NumberStableFrames = 1, ProbabilityThreshold = FaceConfidenceThreshold.Low, FaceOverlapingThreshold = 0.9f });

            Assert.Null(merged.Error);
            // Once merged, only the face remains, as the more probable candidate.
            Assert.InRange(merged.MainBBox.Box.Width, 232, 248);
            Assert.Empty(merged.OtherBBoxes);
            Assert.Equal(ErrorCode.MultipleFacesDetected, apart.Error);
            // Kept apart, the ring's 360-wide box is the main box, within 8 pixels.
            Assert.InRange(apart.MainBBox.Box.Width, 352, 368);
        }

        [Fact]
        public void WithoutCropTheResultIsTheWholeFrame()
        {
            // With crop false the image is the whole 1280x720 frame, not a margin crop.
            FaceDetectorResult result = Detect(TestFrames.Frame(TestFrames.Face), crop: false);

            Assert.Null(result.Error);
            Assert.Equal(new Size(1280, 720), result.Image.Size);
        }

        [Fact]
        public void CancelledDetectionThrowsWithItsToken()
        {
            // The token is cancelled before the call, so detection never gets a chance to run.
            var source = new CancellationTokenSource();
            source.Cancel();
            using (IFaceDetector detector = FaceDetectorFactory.NewInstance(new DefaultConfig()))
            {
                // Wait wraps the failure in an AggregateException. IsAssignableFrom also accepts a
                // TaskCanceledException, and the token it carries must be the caller's.
                var ex = Assert.Throws<AggregateException>(() => detector.DetectAsync(TestFrames.Frame(), true, source.Token).Wait());

                Assert.Equal(source.Token, Assert.IsAssignableFrom<OperationCanceledException>(ex.InnerException).CancellationToken);
            }
        }

        [Fact]
        public void DrawResultFaceDrawsBothKindsOfBoxAndMirrorsTheText()
        {
            // A small background face beside the main one is drawn but not counted
            Bitmap frame = TestFrames.Frame(TestFrames.Face);
            using (var graphics = Graphics.FromImage(frame))
            using (var skin = new SolidBrush(TestFrames.Skin))
            {
                graphics.FillRectangle(skin, 100, 100, 40, 60);
            }
            FaceDetectorResult result = Detect(frame);
            Rectangle main = result.MainBBox.Box;
            Rectangle other = result.OtherBBoxes.Single().Box;

            // As the assertions show, the first flag adds the text and the second mirrors its
            // placement.
            var plain = (Bitmap)result.DrawResultFace(false, false);
            var text = (Bitmap)result.DrawResultFace(true, false);
            var mirrored = (Bitmap)result.DrawResultFace(true, true);

            // The main box is lime green at its left edge and at its centre; the small extra
            // region's box is orange red.
            Assert.Equal(Color.LimeGreen.ToArgb(), plain.GetPixel(main.Left, main.Top + main.Height / 4).ToArgb());
            Assert.Equal(Color.LimeGreen.ToArgb(), plain.GetPixel(main.Left + main.Width / 2, main.Top + main.Height / 2).ToArgb());
            Assert.Equal(Color.OrangeRed.ToArgb(), plain.GetPixel(other.Left, other.Top + other.Height / 2).ToArgb());
            // The text stands above the box, from its left edge, or mirrored from its right edge
            Func<Bitmap, int, int, int> changed = (drawn, from, to) => Enumerable.Range(from, to - from)
                .SelectMany(x => Enumerable.Range(main.Top - 20, 18).Select(y => drawn.GetPixel(x, y) != plain.GetPixel(x, y) ? 1 : 0)).Sum();
            // Plain text starts at the box's left edge; mirrored text ends at its right edge.
            Assert.True(changed(text, main.Left, main.Left + 40) > 0);
            Assert.Equal(0, changed(text, main.Right - 40, main.Right));
            Assert.Equal(0, changed(mirrored, main.Left, main.Left + 40));
            Assert.True(changed(mirrored, main.Right - 40, main.Right) > 0);
        }
    }
}
