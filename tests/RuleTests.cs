/*
 * Checks the rules the features rely on: hints shown before detection with no result raised, Start
 * failing on an unreadable frame, how Init picks a camera from CameraDeviceName, and the fallback
 * to built-in defaults when the config is missing or invalid. Each case builds its own Host and
 * cameras. The chosen camera is observed through the index that RollCamera returns.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MgLive_COM.Tests
{
    // 功能所依赖的规则: 检测前的质量提示, Init 选摄像头, 配置文件的回退
    public class RuleTests
    {
        [Theory]
        [InlineData(10, 50, "请调亮现场光线")]
        [InlineData(128, 128, "请让我看到您的正脸")]
        public void PreCheckHintsAndNoResult(int low, int high, string hint)
        {
            using (Host host = new Host())
            {
                // One array gives one still frame. 10/50 makes a dark image, and 128/128 makes a
                // flat image with no checkerboard contrast.
                host.AddCamera("Front", new[] { low, high });
                Assert.Equal(0, host.InitAndStart(Host.Params()));
                Stopwatch watch = Stopwatch.StartNew();
                // The hint can take time to appear, so the label is polled every 100 ms for up to
                // 10 seconds.
                while (host.Label != hint && watch.ElapsedMilliseconds < 10000)
                {
                    Thread.Sleep(100);
                }
                Assert.Equal(hint, host.Label);
                // A failed pre-check leaves its hint on the label but raises no result within 2
                // seconds.
                Assert.Null(host.Result(2));
            }
        }

        [Fact]
        public void StartFailsOnUnreadablePicture()
        {
            using (Host host = new Host())
            {
                string camera = host.AddCamera("Front", JobTests.Grey);
                // Overwriting the second frame with text makes InitAndStart return -2 and the
                // label show the camera-unusable text.
                File.WriteAllText(Path.Combine(camera, "1.png"), "not a picture");
                Assert.Equal(-2, host.InitAndStart(Host.Params()));
                Assert.Equal("摄像头无法使用", host.Label);
            }
        }

        // RollCamera 从 Init 选中的摄像头换到下一个, 返回值因此指明 Init 选了哪一个
        [Theory]
        [InlineData("12345678", 1)]
        [InlineData("2 Back", 2)]
        [InlineData("TOP", 3)]
        [InlineData("nothing", 0)]
        public void InitChoosesCamera(string name, int chosen)
        {
            using (Host host = new Host())
            {
                // The names sort as 0 Left, 1 Right, 2 Back, 3 Top, which gives indexes 0 to 3.
                host.AddCamera("0 Left", JobTests.Grey);
                host.AddCamera("1 Right vid_1234 pid_5678", JobTests.Grey);
                string moniker = host.AddCamera("2 Back", JobTests.Grey);
                host.AddCamera("3 Top", JobTests.Grey);
                // In this case the camera's full folder path is passed instead of its name.
                if (name == "2 Back")
                {
                    name = moniker;
                }
                Assert.Equal(0, host.Call(c => c.Init(Host.Params(new { CameraDeviceName = name }), null, null)));
                // 12345678 picks the camera whose name holds vid_1234 pid_5678, and TOP matches 3
                // Top despite its case. The roll then returns chosen + 1, so 3 wraps to 0 and an
                // unmatched name expects 1.
                Assert.Equal((chosen + 1) % 4, host.Call(c => c.RollCamera()));
            }
        }

        // 配置文件缺失或有误时用内置的默认值: 三个动作, 动作之间各等 1 秒
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ConfigFallsBackToDefaults(bool invalid)
        {
            using (Host host = new Host())
            {
                host.AddCamera("Front", JobTests.Grey, JobTests.Inverse);
                // The invalid case sets VideoWidth to 50 and changes a tip, while the missing case
                // names a file that does not exist.
                string config = invalid
                    ? host.Config(c =>
                    {
                        c["VideoWidth"] = 50;
                        c["StateTips"]["StateTipDetectCorrect"] = "OK";
                    })
                    : "missing.json";
                Stopwatch watch = Stopwatch.StartNew();
                Assert.Equal(0, host.InitAndStart(Host.Params(new { MegLiveConfigPath = config })));
                JObject result = host.Result();
                Assert.Equal(0, (int)result["ReturnCode"]);
                Assert.Equal("活体检测成功", (string)result["ReturnMessage"]);
                // With three actions and a 1 second wait between each, there are two waits, so a
                // run over 2 seconds shows that the defaults were used.
                Assert.True(watch.ElapsedMilliseconds > 2000);
            }
        }
    }
}
