/*
 * Holds Init's parameters. Width, Height, the two flags and ImageScalePercent are strings that a
 * reader must parse, while ActionNum is an int and ActionSet a string array.
 */
namespace MgLive_COM
{
    // 网页传入 Init 的参数 (JSON)
    public class ControlParam
    {
        public string Width { get; set; }
        public string Height { get; set; }
        public string CameraDeviceName { get; set; }
        public string MegLiveConfigPath { get; set; }
        public int ActionNum { get; set; }
        public string[] ActionSet { get; set; }
        public string IsLiveDetect { get; set; }
        public string IsDelta { get; set; }
        public string ImageScalePercent { get; set; }
        public string VideoSavePath { get; set; }
    }
}
