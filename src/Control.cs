/*
 * Runs a camera-based liveness check as a COM-visible WinForms user control hosted by a script
 * page or by .NET code. Init deserializes JSON options, records either a script window plus
 * callback name or relies on DetectEndedEvent, sizes the layout, loads AppConfig and picks a
 * camera. Start builds a Detector and starts the video player. VideoPlayer_NewFrame runs on the
 * capture thread: it feeds scaled frames to the detector and can write them to a video file. The
 * detector's events marshal onto the UI thread and move through a pre-check counted by beforecnt,
 * then through the random typelist indexed by current. EndDetect stops capture and sends the
 * serialized result to whichever receiver Init accepted.
 */
using System;
using System.Text;
using System.Threading;
using System.Media;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using AForge.Video.DirectShow;
using AForge.Video.FFMPEG;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Generic;
using mglive;

namespace MgLive_COM
{
    [ComVisible(true)]
    [ProgId("MgLive_COM.Control")]
    [Guid("04D9FBE0-B602-4EB3-B976-72AF26E926DF")]
    [System.Security.SecuritySafeCritical]
    public partial class Control : UserControl, IObjectSafety
    {
        /// <summary>
        /// Creates no child controls. Init builds them on its first call, so Init must run before
        /// Start, RollCamera or any other member that touches the controls.
        /// </summary>
        public Control()
        {
        }

        // 析构
        ~Control()
        {
            // Runs on the finalizer thread. Close stops the player, releases the detector and
            // closes the log and video writer. It swallows every exception, so finalization cannot
            // throw from here.
            Close();
        }

        // 版本信息
        public string GetVersionInfo()
        {
            // Returns a fixed JSON object literal. No field of the control affects it.
            return "{\"version\":\"2.1.11-2018-11-26\",\"expiration\":\"unlimited\"}";
        }

        // 设备信息
        public string GetVideoInputDevices()
        {
            // Re-enumerates the video input devices and replaces the devices field. Init,
            // RollCamera and ChangeDevice also index into that list, so positions can shift if a
            // camera is plugged in or removed between calls.
            devices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            if (devices.Count == 0)
            {
                // Returns the text of an empty JSON array when no camera is present.
                return "[]";
            }
            List<String> vd = new List<String>();
            foreach (FilterInfo v in devices)
            {
                vd.Add(v.Name);
            }
            // Serializes the friendly names in enumeration order, for example ["Cam A","Cam B"].
            // Position n in this array matches index n in devices.
            return JsonConvert.SerializeObject(vd);
        }

        /// <summary>
        /// Index into typelist of the action now requested. Start resets it to 0 and ActionCorrect
        /// increments it; reaching appconfig.ActionNum completes the session.
        /// </summary>
        private int current;
        /// <summary>
        /// Number of consecutive frames that passed the pre-check. Any failing frame resets it to
        /// 0. Above 5 the pre-check is over, and the count also gates video recording and
        /// ActionSuccWaiting.
        /// </summary>
        private int beforecnt;
        /// <summary>
        /// A new Detector is created on every Start. Close and EndDetect release it.
        /// </summary>
        private Detector detector;
        private FilterInfoCollection devices;
        /// <summary>
        /// Stays null until Init first deserializes options. Init uses that null to decide whether
        /// the child controls still need building.
        /// </summary>
        private ControlParam param;
        /// <summary>
        /// Collects the return code, message, images and video path. Init recreates it, the event
        /// handlers fill it, and EndDetect serializes it.
        /// </summary>
        private ControlResult result;
        /// <summary>
        /// Filled by SetAppConfig from the config file, or from built-in defaults when loading or
        /// validation throws.
        /// </summary>
        private AppConfig appconfig;
        /// <summary>
        /// Static, so every instance in the process shares the last script window passed to Init.
        /// EndDetect calls execScript on it.
        /// </summary>
        private static mshtml.IHTMLWindow2 htmlwin;
        /// <summary>
        /// Static like htmlwin. When empty, EndDetect reports nothing through script.
        /// </summary>
        private static string callbackname = "";
        /// <summary>
        /// Guards the beforecnt update in ActionEachDetected.
        /// </summary>
        private object cntlock = new object();
        /// <summary>
        /// Static folder of this assembly, ending in a backslash, or empty when GetDllPath fails.
        /// The log, videos and WaterMark paths are all built on it.
        /// </summary>
        private static string install_path = "";
        /// <summary>
        /// Opened lazily by Log in append mode and closed by Close. Every access holds loglock.
        /// </summary>
        private StreamWriter log;
        private object loglock = new object();

        /// <summary>
        /// Created lazily by the first frame when a save path is set. It is closed and nulled by
        /// Close, by EndDetect, or after a recording error.
        /// </summary>
        public VideoFileWriter vmaker;
        /// <summary>
        /// Native handle for the encryption calls in AddResultFrame. It is created on demand and
        /// released after each use, so it is zero between calls.
        /// </summary>
        public IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// Becomes true only after vmaker.Open succeeds. Writing and closing both check it.
        /// </summary>
        private bool isVmakerAvailable = false;
        /// <summary>
        /// Cleared by Start before the player starts and set by Source_VideoSourceError. Start
        /// reads it after its 500 ms wait.
        /// </summary>
        private bool isVideoSourceError = false;
        /// <summary>
        /// If this is set before Init, Init skips the script-window check and EndDetect passes the
        /// result JSON to this delegate instead of calling script.
        /// </summary>
        public DetectEndedHandler DetectEndedEvent;
        /// <summary>
        /// Set under playlock by HintBefore while a hint sound plays, so hints on later frames do
        /// not start another sound.
        /// </summary>
        private bool playing;
        /// <summary>
        /// The random action sequence built by SetAppConfig. current indexes into it.
        /// </summary>
        private List<DetectionType> typelist = new List<DetectionType>();
        /// <summary>
        /// A single player shared by all sounds. PlaySound stops whatever is playing before loading
        /// the next stream.
        /// </summary>
        private SoundPlayer voice = new SoundPlayer();
        /// <summary>
        /// Starts at -1 so the first RollCamera without an earlier ChangeDevice lands on index 0.
        /// ChangeDevice overwrites it with the chosen index.
        /// </summary>
        private int current_selected_camera = -1;
        /// <summary>
        /// When false, the session ends once the pre-check passes, using the detector's first valid
        /// frame, and no action is requested.
        /// </summary>
        private bool isLiveDetect = true;
        /// <summary>
        /// When true, AddResultFrame embeds rectangle text into the JPEGs and adds encrypted
        /// summaries to the result.
        /// </summary>
        private bool isDelta = true;
        /// <summary>
        /// Start returns -3 while this is false.
        /// </summary>
        public bool isOnlineAuthSuccess = true;
        /// <summary>
        /// Prefix of the text AddResultFrame embeds into each JPEG, followed by a space and the
        /// face rectangle.
        /// </summary>
        public string gstrVersionNo = "";

        // IHTMLWindow2.execScript
        // http://msdn.microsoft.com/en-us/library/aa741501.aspx

        // IObjectSafety
        #region

        private const string _IID_IDispatch = "{00020400-0000-0000-C000-000000000046}";
        private const string _IID_IDispatchEx = "{A6EF9860-C720-11D0-9337-00A0C90DCAA9}";
        /// <summary>
        /// The three persistence ids form the initialization group, and the two dispatch ids above
        /// form the scripting group. They are written in the uppercase braced form that
        /// riid.ToString("B").ToUpperInvariant() produces, so the switch statements can compare
        /// them directly.
        /// </summary>
        private const string _IID_IPersistStorage = "{0000010A-0000-0000-C000-000000000046}";
        private const string _IID_IPersistStream = "{00000109-0000-0000-C000-000000000046}";
        private const string _IID_IPersistPropertyBag = "{37D84F60-42CB-11CE-8135-00AA004BB851}";

        /// <summary>
        /// Option bits. GetInterfaceSafetyOptions reports both as supported, and the Set method
        /// compares the masked request against exactly one of them.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;
        /// <summary>
        /// HRESULT values returned by the two IObjectSafety methods.
        /// </summary>
        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>
        /// Both methods read these flags. While each is true, the scripting group enables the
        /// caller bit and the initialization group enables the data bit.
        /// </summary>
        private bool _fSafeForScripting = true;
        private bool _fSafeForInitializing = true;

        #endregion

        // 发生异常者, 记录发生异常的行号, 方便定位
        public static string GetLineNum()
        {
            // Frame 1 is the method that called GetLineNum. Without symbol files,
            // GetFileLineNumber yields 0, so the result is "0".
            return new StackTrace(true).GetFrame(1).GetFileLineNumber().ToString();
        }

        /// <summary>
        /// Maps config action names to detector types. SetAppConfig looks up each ActionSet entry
        /// with the indexer, so an unknown name throws KeyNotFoundException and sends SetAppConfig
        /// into its default-config branch.
        /// </summary>
        private Dictionary<string, DetectionType> action_dict = new Dictionary<string, DetectionType>
                                {
                                  { "mouth", DetectionType.MOUTH },
                                  { "blink", DetectionType.BLINK },
                                  { "pitch", DetectionType.POS_PITCH },
                                  { "pitch_up", DetectionType.POS_PITCH_UP },
                                  { "pitch_down", DetectionType.POS_PITCH_DOWN },
                                  { "yaw", DetectionType.POS_YAW },
                                  { "left", DetectionType.POS_YAW_LEFT },
                                  { "right", DetectionType.POS_YAW_RIGHT },
                                };


        // 初始化设置
        public int Init(string json, Object win, string func)
        {


            // Stops any previous session before reconfiguring. On the first call the child
            // controls do not exist yet, so Close throws inside its own try and the exception is
            // discarded.
            this.Close();
            // Configures log4net from the XML configuration and writes one info entry. This is
            // separate from the control's own text log written by Log.
            log4net.Config.XmlConfigurator.Configure();
            log4net.ILog log = log4net.LogManager.GetLogger("logger.file.debug");
            log.Info("file.debug", new Exception("log4net"));

            // 初始化 供Jsapi使用
            if (param == null)
            {
                // Runs only while param is still null, so later Init calls reuse the existing
                // controls and install path.
                this.InitializeComponent();
                this.ThemeSetting();
                install_path = GetDllPath();
                // A failure to create the videos folder is ignored here. Opening the recording
                // later then fails, and VideoPlayer_NewFrame logs it and disables recording.
                if (!System.IO.Directory.Exists(install_path + "videos\\"))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(install_path + "videos\\");
                    }
                    catch
                    {

                    }
                }
            }

            try
            {
                // A JSON parse error jumps to the outer catch and returns -4.
                param = JsonConvert.DeserializeObject<ControlParam>(json);
                // A host-supplied DetectEndedEvent takes precedence. Without one, a script window
                // and a non-empty function name are both required.
                if (this.DetectEndedEvent == null)
                {
                    htmlwin = (win as mshtml.IHTMLWindow2);
                    if (htmlwin == null || string.IsNullOrEmpty(func))
                    {
                        return -1; // 传入窗口参数有误
                    }
                    callbackname = func;
                }
                
                int width = 0;
                int height = 0;
                // Any Width value that Convert.ToInt32 rejects falls back to DefaultOptions.Width,
                // and the same applies to Height below.
                try
                {
                    width = Convert.ToInt32(param.Width);
                }
                catch
                {
                    width = DefaultOptions.Width;
                }

                try
                {
                    height = Convert.ToInt32(param.Height);
                }
                catch
                {
                    height = DefaultOptions.Height;
                }

                // When both ratios are equal the layout scales uniformly. Otherwise the video
                // height comes from the space left under a 150 px header, split over a 450 px
                // base. For example, height 750 gives (750-150)/450 = 1.333, so the video becomes
                // 600 px tall.
                double wscale_now = (double)width / DefaultOptions.Width;
                double hscale_now = (double)height / DefaultOptions.Height;
                double final_scale = wscale_now == hscale_now ? hscale_now : (height - 150) / 450.0;

                this.SuspendLayout();

                this.Size = new Size(width, height);
                // Video width is the default width times wscale_now, which is the requested width
                // up to int truncation.
                this.VideoPlayer.Size = new Size((int)(DefaultOptions.Width * wscale_now), (int)(450 * final_scale));
                // Placing UiPanel inside the player at 0,0 with the player's size makes the
                // background overlay cover the whole video area.
                this.UiPanel.Parent = this.VideoPlayer;
                this.UiPanel.Location = new Point(0, 0);
                this.UiPanel.Size = new Size(this.VideoPlayer.Size.Width, this.VideoPlayer.Size.Height);

                this.ActionPicture.SizeMode = PictureBoxSizeMode.StretchImage;
                this.ProgressDetect.Value = 0;

                // The 150 px header offset and the icon position scale by the width ratio only,
                // while the label heights below use the height ratio.
                this.VideoPlayer.Location = new Point(0, (int)(150 * wscale_now));
                this.ActionPicture.Location = new Point((int)(50 * wscale_now), (int)(15 * wscale_now));
                this.ActionPicture.Size = new Size((int)(115 * wscale_now), (int)(115 * wscale_now));
                this.LabelState.Location = new Point((int)(203 * wscale_now), (int)(30 * wscale_now));
                this.LabelRestTime.Visible = false;
                this.LabelRestTime.Size = new Size((int)(75 * wscale_now), (int)(20 * hscale_now));
                this.LabelRestTime.Font = new Font("微软雅黑", (float)(16 * wscale_now), GraphicsUnit.Pixel);
                this.LabelRestTime.Location = new Point((int)(200 * wscale_now), (int)(85 * hscale_now));
                this.LabelState.Size = new Size((int)(546 * wscale_now), (int)(50 * hscale_now));
                this.LabelState.Font = new Font("微软雅黑", (float)(24 * wscale_now), GraphicsUnit.Pixel);
                this.LabelState.TextAlign = ContentAlignment.MiddleCenter;
                this.ProgressDetect.Size = new Size((int)(468 * wscale_now), (int)(20 * hscale_now));
                this.ProgressDetect.Location = new Point((int)(280 * wscale_now), (int)(85 * hscale_now));

                // Layout is suspended while all sizes change and applied once here.
                this.ResumeLayout(false);
                this.PerformLayout();

                // Must run before the StateTips lookups below. On any exception SetAppConfig falls
                // back to defaults instead of leaving appconfig unset.
                this.SetAppConfig();
                this.LabelState.Text = appconfig.StateTips.StateTipGettingDevice;

                // Enumerates the cameras again because ChangeDevice and Start depend on devices
                // being current.
                devices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
                if (devices.Count == 0)
                {
                    LabelState.Text = appconfig.StateTips.StateTipNoDevice;
                    return -2; // 未找到摄像头
                }
                this.LabelState.Text = appconfig.StateTips.StateTipSuccWaiting;
                // Only assigns the player's video source. Nothing starts capturing until Start or
                // RollCamera runs.
                this.ChangeDevice(param.CameraDeviceName);
                // Creates every sub-object up front, because AddResultFrame assigns their
                // properties and appends to ValidFaceRawImage's string without null checks.
                result = new ControlResult();
                result.FullSizeImage = new ControlResultImage();
                result.CroppedFaceImage = new ControlResultImage();
                result.RawFaceImage = new ControlResultImage();
                result.ValidFaceRawImage = new ControlResultImage();
                result.FaceAttribute = new FaceAttribute();
                result.VideoPath = "";
            }
            catch (Exception ex)
            {
                Log("Init", "TIP", ex.Message);
                // Covers every failure in the block, including bad JSON, layout and device
                // enumeration.
                return -4; // 摄像头初始化出现异常
            }

            return 0; // 初始化正常
        }

        // 轮换摄像头
        public int RollCamera()
        {
            // Stops the running session first, because a new capture device replaces the video
            // source.
            this.Close();
            // Cycles through cameras, wrapping around. With 3 devices and selection 2, the next
            // index is (2+1)%3 = 0.
            current_selected_camera++;
            current_selected_camera %= devices.Count;

            VideoCaptureDevice cam = new VideoCaptureDevice(devices[current_selected_camera].MonikerString);
            // Returns -1 with capture already stopped by Close, so the control shows no video
            // until another camera or Start succeeds.
            if (cam.VideoCapabilities.Length == 0)
            {
                return -1;
            }

            // Keeps the last capability whose size equals the configured one, and falls back to
            // index 0 otherwise. With capabilities 1280x720, 640x360 and a 640x360 config, index 1
            // is chosen.
            int i = 0;
            for (int j = 0; j < cam.VideoCapabilities.Length; j++)
            {
                Size size = cam.VideoCapabilities[j].FrameSize;
                Log("VideoDeviceSolution", "Debug", "Height:" + size.Height.ToString() + " Width:" + size.Width.ToString());
                if (size.Height == appconfig.VideoHeight && size.Width == appconfig.VideoWidth)
                {
                    i= j;
                }
            }
            Log("select resolution", "index", i.ToString());
            cam.VideoResolution = cam.VideoCapabilities[i];
            Log("resolution", "Size", "Width:" + cam.VideoResolution.FrameSize.Width + " Height:" + cam.VideoResolution.FrameSize.Height);
            // Lets Start notice a device error during its startup wait.
            cam.VideoSourceError += this.Source_VideoSourceError;
            this.VideoPlayer.VideoSource = cam;
            // Start's return code is not passed back. The caller receives the new camera index.
            this.Start();
            return current_selected_camera;
        }

        // 界面美化
        private void ThemeSetting()
        {
        }

        // 十六进制字符串转颜色
        private Color Hex2Color(int a, int r, int g, int b)
        {
            // The casts keep only the low 8 bits of each int, so 300 becomes 44 rather than
            // throwing.
            return Color.FromArgb((byte)a, (byte)r, (byte)g, (byte)b);
        }

        private void SetAppConfig()
        {

            try
            {
                // A name without any slash is resolved against the install folder; "cfg.json"
                // becomes install_path + "cfg.json". A null path throws and leads to the default
                // config.
                string path = param.MegLiveConfigPath;
                if (!path.Contains("\\") && !path.Contains("/"))
                {
                    path = install_path + param.MegLiveConfigPath;
                }
                StreamReader FileReader = new StreamReader(path);
                string configstring = FileReader.ReadToEnd();
                FileReader.Close();

                // A missing file or bad JSON throws here and reaches the fallback branch.
                appconfig = JsonConvert.DeserializeObject<AppConfig>(configstring);

                try
                {
                    // Page options override the file's action count and set only when both are
                    // present and non-empty.
                    if (param.ActionNum > 0 && param.ActionSet != null && param.ActionSet.Length != 0)
                    {
                        appconfig.ActionNum = param.ActionNum;
                        appconfig.ActionSet = param.ActionSet;
                    }
                }
                catch (Exception ex)
                {
                    this.Log("SetAppConfigByParam", "TIP", ex.Message);
                }

                // These fixed assignments replace ActionNum, IsLiveDetect and ActionSet from both
                // sources. One action is then drawn from this seven-name list.
                appconfig.ActionNum = 1;
                appconfig.IsLiveDetect = 1;
                appconfig.ActionSet = new string[] { "blink", "pitch", "pitch_up", "pitch_down", "yaw", "left", "right" };

                // Each name goes through action_dict, so an unrecognised name aborts the whole
                // load.
                List<DetectionType> actionnumlist = new List<DetectionType>();
                foreach (string str in appconfig.ActionSet)
                {
                    actionnumlist.Add(action_dict[str]);
                }
                // Each throw in this validation sequence lands in the catch below, which replaces
                // the entire config with defaults.
                if (actionnumlist.Count == 0)
                {
                    throw new Exception("随机动作集合为空");
                }
                if (appconfig.ActionNum <= 0)
                {
                    throw new Exception("动作个数应当>0");
                }
                if (appconfig.ActionTimeOut <= 0)
                {
                    throw new Exception("超时时间应当>0");
                }
                // Allowed frame sizes are 100 to 1280 wide and 100 to 720 high. For example,
                // 1920x1080 is rejected and all defaults are used.
                if (appconfig.VideoWidth < 100 || appconfig.VideoHeight < 100
                      || appconfig.VideoWidth > 1280 || appconfig.VideoHeight > 720)
                {
                    throw new Exception("视频帧宽高过大或过小");
                }
                // Any value other than 0 or 1 is treated as 1.
                if (appconfig.IsLiveDetect != 0 && appconfig.IsLiveDetect != 1)
                {
                    appconfig.IsLiveDetect = 1;
                }
                this.isLiveDetect = appconfig.IsLiveDetect != 0;

                // A page value overrides the file. Any non-empty string except "0", including
                // "false", turns live detection on.
                if (!string.IsNullOrEmpty(param.IsLiveDetect))
                {
                    try
                    {
                        this.isLiveDetect = param.IsLiveDetect != "0";
                    }
                    catch
                    {
                    
                    }
                }
                // Delta output is on only when the page passes a non-empty value other than "0".
                // An absent or empty value turns it off.
                if (!string.IsNullOrEmpty(param.IsDelta))
                {
                    try
                    {
                        this.isDelta = param.IsDelta != "0";
                    }
                    catch
                    {
                    
                    }
                }
                else
                {
                    this.isDelta = false;
                }

                // Builds the action sequence so that no action equals either of the two before it.
                // For example, after [BLINK, YAW] the third draw cannot be BLINK or YAW. An
                // ActionNum above 2 therefore needs at least three distinct actions in the set, or
                // the draw loop cannot finish.
                this.typelist.Clear();
                Random rand = new System.Random();
                for (int i = 0; i < appconfig.ActionNum; i++)
                {
                    DetectionType r = DetectionType.NOFACE;
                    while (true)
                    {
                        r = actionnumlist[rand.Next(0, actionnumlist.Count)];
                        if (i > 0 && r == typelist[typelist.Count - 1])
                        {
                            continue;
                        }
                        if (i > 1 && r == typelist[typelist.Count - 2])
                        {
                            continue;
                        }
                        break;
                    }
                    this.typelist.Add(r);
                }
            }
            catch (Exception ex)
            {
                // The fallback builds a complete config from the default-constructed tip, hint and
                // threshold objects: 3 actions, timeout 10000 and 640x360 video. isLiveDetect and
                // isDelta keep the values they already had.
                appconfig = new AppConfig();
                appconfig.StateTips = new StateTipsClass(true);
                appconfig.Hints = new HintsClass(true);
                appconfig.DetectThresholds = new DetectThresholdsClass(true);
                appconfig.ActionNum = 3;
                appconfig.ActionTimeOut = 10000;
                appconfig.VideoWidth = 640;
                appconfig.VideoHeight = 360;
                appconfig.AimlessNotVideo = 1;
                this.typelist.Clear();
                Random rand = new System.Random();
                for (int i = 0; i < appconfig.ActionNum; i++)
                {
                    DetectionType r = DetectionType.NOFACE;
                    while (true)
                    {
                        // Draws enum values whose integers lie from BLINK through POS_PITCH_UP.
                        // Random.Next excludes its upper bound, hence the +1. The same no-repeat
                        // rule applies as above.
                        r = (DetectionType)rand.Next((int)DetectionType.BLINK, (int)DetectionType.POS_PITCH_UP + 1);
                        if (i > 0 && r == typelist[typelist.Count - 1])
                        {
                            continue;
                        }
                        if (i > 1 && r == typelist[typelist.Count - 2])
                        {
                            continue;
                        }
                        break;
                    }
                    this.typelist.Add(r);
                }

                // Logs the exception that caused the fallback only after the defaults are in
                // place.
                this.Log("SetAppConfig", "TIP", ex.Message);

            }
        }

        // 开启
        public int Start()
        {
            if (devices.Count == 0)
            {
                return -1; // 未找到摄像头
            }
            // Refuses to start before touching the detector or the player.
            if (!isOnlineAuthSuccess)
                return -3;
            // Cleared before the player starts, so only an error from this run can fail the check
            // after the wait.
            isVideoSourceError = false;
            try
            {
                this.LabelState.Text = appconfig.StateTips.StateTipSuccWaiting;
                this.VideoPlayer.BackgroundImage = null;
                // Each Start uses a fresh detector. MinFaceSize is 100 and the per-step time limit
                // comes from ActionTimeOut, written back through the Config property.
                this.detector = new Detector();
                var config = detector.Config;
                config.MinFaceSize = 100;
                config.StepTimeLimit = appconfig.ActionTimeOut;
                detector.Config = config;
                // These handlers are invoked off the UI thread, which is why each one checks
                // InvokeRequired and re-enters through MyInvoke.
                detector.OnDetectionSuccess += this.ActionCorrect;
                detector.OnDetectionFailed += this.ActionWrong;
                detector.OnDetectionSuccWaiting += this.ActionSuccWaiting;
                detector.OnEachFrameDetected += this.ActionEachDetected;
                // With NOFACE, VideoPlayer_NewFrame skips detection until the background step
                // below switches to AIMLESS after the prompt finishes.
                detector.ActionType = DetectionType.NOFACE;

                // Both counters restart for this session. result is only recreated by Init.
                current = 0;
                beforecnt = 0;

                this.VideoPlayer.Start();
                // Restores the font and colour that EndDetect shrinks and hides.
                this.VideoPlayer.Font = new Font("微软雅黑", 12, GraphicsUnit.Pixel);
                this.VideoPlayer.ForeColor = System.Drawing.SystemColors.ControlText;
                // Blocks the calling thread for 500 ms, giving an immediate device failure time to
                // set isVideoSourceError before the check.
                Thread.Sleep(500);
                if (isVideoSourceError)
                {
                    return -2; // 摄像头无法使用
                }
                // Runs on a separate thread. PlaySound with sync true blocks that thread until the
                // prompt ends, and only then does detection switch to AIMLESS.
                Async(() =>
                {
                    this.PlaySound(Properties.Resources.请您平视前方, true);
                    this.detector.ActionType = DetectionType.AIMLESS;
                });
                Log("Start", "INFO", "开始活体检测");
                return 0;
            }
            catch (Exception ex)
            {
                Log("Start", "TIP", "开始活体检测发生异常:" + ex.ToString());
                return -4;// 加载过程发生异常
            }

        }

        // 关闭
        public void Close()
        {
            try
            {
                // Waits until the capture thread has stopped, so no frame handler touches the
                // detector or writer while they are released below.
                this.VideoPlayer.SignalToStop();
                this.VideoPlayer.WaitForStop();

                if (this.detector != null)
                {
                    detector.Release();
                }
                lock (loglock)
                {
                    if (log != null)
                    {
                        log.Close();
                        log = null;
                    }
                }
                try
                {
                    // Closes the writer only if it was opened. The 100 ms pause comes before
                    // Close. A null param throws here and is logged by the inner catch.
                    if (vmaker != null && param.VideoSavePath != "" && this.isVmakerAvailable)
                    {
                        Thread.Sleep(100);
                        vmaker.Close();
                        vmaker = null;
                    }
                }
                catch (Exception ex)
                {
                    Log("Vmaker Save", "TIP", "视频保存和退出e2:" + ex.ToString());
                }
            }
            catch
            {
            }
        }

        // 视频输出
        public void VideoPlayer_NewFrame(object sender, ref Bitmap image)
        {
            // Called on the capture thread for every frame. ImageScalePercent sets the size the
            // detector sees; for example, 50 turns a 1280x720 frame into 640x360.
            try
            {
                double scale = Convert.ToDouble(param.ImageScalePercent) / 100.0;
                int newwidth = Convert.ToInt32(image.Width * scale);
                int newheight = Convert.ToInt32(image.Height * scale);

                // The scaled copy goes to Detect and is not disposed here. It is disposed only
                // when detection is idle in the NOFACE state.
                Bitmap smallimage = new Bitmap(image, newwidth, newheight);

                if (this.detector.ActionType != DetectionType.NOFACE)
                {
                    this.detector.Detect(smallimage);
                }
                else
                {
                    smallimage.Dispose();
                }
                // The flip happens after detection, so the detector gets an unmirrored copy while
                // the displayed and recorded frames are mirrored. An exception earlier in the
                // block skips the flip for that frame.
                image.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }
            catch
            {
            }

            try
            {
                // An empty path turns recording off. The catch below also sets this after any
                // recording failure.
                if (param.VideoSavePath == "")
                {
                    return;
                }
                // The file is opened once, at the size of the first frame seen, at 25 fps with
                // MPEG4. Later frames must keep that size.
                if (vmaker == null)
                {
                    isVmakerAvailable = false;
                    vmaker = new VideoFileWriter();
                    // A path containing a separator is used as given only if its full form lies
                    // inside install_path\videos. Otherwise the throw reaches the catch below and
                    // recording stops for the session.
                    if (param.VideoSavePath.Contains("\\") || param.VideoSavePath.Contains("/"))
                    {
                        // 路径来自网页: 只保存在 videos 文件夹内
                        if (!Path.GetFullPath(param.VideoSavePath).StartsWith(Path.GetFullPath(Control.install_path + "videos\\"), StringComparison.OrdinalIgnoreCase))
                        {
                            throw new UnauthorizedAccessException(param.VideoSavePath);
                        }
                        vmaker.Open(param.VideoSavePath, image.Width, image.Height, 25, VideoCodec.MPEG4);
                        result.VideoPath = param.VideoSavePath;
                        isVmakerAvailable = true;
                    }
                    else
                    {
                        vmaker.Open(Control.install_path + "videos\\" + param.VideoSavePath, image.Width, image.Height, 25, VideoCodec.MPEG4);
                        // Doubles each backslash in the stored path; C:\app\videos\a.mp4 becomes
                        // C:\\app\\videos\\a.mp4.
                        result.VideoPath = (Control.install_path + "videos\\" + param.VideoSavePath).Replace("\\", "\\\\");

                        isVmakerAvailable = true;
                    }
                }

                // Frames are written only after the pre-check has passed, so the recording starts
                // once the face is positioned.
                if (vmaker != null && isVmakerAvailable && this.beforecnt > 5)
                {
                    Bitmap img = new Bitmap(image);
                    // 这里的image需要new一个 否则视频将出现鬼影
                    vmaker.WriteVideoFrame(img);
                    // The copy is disposed right after it is written. The original image still
                    // belongs to the player.
                    img.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Dropping the writer and clearing the path makes later frames return at the
                // empty-path check instead of retrying the open on every frame.
                Log("NewFrame", "TIP", "vmaker 未初始化, 视频无法录制e:" + ex.ToString());
                vmaker = null;
                param.VideoSavePath = "";
            }
        }

        // 异步执行
        private void Async(ThreadStart ts)
        {
            // Each call creates a new foreground thread, which keeps the process alive until it
            // finishes. Only a failure to start the thread is logged here; exceptions inside ts
            // are not caught.
            try
            {
                new Thread(ts).Start();
            }
            catch (Exception e)
            {
                Log("Async", "TIP", e.Message);
            }
        }

        // 跨线程函数调用
        private object MyInvoke(Delegate myDelegate, object[] objs)
        {
            try
            {
                // Blocks the capture thread until the UI thread has run the delegate. On failure a
                // plain object is returned instead of the delegate's result.
                return this.Invoke(myDelegate, objs);
            }
            catch (Exception e)
            {
                Log("MyInvoke", "TIP", myDelegate.ToString() + ": " + e.Message);
                return new object();
            }
        }

        // 动作开始事件
        private void ActionSuccWaiting(DetectionFrame frame)
        {
            // Ignored during the pre-check and while the detector waits in AIMLESS, so prompts
            // only appear once an action is active.
            if (beforecnt <= 5)
            {
                return;
            }
            if (this.detector.ActionType == DetectionType.AIMLESS)
            {
                return;
            }
            if (this.LabelState.InvokeRequired)
            {
                DetectionSuccWaitingHandler di = new DetectionSuccWaitingHandler(this.ActionSuccWaiting);
                this.MyInvoke(di, new object[] { frame });
                return;
            }
            // Shows the text and plays the sound for typelist[current].
            this.HintAction(current);
        }

        // 动作正确事件
        private DetectionType ActionCorrect(DetectionFrame frame)
        {
            // Successes reported during the AIMLESS pause between actions are ignored.
            if (this.detector.ActionType == DetectionType.AIMLESS)
            {
                return DetectionType.AIMLESS;
            }
            if (this.LabelState.InvokeRequired)
            {
                DetectionSuccessHandler di = new DetectionSuccessHandler(this.ActionCorrect);
                // The UI-thread call's return value is cast back and passed to the detector.
                return (DetectionType)this.MyInvoke(di, new object[] { frame });
            }
            // For example, with ActionNum 3, the third accepted action makes current 3 and
            // completes the session, returning NOFACE.
            current++;
            if (current == this.appconfig.ActionNum)
            {
                this.Complete();
                return DetectionType.NOFACE;
            }
            LabelState.Text = appconfig.StateTips.StateTipPrepareForNextAction;
            // The next action is armed only after a 1 s pause and three prompts played one after
            // another. The lambda reads current at that moment, which is the value incremented
            // above.
            Async(() =>
            {
                try
                {
                    Thread.Sleep(1000);
                    this.PlaySound(Properties.Resources.很好, true);
                    this.PlaySound(Properties.Resources.请您平视前方, true);
                    this.PlaySound(Properties.Resources.下一步, true);
                    this.detector.ResetAction();
                    this.detector.ActionType = this.typelist[current];
                }
                catch (Exception e)
                {
                    Log("ActionCorrect - Async", "TIP", "ActionCorrect 事件结束" + e.Message);
                }
            });
            return DetectionType.AIMLESS;
        }

        // 动作错误事件
        void ActionWrong(DetectionFailedType type)
        {

            // Logs with fixed text. Detector callbacks arrive off the UI thread, but
            // ActionEachDetected calls this directly on the UI thread.
            Log("ActionWrong", "setp into", "799");

            if (LabelState.InvokeRequired)
            {
                DetectionFailedHandler di = new DetectionFailedHandler(this.ActionWrong);
                this.MyInvoke(di, new object[] { type });
                return;
            }

            // Failure types map to codes: ACTION_BLEND gives -3, WRONG_ACTION gives -1 and resets
            // the detector, TIMEOUT gives -2, and anything else gives -10. Each code comes with
            // its configured message.
            switch (type)
            {
                case DetectionFailedType.ACTION_BLEND:
                    result.ReturnCode = -3;
                    result.ReturnMessage = appconfig.StateTips.StateTipActionBlend;
                    break;
                case DetectionFailedType.WRONG_ACTION:
                    Log("ActionWrong", "动作不连续", "796");
                    this.detector.ResetAction();
                    result.ReturnCode = -1;
                    if (appconfig.AimlessNotVideo == 1)
                    {
                        Log("ActionWrong", "aimlessnovideo,modify", "805");
                        result.ReturnCode = -1;
                    }
                    result.ReturnMessage = appconfig.StateTips.StateTipNoVideo;
                    break;
                case DetectionFailedType.TIMEOUT:
                    result.ReturnCode = -2;
                    result.ReturnMessage = appconfig.StateTips.StateTipTimeout;
                    break;
                default:
                    result.ReturnCode = -10;
                    result.ReturnMessage = appconfig.StateTips.StateTipDefaultError;
                    break;
            }
            Log("ActionWrong", "setp into", "834");
            this.LabelState.Text = this.result.ReturnMessage;
            // When AimlessNotVideo is 1, a WRONG_ACTION failure shows its message and leaves
            // detection running. Any other failure type, or any failure when the flag is not 1,
            // ends the session through EndDetect(false) with the code set above.
            if (appconfig.AimlessNotVideo == 1)
            {
                Log("ActionWrong", "aimlessnotvideo:" + appconfig.AimlessNotVideo.ToString(), "843");
                if (type == DetectionFailedType.WRONG_ACTION)
                {
                    Log("ActionWrong", "AimlessNotVideo:" + appconfig.AimlessNotVideo.ToString(), "failtype:" + type.ToString() + " 842");


                    if (result.ReturnCode == -2)
                    {
                        Log("ActionWrong", "action timeout error", "843");
                        if (ProgressDetect.Value <= 1)
                        {
                            Log("ActionWrong", "action timeout error", "859");
                            EndDetect(false);
                        }
                    }
                    else
                    {
                        Log("ActionWrong", "action timeout error", "865");
                    }
                }
                else
                {
                    Log("ActionWrong", "action timeout error", "863");
                    EndDetect(false);
                }


            }
            else
            {
                Log("ActionWrong", "action timeout error", "872");
                EndDetect(false);
            }
            
        }

        /// <summary>
        /// Serialises the test-and-set on playing across the short-lived sound threads.
        /// </summary>
        private object playlock = new object();
        private void HintBefore(string hint, Stream wav)
        {
            // Repeating the same hint on consecutive frames neither redraws the label nor replays
            // the sound. A hint that arrives while another sound plays only changes the text; its
            // sound is dropped, not queued.
            if (this.LabelState.Text != hint)
            {
                this.LabelState.Text = hint;
                this.Async(() =>
                {
                    bool bnow = false;
                    lock (playlock)
                    {
                        if (!playing)
                        {
                            playing = true;
                            bnow = false;
                        }
                        else
                        {
                            bnow = true;
                        }
                    }
                    if(!bnow){
                        this.PlaySound(wav, true);
                        // Cleared after the synchronous playback returns, outside the lock.
                        playing = false;
                    }
                });
            }
        }

        // 每帧动作粗检
        private void ActionEachDetected(long resttime, DetectionFrame frame)
        {
            // Marshals each frame report onto the UI thread before touching controls or counters.
            if (this.ProgressDetect.InvokeRequired)
            {
                EachFrameDetectedHandler di = new EachFrameDetectedHandler(this.ActionEachDetected);
                this.MyInvoke(di, new object[] { resttime, frame });
                return;
            }
            try
            {

                // In the pre-check, the checks run in order and the first match wins. A quality
                // above MinQuality passes immediately, before the pose, integrity, brightness,
                // size and blur checks are reached.
                if (beforecnt <= 5)
                {
                    bool beforeflag = false;
                    if (frame.HasFace == 0)
                    {
                        //没有检测到人脸
                        HintBefore(appconfig.Hints.HintFace, Properties.Resources.请让我看到您的正脸);
                    }
                    else if (frame.Face.Quality > appconfig.DetectThresholds.MinQuality)
                    {
                        this.LabelState.Text = appconfig.StateTips.StateTipSuccWaiting;
                        beforeflag = true;
                    }
                    else if (Math.Abs(frame.Face.Yaw) > appconfig.DetectThresholds.MaxYaw
                      || Math.Abs(frame.Face.Pitch) > appconfig.DetectThresholds.MaxPitch)
                    {
                        //人脸姿态
                        HintBefore(appconfig.Hints.HintFace, Properties.Resources.请让我看到您的正脸);
                    }
                    else if (frame.Face.Integrity < appconfig.DetectThresholds.MinIntegrity)
                    {
                        //完整度
                        HintBefore(appconfig.Hints.HintFace, Properties.Resources.请让我看到您的正脸);
                    }
                    else if (frame.Face.Brightness < appconfig.DetectThresholds.MinBrightness)
                    {
                        //亮度
                        HintBefore(appconfig.Hints.HintBrightnessUp, Properties.Resources.请调亮现场光线);
                    }
                    else if (frame.Face.Brightness > appconfig.DetectThresholds.MaxBrightness)
                    {
                        HintBefore(appconfig.Hints.HintBrightnessDown, Properties.Resources.请调暗现场光线);
                    }
                    else if (frame.FacePosition.Width < appconfig.DetectThresholds.MinFaceWidth)
                    {
                        HintBefore(appconfig.Hints.HintPosition, Properties.Resources.请您靠近一些);
                    }
                    else if (frame.Face.BlurnessMotion > appconfig.DetectThresholds.MaxBlurnessMotion
                        || frame.Face.BlurnessGaussian > appconfig.DetectThresholds.MaxBlurnessGaussian)
                    {
                        HintBefore(appconfig.Hints.HintBlurnessMotion, Properties.Resources.请避免测光或背光);
                    }
                    else
                    {
                        this.LabelState.Text = appconfig.StateTips.StateTipSuccWaiting;
                        beforeflag = true;
                    }
                    // Counts consecutive good frames. For example, six good frames in a row bring
                    // beforecnt to 6 and end the pre-check, while one bad frame in between resets
                    // it to 0.
                    lock (cntlock)
                    {
                        if (beforeflag)
                        {
                            this.beforecnt++;
                        }
                        else
                        {
                            this.beforecnt = 0;
                        }
                    }
                    // Later frames skip the beforecnt <= 5 branch, so this block runs once per
                    // session.
                    if (beforecnt > 5)
                    {
                        this.Async(() =>
                        {
                            this.PlaySound(Properties.Resources.很好, true);
                            if (this.isLiveDetect)
                            {
                                this.detector.ActionType = this.typelist[current];
                            }
                        });
                        // Without live detection, the session ends here. Detection stops, this
                        // handler is detached, and the result uses the detector's first valid
                        // frame, or fails when it has none.
                        if (!this.isLiveDetect)
                        {
                            this.detector.ActionType = DetectionType.NOFACE;
                            detector.OnEachFrameDetected -= this.ActionEachDetected;
                            if (this.detector.ValidFrame != null && this.detector.ValidFrame.Count > 0)
                            {

                                this.VideoPlayer.BackgroundImage = this.detector.ValidFrame[0].Image;
                                this.EndDetect(true, this.detector.ValidFrame[0]);

                            }
                            else
                            {
                                this.EndDetect(false, null);
                            }
                        }
                    }
                }
                else if(this.detector.ActionType == DetectionType.AIMLESS)
                {
                    Log("ActionEachDeteched", "detector.actiontype==DetectionType.AIMLESS", "912");
                    this.ProgressDetect.Value = 100;
                    Log("ActionEachDeteched", "AimlessNotVideo:" + this.appconfig.AimlessNotVideo, "919");
                    if (this.appconfig.AimlessNotVideo != 0 && frame.Face.NotVideo != 0)
                    {
                        Log("ActionEachDeteched", "AimlessNotVideo:", "922");
                        this.ActionWrong(DetectionFailedType.WRONG_ACTION);
                    }
                }
                else
                {
                    Log("ActionEachDeteched", "resettime:" + resttime.ToString(), "994");
                    // The remaining time becomes a percentage of the timeout. For example,
                    // resttime 7500 with timeout 10000 gives 75.
                    int percent = Convert.ToInt32(resttime * 100.0 / appconfig.ActionTimeOut);
                    // A jump of more than 10 points above the bar, such as from 40 to 95, resets
                    // the detector's action. Otherwise a remaining time at or below 0 raises
                    // TIMEOUT.
                    if (percent - ProgressDetect.Value > 10)
                    {
                        Log("ActionEachDeteched", "percent:"+percent, "998");
                        detector.ResetAction();
                    }
                    else
                    {
                        Log("ActionEachDeteched", "percent:" + percent, "1002");
                        if (resttime <= 0)
                        {
                            Log("ActionEachDeteched", "percent:" + percent, "1005");
                            this.ActionWrong(DetectionFailedType.TIMEOUT);
                        }
                    }
                    // A percent outside 0 to 100 makes this assignment throw, and the catch below
                    // logs it.
                    this.ProgressDetect.Value = percent;
                 }
                 
            }
            catch (Exception e)
            {
                Log("ActionEachDeteched", "action each exception:", e.ToString());
            }
        }

        // 动作完成事件
        private void Complete()
        {
            // Marks success before adding images. If ValidFrame is empty, the indexer throws and
            // the catch logs it, yet the session still ends as accepted with code 0.
            try
            {
                result.ReturnCode = 0;
                result.ReturnMessage = this.LabelState.Text = appconfig.StateTips.StateTipDetectCorrect;
                if (detector != null)
                {
                    this.VideoPlayer.BackgroundImage = this.detector.ValidFrame[0].Image;
                    AddResultFrame(this.detector.ValidFrame[0]);
                }
            }
            catch (Exception e)
            {
                Log("Complete", "TIP", "活体检测通过:" + e.ToString());
            }
            EndDetect(true);
        }

        // 动作结束事件
        private void EndDetect(bool accepted, DetectionFrame frame)
        {
            try
            {
                // A frame is attached only when it exists and was accepted. Every other case
                // reports code -1 with the quality-error text.
                if (frame != null && accepted)
                {
                    this.LabelState.Text = appconfig.StateTips.StateTipFaceQualityCorrect;
                    result.ReturnCode = 0;
                    result.ReturnMessage = appconfig.StateTips.StateTipFaceQualityCorrect;
                    this.AddResultFrame(frame);
                }
                else
                {
                    this.LabelState.Text = appconfig.StateTips.StateTipFaceQualityError;
                    result.ReturnCode = -1;
                    result.ReturnMessage = appconfig.StateTips.StateTipFaceQualityError;
                }
            }
            catch (Exception e)
            {
                Log("EndDetect", "ex exception:", e.ToString());
            }
            this.EndDetect(accepted);
        }

        // 动作结束事件
        private void EndDetect(bool accepted)
        {
            try
            {
                // Shrinking the font and making its colour transparent hides the player's text
                // until Start restores it.
                this.VideoPlayer.Font = new Font("微软雅黑", 0.1f, GraphicsUnit.Pixel);
                this.VideoPlayer.ForeColor = System.Drawing.Color.Transparent;

                // Capture is stopped and the detector released before the result is reported, so
                // no further frame events change result during serialization.
                this.VideoPlayer.SignalToStop();
                this.VideoPlayer.WaitForStop();

                if (this.detector != null)
                {
                    detector.Release();
                }
            }
            catch (Exception ex)
            {
                Log("EndDetect", "TIP", "结束活体检测e1:" + ex.ToString());
            }

            try
            {
                // The writer is closed before reporting, so the file at result.VideoPath is
                // finished when the receiver gets the JSON.
                if (vmaker != null && param.VideoSavePath != "" && isVmakerAvailable)
                {
                    vmaker.Close();
                    vmaker = null;
                }
            }
            catch (Exception e)
            {
                Log("Vmaker Save", "TIP", "视频保存和退出e2:" + e.ToString());
            }

            try
            {
                // The script call has the form name('json'), with single quotes in the JSON
                // escaped, so it's becomes it\'s. Without a callback name, no report is made.
                if (DetectEndedEvent == null)
                {
                    if (callbackname == "")
                    {
                        return;
                    }
                    string call = string.Format("{0}('{1}')", callbackname, JsonConvert.SerializeObject(result).Replace("'", "\\'"));
                    htmlwin.execScript(call, "jscript");
                }
                else
                {
                    DetectEndedEvent(JsonConvert.SerializeObject(result));
                }
            }
            catch (Exception ex)
            {
                Log("Callback", "TIP", "结果返回:" + ex.ToString());
            }
            // Stops the source directly after the player has already been signalled and waited on.
            this.VideoPlayer.VideoSource.Stop();
        }

        // 图片合成Json
        internal struct partialDelta
        {
            /// <summary>
            /// Serializes as {"images":{"image_best":{...}}}, the plaintext that AddResultFrame
            /// encrypts.
            /// </summary>
            public Dictionary<string, deltaImage> images;
        }

        // 单张图片Json
        internal struct deltaImage
        {
            /// <summary>
            /// Face rectangle as x, y, width, height.
            /// </summary>
            public float[] rect;
            /// <summary>
            /// Uppercase hex SHA-1 of the final JPEG bytes.
            /// </summary>
            public string checksum { get; set; }
            public float quality { get; set; }
        }

        // MegLive
        [DllImport("mgliveness.dll", EntryPoint = "mgl_embedString2Jpg", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static private extern MGL_RETCODE MglEmbedString2Jpg(Byte[] data,
          UInt32 len,
          Byte[] str,
          [MarshalAs(UnmanagedType.LPArray)]
          Byte[] embed_data,
          ref UInt32 embed_len);
        /// <summary>
        /// The caller supplies the cipher buffer, and its size is passed by reference.
        /// </summary>
        [DllImport("mgliveness.dll", EntryPoint = "mgl_encrypt", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static private extern MGL_RETCODE MglEncrypt(IntPtr handle,
          Byte[] plain_data, UInt32 plain_len,
          [MarshalAs(UnmanagedType.LPArray)]
          Byte[] cipher_data, ref UInt32 cipher_len);
        [DllImport("mgliveness.dll", EntryPoint = "mgl_decrypt", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static private extern MGL_RETCODE MglDecrypt(IntPtr handle,
          Byte[] cipher_data, UInt32 cipher_len,
          [MarshalAs(UnmanagedType.LPArray)]
          Byte[] plain_data, ref UInt32 plain_len);
        /// <summary>
        /// AddResultFrame creates a handle when the field is zero and releases it after each
        /// encryption.
        /// </summary>
        [DllImport("mgliveness.dll", EntryPoint = "mgl_create_handle", CallingConvention = CallingConvention.Cdecl)]
        static private extern IntPtr MglCreateHandle();
        [DllImport("mgliveness.dll", EntryPoint = "mgl_release_handle", CallingConvention = CallingConvention.Cdecl)]
        static private extern MGL_RETCODE MglReleaseHandle(IntPtr handle);
        [DllImport("mgliveness.dll", EntryPoint = "mgl_reset", CallingConvention = CallingConvention.Cdecl)]
        static private extern MGL_RETCODE MglReset(IntPtr handle);
        [DllImport("mgliveness.dll", EntryPoint = "mgl_get_version", CallingConvention = CallingConvention.Cdecl)]
        static private extern IntPtr MglGetVersion();

        // 添加库识别最佳图片
        private void AddResultFrame(DetectionFrame frame)
        {
            // Builds the result images in three passes: the raw full frame, the cropped face and
            // the full frame again. The last two can carry embedded text and encrypted summaries,
            // and all valid frames are appended after them. A throw anywhere stops the remaining
            // steps and leaves result partly filled.
            try
            {
                Rectangle cropFaceRect;

                //原图
                using (Stream fullImage = new MemoryStream())
                {
                    // Encodes the frame as JPEG and copies the stream into a byte array for
                    // Base64. The same pattern repeats for every image below.
                    frame.Image.Save(fullImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                    int length = (int)fullImage.Length;
                    byte[] buff = new Byte[length];

                    fullImage.Position = 0;
                    fullImage.Read(buff, 0, (int)fullImage.Length);
                    fullImage.Close();

                    result.RawFaceImage.ImageBase64String = System.Convert.ToBase64String(buff);
                }

                cropFaceRect = new Rectangle();
                // The detector fills cropFaceRect by reference with the crop rectangle used for
                // the embedded text and FaceRect.
                Image cropImg = frame.GetCroppedFaceImageData(256, ref cropFaceRect);

                //人脸
                using (Stream cropimage = new MemoryStream())
                {
                    cropImg.Save(cropimage, System.Drawing.Imaging.ImageFormat.Jpeg);

                    long newlength = cropimage.Length;
                    byte[] buff = new Byte[cropimage.Length];

                    cropimage.Position = 0;
                    cropimage.Read(buff, 0, (int)cropimage.Length);
                    cropimage.Close();
                    // Embeds "prefix x,y,w,h" as NUL-terminated ASCII into the JPEG. For example,
                    // an empty prefix and rect (10,20,100,120) give " 10,20,100,120". The output
                    // buffer gets 256 spare bytes, embedlength reports the bytes used, and the
                    // whole buffer is also saved as WaterMark\CropSize.jpeg.
                    if (isDelta)
                    {
                        byte[] buff1 = null;
                        try
                        {
                            string mgstr = gstrVersionNo + " " + cropFaceRect.X + "," + cropFaceRect.Y + "," + cropFaceRect.Width + "," + cropFaceRect.Height;
                            buff1 = new byte[newlength + 256];
                            UInt32 embedlength = 0;
                            MglEmbedString2Jpg(buff, (uint)newlength, Encoding.ASCII.GetBytes(mgstr + "\0"), buff1, ref embedlength);

                            if (!Directory.Exists(install_path + "WaterMark\\"))
                            {
                                try
                                {
                                    Directory.CreateDirectory(install_path + "WaterMark\\");
                                }
                                catch
                                {

                                }

                            }
                            System.IO.File.WriteAllBytes(install_path + "WaterMark\\CropSize.jpeg", buff1);

                            // Keeps only the embedded bytes, so the hash and the Base64 below
                            // cover the same data.
                            buff = new byte[embedlength];
                            Array.Copy(buff1, buff, embedlength);
                            newlength = embedlength;
                        }
                        catch
                        {
                        }
                    }

                    // Hashes the possibly embedded JPEG with SHA-1. BitConverter gives "AB-CD-..."
                    // and removing the dashes leaves 40 hex characters. The rect, hash and quality
                    // are wrapped as image_best and encrypted into a buffer of (length+48)*2
                    // bytes. The cipher bytes are decoded with the default encoding and NULs are
                    // stripped, which removes the unused zero tail.
                    if (isDelta)
                    {
                        try
                        {
                            if (handle == IntPtr.Zero)
                            {
                                handle = MglCreateHandle();
                            }

                            System.Security.Cryptography.SHA1CryptoServiceProvider sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                            byte[] bt = sha1.ComputeHash(buff);

                            deltaImage deltamsg = new deltaImage();
                            deltamsg.rect = new float[]{
                                cropFaceRect.X,
                                cropFaceRect.Y,
                                cropFaceRect.Width,
                                cropFaceRect.Height};
                            deltamsg.checksum = BitConverter.ToString(bt).Replace("-", string.Empty);
                            deltamsg.quality = frame.Face.Quality;

                            partialDelta pd = new partialDelta();
                            pd.images = new Dictionary<string, deltaImage>();
                            pd.images.Add("image_best", deltamsg);

                            string str = JsonConvert.SerializeObject(pd);

                            Byte[] cipherdata = new Byte[(str.Length + 48) * 2];
                            UInt32 cipherlength = (uint)((str.Length + 48) * 2);
                            MglEncrypt(handle, Encoding.Default.GetBytes(str), (UInt32)(str.Length), cipherdata, ref cipherlength);
                            result.CroppedFaceImage.DeltaBase64String = Encoding.Default.GetString(cipherdata).Replace("\0", string.Empty);
                            // Released immediately, so the full-image pass below creates its own
                            // handle.
                            MglReleaseHandle(handle);
                            handle = IntPtr.Zero;
                        }
                        catch
                        {
                        }
                    }

                    // Base64 of the same bytes that were hashed, including any embedded text.
                    result.CroppedFaceImage.ImageBase64String = Convert.ToBase64String(buff);
                }
                // Written as "x,y,w,h", for example "10,20,100,120".
                result.CroppedFaceImage.FaceRect = cropFaceRect.X + "," + cropFaceRect.Y + "," + cropFaceRect.Width + "," + cropFaceRect.Height;

                //人脸
                using (Stream fullImage = new MemoryStream())
                {
                    // Repeats the crop pass on the full frame. It uses FacePosition for the text
                    // and rect and saves WaterMark\FullSize.jpeg.
                    frame.Image.Save(fullImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                    int length = (int)fullImage.Length;
                    byte[] buff = new Byte[length];
                    long newlength = fullImage.Length;
                    fullImage.Position = 0;
                    fullImage.Read(buff, 0, (int)fullImage.Length);
                    fullImage.Close();
                    if (isDelta)
                    {
                        byte[] buff1 = null;
                        try
                        {
                            string mgstr = gstrVersionNo + " " + frame.FacePosition.X + "," + frame.FacePosition.Y + "," + frame.FacePosition.Width + "," + frame.FacePosition.Height;
                            buff1 = new byte[newlength + 256];
                            UInt32 embedlength = 0;
                            MglEmbedString2Jpg(buff, (uint)newlength, Encoding.ASCII.GetBytes(mgstr + "\0"), buff1, ref embedlength);

                            if (!Directory.Exists(install_path + "WaterMark\\"))
                            {
                                try
                                {
                                    Directory.CreateDirectory(install_path + "WaterMark\\");
                                }
                                catch
                                {

                                }

                            }
                            System.IO.File.WriteAllBytes(install_path + "WaterMark\\FullSize.jpeg", buff1);

                            buff = new byte[embedlength];
                            Array.Copy(buff1, buff, embedlength);
                            newlength = embedlength;
                        }
                        catch
                        {
                        }
                    }
                    if (isDelta)
                    {
                        try
                        {
                            if (handle == IntPtr.Zero)
                            {
                                handle = MglCreateHandle();
                            }

                            System.Security.Cryptography.SHA1CryptoServiceProvider sha1 = new System.Security.Cryptography.SHA1CryptoServiceProvider();
                            byte[] bt = sha1.ComputeHash(buff);

                            deltaImage deltamsg = new deltaImage();
                            deltamsg.rect = new float[]{
                                frame.FacePosition.X,
                                frame.FacePosition.Y,
                                frame.FacePosition.Width,
                                frame.FacePosition.Height};
                            deltamsg.checksum = BitConverter.ToString(bt).Replace("-", string.Empty);
                            deltamsg.quality = frame.Face.Quality;

                            partialDelta pd = new partialDelta();
                            pd.images = new Dictionary<string, deltaImage>();
                            pd.images.Add("image_best", deltamsg);

                            string str = JsonConvert.SerializeObject(pd);

                            Byte[] cipherdata = new Byte[(str.Length + 48) * 2];
                            UInt32 cipherlength = (uint)((str.Length + 48) * 2);
                            MglEncrypt(handle, Encoding.Default.GetBytes(str), (UInt32)(str.Length), cipherdata, ref cipherlength);
                            MglReleaseHandle(handle);
                            handle = IntPtr.Zero;
                            result.FullSizeImage.DeltaBase64String = Encoding.Default.GetString(cipherdata).Replace("\0", string.Empty);
                        }
                        catch
                        {
                        }
                    }
                    result.FullSizeImage.ImageBase64String = Convert.ToBase64String(buff);
                }
                // FacePosition in the same "x,y,w,h" form as the cropped rect.
                result.FullSizeImage.FaceRect = frame.FacePosition.X + "," + frame.FacePosition.Y + "," + frame.FacePosition.Width + "," + frame.FacePosition.Height;
                result.Quality = frame.Face.Quality;
                result.FaceAttribute = frame.Face;

                // Appends each valid frame as Base64 followed by a comma; two frames give "A,B,".
                // Only Init creates a new result, so a later Start in the same Init adds to the
                // existing string.
                foreach(DetectionFrame vframe in detector.ValidFrame)
                {
                    using (Stream vrawImage = new MemoryStream())
                    {
                        vframe.Image.Save(vrawImage, System.Drawing.Imaging.ImageFormat.Jpeg);
                        int vlength = (int)vrawImage.Length;
                        byte[] vbuff = new Byte[vlength];

                        vrawImage.Position = 0;
                        vrawImage.Read(vbuff, 0, (int)vrawImage.Length);
                        vrawImage.Close();

                        string s2 = System.Convert.ToBase64String(vbuff);
                        s2 += ",";
                        result.ValidFaceRawImage.ImageBase64String += s2;
                    }
                }
            }
            catch (Exception e)
            {
                Log("AddResultFrame", "TIP", e.Message);
            }
        }
        /// <summary>
        /// Picks a camera in three passes, and the first match wins. The first pass compares the
        /// 8-character vid+pid taken from the moniker: the 4 characters after "vid" plus one
        /// separator, then the same after "pid", so vid_1234&amp;pid_abcd gives "1234abcd". The
        /// second pass compares the whole moniker and the third looks for a name substring, all
        /// case-insensitive. If nothing matches, index 0 is used. An empty argument matches the
        /// first name through Contains. Any throw is logged and leaves the video source unchanged.
        /// </summary>
        private void ChangeDevice(string nameOrVidPid)
        {
            try
            {
                int index = -1;
                int cnt = 0;

                foreach (FilterInfo device in devices)
                {
                    int vidindex = device.MonikerString.IndexOf("vid", StringComparison.OrdinalIgnoreCase);
                    int pidindex = device.MonikerString.IndexOf("pid", StringComparison.OrdinalIgnoreCase);
                    if (vidindex >= 0 && pidindex >= 0)
                    {
                        if ((device.MonikerString.Substring(vidindex + 4, 4) + device.MonikerString.Substring(pidindex + 4, 4)).ToLower().Equals(nameOrVidPid.ToLower()))
                        {
                            index = cnt;
                            break;
                        }
                    }
                    cnt++;
                }
                if(index == -1){
                    cnt = 0;
                    foreach (FilterInfo device in devices)
                    {
                        if (device.MonikerString.ToLower().Equals(nameOrVidPid.ToLower()))
                        {
                            index = cnt;
                            break;
                        }
                        cnt++;
                    }
                }
                if (index == -1)
                {
                    cnt = 0;
                    foreach (FilterInfo device in devices)
                    {
                        if (device.Name.ToLower().Contains(nameOrVidPid.ToLower()))
                        {
                            index = cnt;
                            break;
                        }
                        cnt++;
                    }
                }
                if(index == -1){
                    index = 0;
                }
                current_selected_camera = index;

                VideoCaptureDevice cam = new VideoCaptureDevice(devices[current_selected_camera].MonikerString);
                // A camera with no capabilities leaves the previous video source in place.
                if (cam.VideoCapabilities.Length == 0)
                {
                    return;
                }

                // Keeps the last capability matching the configured size, or index 0 when none
                // matches.
                int i = 0;
                for (int j = 0; j < cam.VideoCapabilities.Length; j++)
                {
                    Size size = cam.VideoCapabilities[j].FrameSize;
                    Log("VideoDeviceSolution", "Debug", "Height:" + size.Height.ToString() + " Width:" + size.Width.ToString());
                    if (size.Height == appconfig.VideoHeight && size.Width == appconfig.VideoWidth)
                    {
                        i = j;
                    }
                }
                Log("select resolution", "index", i.ToString());
                cam.VideoResolution = cam.VideoCapabilities[i];
                Log("resolution", "Size", "Width:" + cam.VideoResolution.FrameSize.Width + " Height:" + cam.VideoResolution.FrameSize.Height);
                cam.VideoSourceError += this.Source_VideoSourceError;
                this.VideoPlayer.VideoSource = cam;

            }
            catch (Exception ex)
            {
                Log("ChangeDevice", "chenge device exception:", ex.ToString());
            }
        }
        /// <summary>
        /// Start reads this flag after its wait. The label shows the device-unavailable tip.
        /// </summary>
        private void Source_VideoSourceError(object sender, AForge.Video.VideoSourceErrorEventArgs eventArgs)
        {
            this.isVideoSourceError = true;
            this.LabelState.Text = appconfig.StateTips.StateTipDeviceUnavailable;
        }

        /// <summary>
        /// Sets the label and prompt for typelist[current]. POS_PITCH_DOWN reuses the POS_PITCH
        /// text and sound, and the yaw-left and yaw-right steps change only the text. All sounds
        /// here play without waiting.
        /// </summary>
        private void HintAction(int current)
        {
            switch (typelist[current])
            {
                case DetectionType.AIMLESS:
                    LabelState.Text = appconfig.StateTips.StateTipAimless;
                    break;

                case DetectionType.BLINK:
                    this.LabelState.Text = appconfig.StateTips.StateTipBlink;
                    PlaySound(Properties.Resources.请眨眼);
                    break;

                case DetectionType.MOUTH:
                    LabelState.Text = appconfig.StateTips.StateTipMouth;
                    PlaySound(Properties.Resources.请张嘴);
                    break;

                case DetectionType.POS_PITCH:
                    LabelState.Text = appconfig.StateTips.StateTipPosPitch;
                    PlaySound(Properties.Resources.请点头);
                    break;
                case DetectionType.POS_PITCH_DOWN:
                    LabelState.Text = appconfig.StateTips.StateTipPosPitch;
                    PlaySound(Properties.Resources.请点头);break;
                case DetectionType.POS_PITCH_UP:
                    this.LabelState.Text = appconfig.StateTips.StateTipPosPitchUp;
                    this.PlaySound(Properties.Resources.请抬头, false);
                    break;

                case DetectionType.POS_YAW:
                    LabelState.Text = appconfig.StateTips.StateTipPosYaw;
                    this.PlaySound(Properties.Resources.请摇头, false);
                    break;

                 case DetectionType.POS_YAW_LEFT:
                     LabelState.Text = appconfig.StateTips.StateTipPosYawLeft; break;
                 case DetectionType.POS_YAW_RIGHT:
                     LabelState.Text = appconfig.StateTips.StateTipPosYawRight; break;

                default:
                     LabelState.Text = appconfig.StateTips.StateTipDefault; break;
            }

        }

        private void PlaySound(Stream stream,bool sync = false)
        {
            if (stream == null)
                return;
            try
            {
                // Detaches and stops the previous stream before loading the new one, so the shared
                // player has only one sound at a time. With sync true the calling thread blocks
                // until playback ends.
                this.voice.Stream = null;
                this.voice.Stop();
                this.voice.Stream = stream;
                this.voice.Load();
                if(sync){
                    this.voice.PlaySync();
                }else{
                    this.voice.Play();
                }
            }
            catch (Exception e)
            {
                Log("Playsound", "TIP", e.Message);
            }
        }

        private string GetDllPath()
        {
            try
            {
                string path = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
                string dir = Path.GetDirectoryName(new Uri(path).LocalPath);

                if (dir[dir.Length - 1] != '\\')
                {
                    dir += "\\";
                }
                return dir;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Appends one flushed line per call to FPP_MegLive_RunTime.txt, such as "[time] -&gt;
        /// Init, [type]: TIP, [detail]: msg". Write failures are swallowed, so logging never throws
        /// to the caller.
        /// </summary>
        private void Log(string func, string type, string message)
        {
            try
            {
                lock (loglock)
                {
                    if (log == null)
                    {
                        log = new StreamWriter(install_path + "FPP_MegLive_RunTime.txt", true);
                    }
                    log.WriteLine("[{0}] -> {1}, [type]: {2}, [detail]: {3}", System.DateTime.Now.ToString(), func, type, message);
                    log.Flush();
                }
            }
            catch
            {
            }
        }

        // 接口安全
        #region IObjectSafety
        public int GetInterfaceSafetyOptions(ref Guid riid,
            ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            // Formats riid to match the constants and reports both option bits as supported. The
            // scripting group enables only the caller bit and the initialization group only the
            // data bit. Any other interface returns S_OK without writing pdwEnabledOptions, and
            // every branch sets S_OK.
            int Rslt = E_FAIL;

            string strGUID = riid.ToString("B").ToUpperInvariant();
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            switch (strGUID)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    Rslt = S_OK;
                    pdwEnabledOptions = 0;
                    if (_fSafeForScripting == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER;
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    Rslt = S_OK;
                    pdwEnabledOptions = 0;
                    if (_fSafeForInitializing == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_DATA;
                    break;
                default:
                    Rslt = S_OK;
                    break;
            }

            return Rslt;
        }

        /// <summary>
        /// Accepts a request only when the masked options equal exactly that group's bit. For
        /// example, mask 3 with enabled 1 gives 1, which returns S_OK for the scripting group,
        /// while enabled 3 gives 3, which returns E_FAIL. Unlisted interfaces return S_OK.
        /// </summary>
        public int SetInterfaceSafetyOptions(ref Guid riid,
            int dwOptionSetMask, int dwEnabledOptions)
        {
            int Rslt = E_FAIL;

            string strGUID = riid.ToString("B").ToUpperInvariant();
            switch (strGUID)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_CALLER) &&
                        (_fSafeForScripting == true))
                        Rslt = S_OK;
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_DATA) &&
                       (_fSafeForInitializing == true))
                        Rslt = S_OK;
                    break;
                default:
                    Rslt = S_OK;
                    break;
            }

            return Rslt;
        }

        #endregion

        /// <summary>
        /// Receives the serialized result JSON from EndDetect when the host set DetectEndedEvent.
        /// </summary>
        public delegate void DetectEndedHandler(string json);
    }
}
