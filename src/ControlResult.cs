/*
 * Shape of the result handed back to the page: a return code and message, four image slots and the
 * face attributes from mglive, plus a video path and a quality score. The image slots and
 * attributes are reference types, so any of them may be null.
 */
using mglive;

namespace MgLive_COM
{
    // 交回网页的检测结果 (JSON)
    public class ControlResult
    {
        public int ReturnCode { get; set; }
        public string ReturnMessage { get; set; }
        public ControlResultImage FullSizeImage { get; set; }
        public ControlResultImage CroppedFaceImage { get; set; }
        public ControlResultImage RawFaceImage { get; set; }
        public ControlResultImage ValidFaceRawImage { get; set; }
        public FaceAttribute FaceAttribute { get; set; }
        public string VideoPath { get; set; }
        public float Quality { get; set; }
    }

    // 结果图片: base64 JPEG, 加密校验串, 人脸框 "x,y,w,h"
    public class ControlResultImage
    {
        public string ImageBase64String { get; set; }
        public string DeltaBase64String { get; set; }
        public string FaceRect { get; set; }
    }
}
