// 替身: 活体检测 SDK 的检测器 (mglive.Detector), 这里没有该 SDK。
// 人脸区域是画面正中、边长为短边一半的正方形; 亮度、清晰与否、动作都由该区域的亮度统计得出,
// 动作: 一步的第一帧只等待 (OnDetectionSuccWaiting), 之后人脸区域明显变动的一帧即算完成;
// 没有姿态和对焦的估计。帧在检测器自己的线程上判断, 事件也在该线程上发出。
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;

namespace mglive
{
    public struct DetectorConfig
    {
        public int MinFaceSize;
        public int StepTimeLimit;
    }

    public class Detector
    {
        private const int MaxValidFrames = 5;
        private const double ActionMotion = 0.05;

        private readonly object sync = new object();
        private readonly Stopwatch step = new Stopwatch();
        private volatile DetectionType actionType = DetectionType.NOFACE;
        private Bitmap pending;
        private bool busy;
        private volatile bool released;
        private bool stepWaiting;
        private byte[] previousLuma;

        public Detector()
        {
            this.ValidFrame = new List<DetectionFrame>();
            Thread worker = new Thread(this.Work);
            worker.IsBackground = true;
            worker.Start();
        }

        public event DetectionSuccessHandler OnDetectionSuccess;

        public event DetectionFailedHandler OnDetectionFailed;

        public event DetectionSuccWaitingHandler OnDetectionSuccWaiting;

        public event EachFrameDetectedHandler OnEachFrameDetected;

        public DetectorConfig Config { get; set; }

        public List<DetectionFrame> ValidFrame { get; private set; }

        public DetectionType ActionType
        {
            get
            {
                return this.actionType;
            }
            set
            {
                lock (this.sync)
                {
                    this.actionType = value;
                    if (value != DetectionType.NOFACE && value != DetectionType.AIMLESS)
                    {
                        this.StartStep();
                    }
                }
            }
        }

        // 交给工作线程判断, 立即返回; 上一帧还在判断时丢弃这一帧。
        // 检测器接管该帧: 不留作有效帧的, 判断后即释放
        public void Detect(Bitmap image)
        {
            lock (this.sync)
            {
                if (this.released || this.busy)
                {
                    image.Dispose();
                    return;
                }
                this.busy = true;
                this.pending = image;
                Monitor.Pulse(this.sync);
            }
        }

        public void ResetAction()
        {
            lock (this.sync)
            {
                this.StartStep();
            }
        }

        // 停止工作线程, 不等待它; 之后不再发出事件
        public void Release()
        {
            lock (this.sync)
            {
                this.released = true;
                Monitor.PulseAll(this.sync);
            }
        }

        private void StartStep()
        {
            this.step.Restart();
            this.stepWaiting = true;
        }

        private void Work()
        {
            while (true)
            {
                Bitmap image;
                lock (this.sync)
                {
                    while (this.pending == null && !this.released)
                    {
                        Monitor.Wait(this.sync);
                    }
                    if (this.released)
                    {
                        return;
                    }
                    image = this.pending;
                    this.pending = null;
                }
                try
                {
                    this.Judge(image);
                }
                catch (Exception)
                {
                    // 判断失败的帧丢弃
                }
                finally
                {
                    lock (this.sync)
                    {
                        this.busy = false;
                        if (!this.ValidFrame.Exists(f => f.Image == image))
                        {
                            image.Dispose();
                        }
                    }
                }
            }
        }

        private void Judge(Bitmap image)
        {
            if (this.actionType == DetectionType.NOFACE)
            {
                return;
            }
            DetectionFrame frame = this.Analyse(image);
            if (this.actionType == DetectionType.AIMLESS)
            {
                if (frame.HasFace == 1)
                {
                    lock (this.sync)
                    {
                        int i = this.ValidFrame.FindIndex(f => f.Face.Quality < frame.Face.Quality);
                        this.ValidFrame.Insert(i < 0 ? this.ValidFrame.Count : i, frame);
                        if (this.ValidFrame.Count > MaxValidFrames)
                        {
                            if (this.ValidFrame[MaxValidFrames] != frame)
                            {
                                this.ValidFrame[MaxValidFrames].Image.Dispose();
                            }
                            this.ValidFrame.RemoveAt(MaxValidFrames);
                        }
                    }
                }
                if (!this.released && this.OnEachFrameDetected != null)
                {
                    this.OnEachFrameDetected(this.Config.StepTimeLimit, frame);
                }
                return;
            }

            bool waiting;
            long rest;
            lock (this.sync)
            {
                waiting = this.stepWaiting;
                this.stepWaiting = false;
                rest = this.Config.StepTimeLimit - this.step.ElapsedMilliseconds;
            }
            if (waiting && !this.released && this.OnDetectionSuccWaiting != null)
            {
                this.OnDetectionSuccWaiting(frame);
            }
            if (!this.released && this.OnEachFrameDetected != null)
            {
                this.OnEachFrameDetected(rest, frame);
            }
            if (this.released)
            {
                return;
            }
            if (rest <= 0)
            {
                if (this.OnDetectionFailed != null)
                {
                    this.OnDetectionFailed(DetectionFailedType.TIMEOUT);
                }
                this.ActionType = DetectionType.NOFACE;
            }
            else if (!waiting && frame.HasFace == 1 && frame.Face.BlurnessMotion >= ActionMotion && this.OnDetectionSuccess != null)
            {
                this.ActionType = this.OnDetectionSuccess(frame);
            }
        }

        // 人脸区域的亮度 (299 R + 587 G + 114 B) / 1000 的统计
        private DetectionFrame Analyse(Bitmap image)
        {
            int side = Math.Min(image.Width, image.Height) / 2;
            Rectangle region = new Rectangle((image.Width - side) / 2, (image.Height - side) / 2, side, side);
            byte[] luma = new byte[side * side];
            BitmapData data = image.LockBits(region, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte[] row = new byte[side * 3];
                for (int y = 0; y < side; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    for (int x = 0; x < side; x++)
                    {
                        luma[y * side + x] = (byte)((299 * row[x * 3 + 2] + 587 * row[x * 3 + 1] + 114 * row[x * 3]) / 1000);
                    }
                }
            }
            finally
            {
                image.UnlockBits(data);
            }

            double sum = 0;
            double squares = 0;
            double difference = 0;
            bool compared = this.previousLuma != null && this.previousLuma.Length == luma.Length;
            for (int i = 0; i < luma.Length; i++)
            {
                sum += luma[i];
                squares += luma[i] * luma[i];
                if (compared)
                {
                    difference += Math.Abs(luma[i] - this.previousLuma[i]);
                }
            }
            this.previousLuma = luma;
            double mean = sum / luma.Length;
            double deviation = Math.Sqrt(Math.Max(0, squares / luma.Length - mean * mean));

            DetectionFrame frame = new DetectionFrame();
            frame.Image = image;
            frame.FacePosition = region;
            frame.HasFace = deviation >= 8 && side >= this.Config.MinFaceSize ? 1 : 0;
            frame.Face.Brightness = (float)mean;
            frame.Face.Quality = (float)(100 - Math.Abs(mean - 128) * 100 / 128);
            frame.Face.BlurnessMotion = compared ? (float)(difference / luma.Length / 255) : 0;
            frame.Face.NotVideo = compared && difference == 0 ? 1 : 0;
            frame.Face.Integrity = 1;
            return frame;
        }
    }
}
