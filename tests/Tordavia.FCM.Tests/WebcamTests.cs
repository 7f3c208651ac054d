/*
 * Tests webcam listing, capability filtering and Stream playback against devices that are
 * temporary folders of PNG frames, found through the FCM_WEBCAMS environment variable. Each test
 * gets its own root folder, made in the constructor and removed with the variable in Dispose.
 * Stream is driven by Play with a start timeout, NewFrame, TakeCapture, Stop and OnError. Its
 * private _currentFrame is read by reflection to check that replaced frames are freed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Tordavia.FCM.Exceptions;
using Tordavia.FCM.WebcamStream;
using Stream = Tordavia.FCM.WebcamStream.Stream;
using Xunit;

namespace Tordavia.FCM.Tests
{
    /// <summary>
    /// The webcam stand-in's devices are folders under FCM_WEBCAMS, made here for each test; the
    /// tests of one class run one at a time, so they do not share the variable.
    /// </summary>
    public class WebcamTests : IDisposable
    {
        /// <summary>
        /// A new Guid per test instance keeps each test's device folders apart from any earlier
        /// run.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "fcm-webcams-" + Guid.NewGuid());

        public WebcamTests()
        {
            Directory.CreateDirectory(_root);
            Environment.SetEnvironmentVariable("FCM_WEBCAMS", _root);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("FCM_WEBCAMS", null);
            // The recursive delete also removes the device folders and their frames.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Saves one blank PNG, frame{i}.png, for each size given and returns the folder path,
        /// which the tests use as the device moniker. With no sizes the folder is empty.
        /// </summary>
        private string Device(string name, params Size[] frames)
        {
            string folder = Path.Combine(_root, name);
            Directory.CreateDirectory(folder);
            for (int i = 0; i < frames.Length; i++)
            {
                using (var frame = new Bitmap(frames[i].Width, frames[i].Height))
                {
                    frame.Save(Path.Combine(folder, $"frame{i}.png"), ImageFormat.Png);
                }
            }
            return folder;
        }

        private static readonly Size _hd720 = new Size(1280, 720);

        [Fact]
        public void WebcamsAreListedInNameOrder()
        {
            // cam-b is made first, so the listed order must come from the names, not from creation
            // order.
            string second = Device("cam-b");
            string first = Device("cam-a");

            var webcams = WebcamInfo.GetWebcamDevices().ToList();

            Assert.Equal(new[] { "cam-a", "cam-b" }, webcams.Select(w => w.Name));
            Assert.Equal(new[] { first, second }, webcams.Select(w => w.MonikerString));
            // GetWebcamInfo indexes the name-ordered list: 1 is cam-b, and an index past the end
            // gives null instead of throwing.
            Assert.Equal(second, WebcamInfo.GetWebcamInfo(1).MonikerString);
            Assert.Null(WebcamInfo.GetWebcamInfo(2));
        }

        [Fact]
        public void OnlyCapabilitiesOfAKnownResolutionAreValid()
        {
            string camera = Device("cam", new Size(640, 480), _hd720, _hd720);

            var capabilities = WebcamCapabilities.GetValidCapabilities(camera).ToList();

            // The 640x480 frame yields no capability, and the two 720p frames collapse into one
            // HD720P entry at 30 frames per second.
            Assert.Equal(new[] { new WebcamCapabilities(Resolution.HD720P, 30) }, capabilities);
        }

        [Fact]
        public void StreamDeliversRotatedFramesUntilStopped()
        {
            string camera = Device("cam", _hd720, _hd720);
            var twoFrames = new CountdownEvent(2);
            var held = new List<Image>();
            // GetField returns null if the field is renamed, and GetValue then throws, failing
            // this test.
            FieldInfo currentFrame = typeof(Stream).GetField("_currentFrame", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var stream = new Stream(camera, new DefaultConfig { RotateDegrees = 90 }))
            {
                stream.NewFrame += (sender, e) =>
                {
                    held.Add((Image)currentFrame.GetValue(stream));
                    // CountdownEvent.Signal throws once the count reaches zero, and frames keep
                    // coming after the second one.
                    if (!twoFrames.IsSet)
                    {
                        twoFrames.Signal();
                    }
                };
                stream.Play(5000);

                Assert.True(twoFrames.Wait(5000));
                // A 90 degree turn swaps the sides of a 1280x720 frame.
                Assert.Equal(new Size(720, 1280), stream.TakeCapture().Size);
                stream.Stop();
                Assert.False(stream.IsRunning);
                // After Stop there is no frame to capture, and null is returned.
                Assert.Null(stream.TakeCapture());
            }
            // Each frame that a newer one replaced was freed
            Assert.All(held.Take(held.Count - 1), frame => Assert.Throws<ArgumentException>(() => frame.Width));
        }

        /// <summary>
        /// Subscribes to OnError, plays with a 1000 ms start timeout, runs the action, then waits
        /// up to 5 s for the error and returns its message.
        /// </summary>
        private static string ErrorOf(Stream stream, Action whilePlaying)
        {
            string message = null;
            var failed = new ManualResetEventSlim();
            stream.OnError += (sender, e) => { message = e.Exception.Message; failed.Set(); };
            stream.Play(1000);
            whilePlaying();
            Assert.True(failed.Wait(5000));
            return message;
        }

        [Fact]
        public void StreamReportsDevicesThatFailOrDoNotFit()
        {
            // Its images are gone before it plays: no frame comes before the start timeout
            string silent = Device("silent", _hd720);
            using (var stream = new Stream(silent, new DefaultConfig()))
            {
                // The only frame is deleted before Play, so nothing arrives within the 1000 ms
                // timeout.
                File.Delete(Directory.GetFiles(silent).Single());
                Assert.Equal("the webcam stream cannot be initialized", ErrorOf(stream, () => { }));
            }

            string unplugged = Device("unplugged", _hd720);
            using (var stream = new Stream(unplugged, new DefaultConfig()))
            {
                // Deleting the device folder during playback is reported with the DeviceLost
                // reason.
                Assert.Equal("webcam stream failed: DeviceLost", ErrorOf(stream, () => Directory.Delete(unplugged, true)));
            }

            string camera = Device("cam", _hd720);
            // The constructor rejects a resolution or frame rate the device does not offer, and a
            // rotation other than a quarter turn, before anything plays.
            Assert.Throws<WebcamStreamException>(() => new Stream(camera, new DefaultConfig { CameraResolution = Resolution.HD1080P }));
            Assert.Throws<WebcamStreamException>(() => new Stream(camera, new DefaultConfig { CameraAverageFrameRate = 15 }));
            Assert.Throws<ArgumentException>(() => new Stream(camera, new DefaultConfig { RotateDegrees = 45 }));
        }
    }
}
