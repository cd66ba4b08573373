/*
 * Exercises each feature of the control through Host against checkerboard cameras: device listing,
 * Init return codes and label text, liveness and capture results, delivery through execScript,
 * recording, the watermarked JPEG and its checksum, camera rolling, Close and the object safety
 * answers. Most tests add a camera, call InitAndStart with Params overrides, and wait for the
 * parsed result JSON from Host.Result. A camera with Grey then Inverse passes liveness, while a
 * single still Grey frame ends in an action timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MgLive_COM.Tests
{
    // 一个功能一个测试 (shared/design.md 的 1 到 10)
    public class JobTests
    {
        /// <summary>
        /// Swapping the two levels flips every square between frames while the mean grey stays (96
        /// + 160) / 2 = 128, which is the brightness the results are checked against.
        /// </summary>
        internal static readonly int[] Grey = { 96, 160 };
        internal static readonly int[] Inverse = { 160, 96 };

        // 网页窗口的替身: 收下控件交回的脚本
        private class PageWindow : mshtml.IHTMLWindow2
        {
            public readonly BlockingCollection<string> Scripts = new BlockingCollection<string>();

            public void execScript(string code, string language)
            {
                // Scripts are queued so the test thread can wait for one with a timeout.
                this.Scripts.Add(code);
            }
        }

        private static byte[] Jpeg(JToken image)
        {
            // Decodes the base64 field and asserts that it holds a JPEG. The raw bytes are
            // returned for header and checksum checks.
            byte[] bytes = Convert.FromBase64String((string)image["ImageBase64String"]);
            using (Image decoded = Image.FromStream(new MemoryStream(bytes)))
            {
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, decoded.RawFormat);
            }
            return bytes;
        }

        [Fact]
        public void VersionInfo()
        {
            JObject version = JObject.Parse(new Control().GetVersionInfo());
            Assert.Equal("2.1.11-2018-11-26", (string)version["version"]);
        }

        [Fact]
        public void VideoInputDevices()
        {
            using (Host host = new Host())
            {
                // With an empty cameras folder the device list is the empty JSON array.
                Assert.Equal("[]", host.Call(c => c.GetVideoInputDevices()));
                host.AddCamera("Front", Grey);
                host.AddCamera("Back", Grey);
                // Names come back sorted, Back before Front, not in creation order.
                Assert.Equal(new[] { "Back", "Front" }, JArray.Parse(host.Call(c => c.GetVideoInputDevices())).Select(n => (string)n));
            }
        }

        [Fact]
        public void Init()
        {
            using (Host host = new Host())
            {
                // With no camera yet, Init returns -2 and the label shows the no-camera text.
                Assert.Equal(-2, host.Call(c => c.Init(Host.Params(), null, null)));
                Assert.Equal("未找到摄像头", host.Label);
                host.AddCamera("Front", Grey);
                // The changed waiting tip on the label shows that Init loaded the given config
                // file.
                string config = host.Config(c => c["StateTips"]["StateTipSuccWaiting"] = "等待");
                Assert.Equal(0, host.Call(c => c.Init(Host.Params(new { MegLiveConfigPath = config }), null, null)));
                Assert.Equal("等待", host.Label);
            }
            using (Host host = new Host(withEvent: false))
            {
                host.AddCamera("Front", Grey);
                // With no DetectEndedEvent handler and no page window, asking for a callback name
                // makes Init return -1.
                Assert.Equal(-1, host.Call(c => c.Init(Host.Params(), null, "onResult")));
            }
        }

        [Fact]
        public void LivenessCheckPasses()
        {
            using (Host host = new Host())
            {
                host.AddCamera("Front", Grey, Inverse);
                Assert.Equal(0, host.InitAndStart(Host.Params()));
                JObject result = host.Result();
                Assert.Equal(0, (int)result["ReturnCode"]);
                Assert.Equal("活体检测成功", (string)result["ReturnMessage"]);
                Jpeg(result["FullSizeImage"]);
                Jpeg(result["CroppedFaceImage"]);
                Jpeg(result["RawFaceImage"]);
                // Read as x,y,width,height, the 180-pixel square is centred in the 640×360 frame:
                // 230 + 90 = 320 and 90 + 90 = 180.
                Assert.Equal("230,90,180,180", (string)result["CroppedFaceImage"]["FaceRect"]);
                // 128 is the mean of 96 and 160, compared to zero decimal places.
                Assert.Equal(128, (double)result["FaceAttribute"]["Brightness"], 0);
                // 预检时替身保留的 5 个有效帧, 各一张
                Assert.Equal(5, ((string)result["ValidFaceRawImage"]["ImageBase64String"]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Length);
            }
        }

        [Fact]
        public void LivenessCheckTimesOutOnStillPicture()
        {
            using (Host host = new Host())
            {
                host.AddCamera("Front", Grey);
                // A 1000 ms action timeout with only one still frame ends the check with -2 and
                // the timeout message, which the label also shows.
                string config = host.Config(c => c["ActionTimeOut"] = 1000);
                Assert.Equal(0, host.InitAndStart(Host.Params(new { MegLiveConfigPath = config })));
                JObject result = host.Result();
                Assert.Equal(-2, (int)result["ReturnCode"]);
                Assert.Equal("动作超时", (string)result["ReturnMessage"]);
                Assert.Equal("动作超时", host.Label);
            }
        }

        [Fact]
        public void PageReceivesResultThroughExecScript()
        {
            using (Host host = new Host(withEvent: false))
            {
                host.AddCamera("Front", Grey, Inverse);
                PageWindow page = new PageWindow();
                // Passing the page window with a function name delivers the result as a script
                // call on that window.
                Assert.Equal(0, host.Call(c => c.Init(Host.Params(), page, "onResult")));
                Assert.Equal(0, host.Call(c => c.Start()));
                string script;
                Assert.True(page.Scripts.TryTake(out script, 20000));
                Assert.StartsWith("onResult('", script);
                Assert.EndsWith("')", script);
                // Cutting 10 characters for onResult(' and 2 for the closing ') leaves only the
                // JSON, so Length - 12 is its length.
                Assert.Equal(0, (int)JObject.Parse(script.Substring(10, script.Length - 12))["ReturnCode"]);
            }
        }

        [Fact]
        public void QualityCaptureWithoutLiveness()
        {
            using (Host host = new Host())
            {
                host.AddCamera("Front", Grey, Inverse);
                // IsLiveDetect 0 runs a plain face capture, which succeeds with its own message.
                Assert.Equal(0, host.InitAndStart(Host.Params(new { IsLiveDetect = "0" })));
                JObject result = host.Result();
                Assert.Equal(0, (int)result["ReturnCode"]);
                Assert.Equal("人脸采集成功", (string)result["ReturnMessage"]);
                Jpeg(result["FullSizeImage"]);
                Jpeg(result["CroppedFaceImage"]);
            }
        }

        [Fact]
        public void Recording()
        {
            using (Host host = new Host())
            {
                host.AddCamera("Front", Grey, Inverse);
                // The video path lies in the videos folder beside the assembly and is named after
                // the temp folder to stay unique.
                string video = Path.Combine(Path.GetDirectoryName(typeof(Control).Assembly.Location), "videos", Path.GetFileName(host.Dir) + ".mp4");
                Assert.Equal(0, host.InitAndStart(Host.Params(new { VideoSavePath = video })));
                JObject result = host.Result();
                Assert.Equal(video, (string)result["VideoPath"]);
                byte[] mp4 = File.ReadAllBytes(video);
                File.Delete(video);
                // An MP4 file starts with a four-byte box size followed by the ASCII type ftyp at
                // bytes 4 to 7.
                Assert.Equal("ftyp", Encoding.ASCII.GetString(mp4, 4, 4));

                // videos 文件夹以外的路径不录制
                string outside = Path.Combine(host.Dir, "check.mp4");
                Assert.Equal(0, host.InitAndStart(Host.Params(new { VideoSavePath = outside })));
                // A path outside the videos folder yields an empty VideoPath, and no file is
                // written.
                Assert.Equal("", (string)host.Result()["VideoPath"]);
                Assert.False(File.Exists(outside));
            }
        }

        [Fact]
        public void WatermarkAndChecksum()
        {
            using (Host host = new Host())
            {
                host.AddCamera("Front", Grey, Inverse);
                Assert.Equal(0, host.InitAndStart(Host.Params(new { IsDelta = "1" })));
                JToken cropped = host.Result()["CroppedFaceImage"];
                byte[] jpeg = Jpeg(cropped);
                string comment = " " + (string)cropped["FaceRect"];
                // The JPEG starts with FF D8, then an FF FE comment segment whose two-byte
                // big-endian length counts itself plus the text. For " 230,90,180,180" that is 15
                // + 2 = 17, so the high byte is 0.
                Assert.Equal(new byte[] { 0xFF, 0xD8, 0xFF, 0xFE, 0, (byte)(comment.Length + 2) }, jpeg.Take(6));
                Assert.Equal(comment, Encoding.ASCII.GetString(jpeg, 6, comment.Length));
                JObject delta = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)cropped["DeltaBase64String"])));
                // The delta JSON carries the uppercase hex SHA-1 of the whole returned JPEG,
                // comment segment included.
                string sha1 = BitConverter.ToString(new SHA1Managed().ComputeHash(jpeg)).Replace("-", "");
                Assert.Equal(sha1, (string)delta["images"]["image_best"]["checksum"]);
            }
        }

        [Fact]
        public void RollCamera()
        {
            using (Host host = new Host())
            {
                host.AddCamera("A", Grey, Inverse);
                // Camera B averages (68 + 132) / 2 = 100, so the brightness shows which camera
                // produced a result.
                host.AddCamera("B", new[] { 68, 132 }, new[] { 132, 68 });
                Assert.Equal(0, host.Call(c => c.Init(Host.Params(new { CameraDeviceName = "A" }), null, null)));
                // Rolling from A at index 0 moves to B and returns 1, and a result arrives without
                // a separate Start call.
                Assert.Equal(1, host.Call(c => c.RollCamera()));
                Assert.Equal(100, (double)host.Result()["FaceAttribute"]["Brightness"], 0);
                // Rolling again wraps to index 0, camera A, whose brightness is 128.
                Assert.Equal(0, host.Call(c => c.RollCamera()));
                Assert.Equal(128, (double)host.Result()["FaceAttribute"]["Brightness"], 0);
            }
        }

        [Fact]
        public void Close()
        {
            using (Host host = new Host())
            {
                host.AddCamera("Front", Grey, Inverse);
                Assert.Equal(0, host.InitAndStart(Host.Params()));
                host.Call(c =>
                {
                    c.Close();
                    return 0;
                });
                // After Close, the player's video source is no longer running.
                Assert.False(host.Call(c => ((AForge.Controls.VideoSourcePlayer)c.Controls["VideoPlayer"]).VideoSource.IsRunning));
                // No result arrives within 3 seconds, so Close also stops the check that Start
                // began.
                Assert.Null(host.Result(3));
            }
        }

        [Fact]
        public void ObjectSafety()
        {
            IObjectSafety safety = new Control();
            Guid dispatch = new Guid("00020400-0000-0000-C000-000000000046");
            Guid persistStorage = new Guid("0000010A-0000-0000-C000-000000000046");
            Guid unknown = Guid.NewGuid();
            int supported = 0;
            int enabled = 0;
            // For the dispatch interface, supported is 3 (bits 1 and 2) and enabled is 1. Persist
            // storage reports enabled 2, and an unknown GUID still returns 0.
            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref dispatch, ref supported, ref enabled));
            Assert.Equal(3, supported);
            Assert.Equal(1, enabled);
            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref persistStorage, ref supported, ref enabled));
            Assert.Equal(2, enabled);
            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref unknown, ref supported, ref enabled));
            // In these calls, setting succeeds when the options match the interface's enabled
            // value: 1 for dispatch and 2 for persist storage. The unknown GUID accepts 3.
            Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref dispatch, 1, 1));
            Assert.NotEqual(0, safety.SetInterfaceSafetyOptions(ref dispatch, 2, 2));
            Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref persistStorage, 2, 2));
            Assert.NotEqual(0, safety.SetInterfaceSafetyOptions(ref persistStorage, 1, 1));
            Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref unknown, 3, 3));
        }
    }
}
