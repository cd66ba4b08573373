// 替身: 摄像头库的视频播放控件 (AForge.Controls.VideoSourcePlayer), 这里没有该库。
// 在视频源的线程上把每一帧交给 NewFrame (处理者可以改动它), 留下它并请求重绘;
// 按控件大小缩放绘制留下的帧; 视频源停止后放下该帧, 露出 BackgroundImage。
using System;
using System.Drawing;
using System.Windows.Forms;
using AForge.Video;

namespace AForge.Controls
{
    public class VideoSourcePlayer : Control
    {
        private readonly object frameLock = new object();
        private IVideoSource videoSource;
        private Bitmap currentFrame;

        public VideoSourcePlayer()
        {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public delegate void NewFrameHandler(object sender, ref Bitmap image);

        public event NewFrameHandler NewFrame;

        /// <summary>
        /// Stored but never drawn here; AForge's player paints its border in this colour.
        /// </summary>
        public Color BorderColor { get; set; }

        public IVideoSource VideoSource
        {
            get
            {
                return this.videoSource;
            }
            set
            {
                if (this.videoSource != null)
                {
                    this.videoSource.NewFrame -= this.VideoSource_NewFrame;
                }
                this.videoSource = value;
                if (this.videoSource != null)
                {
                    this.videoSource.NewFrame += this.VideoSource_NewFrame;
                }
                this.DropFrame();
            }
        }

        public void Start()
        {
            if (this.videoSource != null)
            {
                this.videoSource.Start();
            }
        }

        public void SignalToStop()
        {
            if (this.videoSource != null)
            {
                this.videoSource.SignalToStop();
            }
        }

        public void WaitForStop()
        {
            if (this.videoSource != null)
            {
                this.videoSource.WaitForStop();
            }
            this.DropFrame();
        }

        private void DropFrame()
        {
            lock (this.frameLock)
            {
                if (this.currentFrame != null)
                {
                    this.currentFrame.Dispose();
                    this.currentFrame = null;
                }
            }
            this.Invalidate();
        }

        private void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            // AForge's player clones the source's frame before its handlers see it. Here the
            // source's own bitmap goes to them and is kept, so this player later disposes it.
            Bitmap image = eventArgs.Frame;
            if (this.NewFrame != null)
            {
                this.NewFrame(this, ref image);
            }
            lock (this.frameLock)
            {
                if (this.currentFrame != null)
                {
                    this.currentFrame.Dispose();
                }
                this.currentFrame = image;
            }
            try
            {
                if (this.IsHandleCreated)
                {
                    this.BeginInvoke(new MethodInvoker(this.Invalidate));
                }
            }
            catch (InvalidOperationException)
            {
                // 控件已销毁
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            lock (this.frameLock)
            {
                if (this.currentFrame != null && this.videoSource != null && this.videoSource.IsRunning)
                {
                    e.Graphics.DrawImage(this.currentFrame, this.ClientRectangle);
                }
            }
        }
    }
}
