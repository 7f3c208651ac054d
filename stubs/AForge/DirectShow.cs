// Stand-in for AForge.NET's DirectShow webcam capture (AForge.Video.DirectShow). DirectShow is a
// Windows device API, so the devices are folders of images: the environment variable FCM_WEBCAMS
// names a folder, each of its subfolders (in name order) is one video input device whose frames
// are the png, jpg and bmp files in it (in name order), played in a loop at 30 frames a second.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using AForge.Video;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string Name { get; private set; }
        public string MonikerString { get; private set; }

        internal FilterInfo(string name, string monikerString)
        {
            Name = name;
            MonikerString = monikerString;
        }
    }

    /// <summary>
    /// The devices found under FCM_WEBCAMS when it is made; none when the variable is unset or
    /// the folder is missing.
    /// </summary>
    public class FilterInfoCollection
    {
        private readonly List<FilterInfo> _devices = new List<FilterInfo>();

        public FilterInfoCollection(Guid category)
        {
            string root = Environment.GetEnvironmentVariable("FCM_WEBCAMS");
            if (category != FilterCategory.VideoInputDevice || string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return;
            }
            foreach (string folder in Directory.GetDirectories(root).OrderBy(f => f, StringComparer.Ordinal))
            {
                _devices.Add(new FilterInfo(Path.GetFileName(folder), Path.GetFullPath(folder)));
            }
        }

        public int Count { get { return _devices.Count; } }

        public FilterInfo this[int index] { get { return _devices[index]; } }
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; private set; }
        public int AverageFrameRate { get; private set; }

        internal VideoCapabilities(Size frameSize, int averageFrameRate)
        {
            FrameSize = frameSize;
            AverageFrameRate = averageFrameRate;
        }
    }

    public class VideoCaptureDevice
    {
        private const int _frameRate = 30;
        private static readonly string[] _imageExtensions = { ".png", ".jpg", ".jpeg", ".bmp" };

        private readonly string _folder;
        private Thread _thread;
        private ManualResetEvent _stopEvent;

        public event NewFrameEventHandler NewFrame;
        public event PlayingFinishedEventHandler PlayingFinished;

        public VideoCaptureDevice(string deviceMoniker)
        {
            _folder = deviceMoniker;
        }

        public VideoCapabilities VideoResolution { get; set; }

        public bool IsRunning { get { return _thread != null && _thread.IsAlive; } }

        /// <summary>
        /// One entry for each distinct frame size among the device's images, in name order.
        /// </summary>
        public VideoCapabilities[] VideoCapabilities
        {
            get
            {
                return FrameFiles()
                    .Select(ReadSize)
                    .Distinct()
                    .Select(size => new VideoCapabilities(size, _frameRate))
                    .ToArray();
            }
        }

        /// <summary>
        /// Plays the images of the chosen resolution's size (all of them when none is chosen) on
        /// a background thread.
        /// </summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }
            Size? size = VideoResolution?.FrameSize;
            string[] frames = FrameFiles().Where(f => size == null || ReadSize(f) == size.Value).ToArray();
            _stopEvent = new ManualResetEvent(false);
            _thread = new Thread(() => Play(frames, _stopEvent)) { IsBackground = true, Name = _folder };
            _thread.Start();
        }

        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }
            _stopEvent.Set();
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join();
            }
        }

        private void Play(string[] frames, ManualResetEvent stopEvent)
        {
            ReasonToFinishPlaying reason = ReasonToFinishPlaying.StoppedByUser;
            for (int i = 0; !stopEvent.WaitOne(1000 / _frameRate); i++)
            {
                if (!Directory.Exists(_folder))
                {
                    reason = ReasonToFinishPlaying.DeviceLost;
                    break;
                }
                if (frames.Length == 0)
                {
                    continue;
                }
                Bitmap frame;
                try
                {
                    frame = ReadFrame(frames[i % frames.Length]);
                }
                catch (IOException)
                {
                    reason = ReasonToFinishPlaying.DeviceLost;
                    break;
                }
                using (frame)
                {
                    NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                }
            }
            PlayingFinished?.Invoke(this, reason);
        }

        private IEnumerable<string> FrameFiles()
        {
            if (!Directory.Exists(_folder))
            {
                return Enumerable.Empty<string>();
            }
            return Directory.GetFiles(_folder)
                .Where(f => _imageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        /// <summary>
        /// Reads only the image's header, not its pixels.
        /// </summary>
        private static Size ReadSize(string file)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            using (Image image = Image.FromStream(stream, false, false))
            {
                return image.Size;
            }
        }

        /// <summary>
        /// Reads the whole file first, so the image holds no lock on it.
        /// </summary>
        private static Bitmap ReadFrame(string file)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(file)))
            using (Image image = Image.FromStream(stream))
            {
                return new Bitmap(image);
            }
        }
    }
}
