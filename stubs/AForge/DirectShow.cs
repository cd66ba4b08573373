// 替身: 摄像头设备 (命名空间 AForge.Video.DirectShow), 这里没有 DirectShow 和摄像头。
// 一个摄像头就是环境变量 VIDEO_DEVICES_DIR 所指文件夹下的一个子文件夹,
// 其中的图片文件 (png, jpg, bmp) 按文件名顺序循环播放, 每秒 25 帧。
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string folder)
        {
            this.Name = Path.GetFileName(folder);
            this.MonikerString = folder;
        }

        public string Name { get; private set; }

        public string MonikerString { get; private set; }
    }

    // 摄像头列表: 创建时读取 VIDEO_DEVICES_DIR 下的子文件夹, 按名称排序
    public class FilterInfoCollection : ReadOnlyCollection<FilterInfo>
    {
        /// <summary>
        /// The category argument is ignored and every subfolder counts as a video input device,
        /// whereas AForge lists only the DirectShow devices of the given category.
        /// </summary>
        public FilterInfoCollection(Guid category)
            : base(FindDevices())
        {
        }

        private static IList<FilterInfo> FindDevices()
        {
            string root = Environment.GetEnvironmentVariable("VIDEO_DEVICES_DIR");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return new List<FilterInfo>();
            }
            return Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal).Select(d => new FilterInfo(d)).ToList();
        }
    }

    public class VideoCapabilities
    {
        public VideoCapabilities(Size frameSize)
        {
            this.FrameSize = frameSize;
        }

        public Size FrameSize { get; private set; }
    }

    public class VideoCaptureDevice : IVideoSource
    {
        private readonly string[] pictures;
        private Thread thread;
        private ManualResetEvent stopEvent;

        public VideoCaptureDevice(string deviceMoniker)
        {
            string[] extensions = { ".png", ".jpg", ".bmp" };
            this.pictures = Directory.GetFiles(deviceMoniker)
                .Where(f => extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
            this.VideoCapabilities = new VideoCapabilities[0];
            if (this.pictures.Length > 0)
            {
                using (Bitmap first = ReadPicture(this.pictures[0]))
                {
                    this.VideoCapabilities = new VideoCapabilities[] { new VideoCapabilities(first.Size) };
                }
            }
        }

        public event NewFrameEventHandler NewFrame;

        public event VideoSourceErrorEventHandler VideoSourceError;

        public VideoCapabilities[] VideoCapabilities { get; private set; }

        /// <summary>
        /// Stored but never read here, so frames keep each picture's own size; AForge's device sets
        /// the camera to this resolution when it starts.
        /// </summary>
        public VideoCapabilities VideoResolution { get; set; }

        public bool IsRunning
        {
            get { return this.thread != null && this.thread.IsAlive; }
        }

        public void Start()
        {
            if (this.IsRunning)
            {
                return;
            }
            this.stopEvent = new ManualResetEvent(false);
            this.thread = new Thread(this.WorkerThread);
            this.thread.IsBackground = true;
            this.thread.Start();
        }

        public void SignalToStop()
        {
            if (this.thread != null)
            {
                this.stopEvent.Set();
            }
        }

        public void WaitForStop()
        {
            Thread running = this.thread;
            if (running != null)
            {
                running.Join();
                this.thread = null;
            }
        }

        public void Stop()
        {
            this.SignalToStop();
            this.WaitForStop();
        }

        private static Bitmap ReadPicture(string file)
        {
            using (Image image = Image.FromStream(new MemoryStream(File.ReadAllBytes(file))))
            {
                return new Bitmap(image);
            }
        }

        private void WorkerThread()
        {
            while (this.pictures.Length > 0 && !this.stopEvent.WaitOne(0))
            {
                foreach (string file in this.pictures)
                {
                    Bitmap frame;
                    try
                    {
                        frame = ReadPicture(file);
                    }
                    catch (Exception ex)
                    {
                        if (this.VideoSourceError != null)
                        {
                            this.VideoSourceError(this, new VideoSourceErrorEventArgs(file + ": " + ex.Message));
                        }
                        return;
                    }
                    if (this.NewFrame != null)
                    {
                        // The frame is never disposed here, so the NewFrame handlers own it;
                        // AForge's device disposes its frame once the handlers return.
                        this.NewFrame(this, new NewFrameEventArgs(frame));
                    }
                    if (this.stopEvent.WaitOne(40))
                    {
                        return;
                    }
                }
            }
        }
    }
}
