// 替身: 视频写入库 (命名空间 AForge.Video.FFMPEG), 这里没有该库。
// 编码交给 Debian 的 ffmpeg 程序: 从标准输入读 24 位原始帧, 用 MPEG-4 编码器写出文件。
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace AForge.Video.FFMPEG
{
    public enum VideoCodec
    {
        MPEG4,
    }

    public class VideoFileWriter
    {
        private Process ffmpeg;
        private Stream input;
        private int width;
        private int height;

        public void Open(string fileName, int width, int height, int frameRate, VideoCodec codec)
        {
            this.Close();
            // 该库接受 Windows 路径; 在这里把反斜杠换成本机的分隔符
            string path = fileName.Replace('\\', Path.DirectorySeparatorChar);
            ProcessStartInfo info = new ProcessStartInfo("ffmpeg", string.Format(
                "-y -loglevel error -f rawvideo -pix_fmt bgr24 -s {0}x{1} -r {2} -i - -c:v mpeg4 \"{3}\"",
                width, height, frameRate, path));
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            this.ffmpeg = Process.Start(info);
            this.input = this.ffmpeg.StandardInput.BaseStream;
            this.width = width;
            this.height = height;
        }

        public void WriteVideoFrame(Bitmap frame)
        {
            if (this.input == null)
            {
                throw new InvalidOperationException("视频文件未打开");
            }
            // Only a width × height area is read, so a larger frame is cropped and a smaller one
            // makes LockBits throw; AForge's writer rejects any frame of another size.
            BitmapData data = frame.LockBits(new Rectangle(0, 0, this.width, this.height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                byte[] row = new byte[this.width * 3];
                for (int y = 0; y < this.height; y++)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, row.Length);
                    this.input.Write(row, 0, row.Length);
                }
            }
            finally
            {
                frame.UnlockBits(data);
            }
        }

        public void Close()
        {
            if (this.ffmpeg != null)
            {
                this.input.Close();
                this.ffmpeg.WaitForExit();
                this.ffmpeg.Dispose();
                this.ffmpeg = null;
                this.input = null;
            }
        }
    }
}
