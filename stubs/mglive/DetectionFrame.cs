// 替身: 活体检测 SDK 的托管接口 (命名空间 mglive) 的类型, 这里没有该 SDK。
// 只有控件用到的成员; 一帧的判断只用简单的图像统计, 见 Detector.cs。
using System.Drawing;

namespace mglive
{
    public enum DetectionType
    {
        NOFACE,
        AIMLESS,
        BLINK,
        MOUTH,
        POS_PITCH,
        POS_YAW,
        POS_PITCH_UP,
        POS_PITCH_DOWN,
        POS_YAW_LEFT,
        POS_YAW_RIGHT,
    }

    public enum DetectionFailedType
    {
        ACTION_BLEND,
        WRONG_ACTION,
        TIMEOUT,
    }

    // 原生库调用的返回值, 0 为成功
    public enum MGL_RETCODE
    {
        MGL_OK = 0,
    }

    public delegate DetectionType DetectionSuccessHandler(DetectionFrame frame);

    public delegate void DetectionFailedHandler(DetectionFailedType type);

    public delegate void DetectionSuccWaitingHandler(DetectionFrame frame);

    public delegate void EachFrameDetectedHandler(long resttime, DetectionFrame frame);

    // 人脸属性 (写入结果 JSON)
    public class FaceAttribute
    {
        public float Quality;
        public float Yaw;
        public float Pitch;
        public float Integrity;
        public float Brightness;
        public float BlurnessMotion;
        public float BlurnessGaussian;
        public int NotVideo;
    }

    public class DetectionFrame
    {
        public DetectionFrame()
        {
            this.Face = new FaceAttribute();
        }

        public Bitmap Image { get; set; }

        public int HasFace { get; set; }

        public FaceAttribute Face { get; set; }

        public Rectangle FacePosition { get; set; }

        // 截取人脸区域, 缩放为 size × size
        public Image GetCroppedFaceImageData(int size, ref Rectangle rect)
        {
            rect = this.FacePosition;
            Bitmap cropped = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(cropped))
            {
                g.DrawImage(this.Image, new Rectangle(0, 0, size, size), this.FacePosition, GraphicsUnit.Pixel);
            }
            return cropped;
        }
    }
}
