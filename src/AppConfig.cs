/*
 * Classes for the JSON config file. AppConfig holds the action sequence, the timeout, the video
 * size and two int flags, plus three groups: state tips, pre-detection hints and quality
 * thresholds. Each group class has a parameterless constructor that leaves every property null or
 * zero. It also has a bool constructor that fills in built-in defaults only when given true.
 */
namespace MgLive_COM
{
    // 配置文件 (MegLiveConfigPath 所指的 JSON)
    public class AppConfig
    {
        /// <summary>
        /// Nothing here ties ActionNum to the length of ActionSet, so a config file can give the
        /// two different counts.
        /// </summary>
        public int ActionNum { get; set; }
        public string[] ActionSet { get; set; }
        public int ActionTimeOut { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        /// <summary>
        /// These flags are ints here, while ControlParam carries IsLiveDetect as a string, so
        /// moving the value between the two needs a conversion.
        /// </summary>
        public int IsLiveDetect { get; set; }
        public int AimlessNotVideo { get; set; }
        /// <summary>
        /// AppConfig has no constructor, so the three groups start as null; code reading a config
        /// must handle a missing group, for example by putting in new StateTipsClass(true) or its
        /// sibling.
        /// </summary>
        public StateTipsClass StateTips { get; set; }
        public HintsClass Hints { get; set; }
        public DetectThresholdsClass DetectThresholds { get; set; }
    }

    // 状态提示
    public class StateTipsClass
    {
        /// <summary>
        /// Leaves all 21 tips null.
        /// </summary>
        public StateTipsClass()
        {
        }

        // isDefault 为 true 时填入默认提示
        public StateTipsClass(bool isDefault)
        {
            // With false the constructor returns at once, giving the same empty object as the
            // parameterless one.
            if (!isDefault)
            {
                return;
            }
            this.StateTipNoDevice = "未找到摄像头";
            this.StateTipGettingDevice = "正在获取摄像头";
            this.StateTipDeviceUnavailable = "摄像头无法使用";
            this.StateTipSuccWaiting = "请稍候";
            this.StateTipAimless = "请您平视前方";
            this.StateTipBlink = "请眨眼";
            this.StateTipMouth = "请张嘴";
            this.StateTipPosPitch = "请点头";
            this.StateTipPosPitchUp = "请抬头";
            this.StateTipPosYaw = "请摇头";
            this.StateTipPosYawLeft = "请向左转头";
            this.StateTipPosYawRight = "请向右转头";
            this.StateTipPrepareForNextAction = "很好，下一步";
            this.StateTipActionBlend = "动作不规范";
            this.StateTipNoVideo = "未检测到真人";
            this.StateTipTimeout = "动作超时";
            this.StateTipDefaultError = "检测失败";
            this.StateTipDetectCorrect = "活体检测成功";
            this.StateTipFaceQualityCorrect = "人脸采集成功";
            this.StateTipFaceQualityError = "人脸采集失败";
            // This is the last assignment; a tip property added to the class also needs a line
            // here, or it stays null in the defaults.
            this.StateTipDefault = "请按提示做动作";
        }

        public string StateTipNoDevice { get; set; }
        public string StateTipGettingDevice { get; set; }
        public string StateTipDeviceUnavailable { get; set; }
        public string StateTipSuccWaiting { get; set; }
        public string StateTipAimless { get; set; }
        public string StateTipBlink { get; set; }
        public string StateTipMouth { get; set; }
        public string StateTipPosPitch { get; set; }
        public string StateTipPosPitchUp { get; set; }
        public string StateTipPosYaw { get; set; }
        public string StateTipPosYawLeft { get; set; }
        public string StateTipPosYawRight { get; set; }
        public string StateTipPrepareForNextAction { get; set; }
        public string StateTipActionBlend { get; set; }
        public string StateTipNoVideo { get; set; }
        public string StateTipTimeout { get; set; }
        public string StateTipDefaultError { get; set; }
        public string StateTipDetectCorrect { get; set; }
        public string StateTipFaceQualityCorrect { get; set; }
        public string StateTipFaceQualityError { get; set; }
        public string StateTipDefault { get; set; }
    }

    // 检测前的质量提示
    public class HintsClass
    {
        public HintsClass()
        {
        }

        // isDefault 为 true 时填入默认提示
        public HintsClass(bool isDefault)
        {
            // Same early return as in StateTipsClass: false leaves all five hints null.
            if (!isDefault)
            {
                return;
            }
            this.HintFace = "请让我看到您的正脸";
            this.HintBrightnessUp = "请调亮现场光线";
            this.HintBrightnessDown = "请调暗现场光线";
            this.HintPosition = "请您靠近一些";
            this.HintBlurnessMotion = "请避免测光或背光";
        }

        public string HintFace { get; set; }
        public string HintBrightnessUp { get; set; }
        public string HintBrightnessDown { get; set; }
        public string HintPosition { get; set; }
        public string HintBlurnessMotion { get; set; }
    }

    // 检测前的质量阈值
    public class DetectThresholdsClass
    {
        public DetectThresholdsClass()
        {
        }

        // isDefault 为 true 时填入默认阈值
        public DetectThresholdsClass(bool isDefault)
        {
            if (!isDefault)
            {
                return;
            }
            // The brightness window is 70 to 190, so a brightness of 60 or 200 lies outside it,
            // while 128 lies inside.
            this.MinQuality = 60;
            this.MaxYaw = 20;
            this.MaxPitch = 20;
            // The f suffix is needed because the properties are float; a bare 0.9 is a double and
            // would not compile in this assignment.
            this.MinIntegrity = 0.9f;
            this.MinBrightness = 70;
            this.MaxBrightness = 190;
            this.MinFaceWidth = 100;
            this.MaxBlurnessMotion = 0.5f;
            this.MaxBlurnessGaussian = 0.5f;
        }

        /// <summary>
        /// Every threshold is a float, even whole-number ones such as MinFaceWidth, so any of them
        /// can take a fractional value from the file.
        /// </summary>
        public float MinQuality { get; set; }
        public float MaxYaw { get; set; }
        public float MaxPitch { get; set; }
        public float MinIntegrity { get; set; }
        public float MinBrightness { get; set; }
        public float MaxBrightness { get; set; }
        public float MinFaceWidth { get; set; }
        public float MaxBlurnessMotion { get; set; }
        public float MaxBlurnessGaussian { get; set; }
    }
}
