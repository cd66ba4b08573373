// 替身: 摄像头库的视频核心类型 (命名空间 AForge.Video), 这里没有该库。
// 只有控件、播放控件和摄像头替身用到的成员。
using System;
using System.Drawing;

namespace AForge.Video
{
    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

    public delegate void VideoSourceErrorEventHandler(object sender, VideoSourceErrorEventArgs eventArgs);

    // 视频源: 在自己的线程上逐帧送出图像
    public interface IVideoSource
    {
        event NewFrameEventHandler NewFrame;

        event VideoSourceErrorEventHandler VideoSourceError;

        bool IsRunning { get; }

        void Start();

        void SignalToStop();

        void WaitForStop();

        void Stop();
    }

    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            this.Frame = frame;
        }

        public Bitmap Frame { get; private set; }
    }

    public class VideoSourceErrorEventArgs : EventArgs
    {
        public VideoSourceErrorEventArgs(string description)
        {
            this.Description = description;
        }

        public string Description { get; private set; }
    }
}
