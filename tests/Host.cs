/*
 * Hosts the control on a dedicated STA thread that runs a Windows Forms message loop, and every
 * call to the control goes through Call, which marshals it onto that thread with Form.Invoke. Each
 * instance owns a unique temp folder whose cameras subfolder is published through the
 * VIDEO_DEVICES_DIR environment variable. AddCamera fills that subfolder with folders of
 * checkerboard PNGs. Results raised through DetectEndedEvent are queued, and Result drains them
 * with a timeout. Dispose closes the control and form on the UI thread, joins the thread, then
 * deletes the temp folder and any config file written by Config.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MgLive_COM.Tests
{
    // 像示例宿主那样承载控件: 窗体在自己的线程上运行消息循环, 调用都在该线程上进行;
    // 摄像头是临时文件夹下画出的图片文件夹, 结果经 DetectEndedEvent 交回。
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// A fresh GUID per instance keeps folders apart, and its file name is reused to name the
        /// config and video files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "mglive-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The event handler fills this on the UI thread and Result drains it on the test thread,
        /// so a blocking thread-safe queue is used.
        /// </summary>
        private readonly BlockingCollection<string> results = new BlockingCollection<string>();
        private readonly Thread thread;
        private Form form;
        private Control control;
        private string configFile;

        public Host(bool withEvent = true)
        {
            // This is created and published before the UI thread starts. The variable is
            // process-wide, so Host instances alive at once share the last value set.
            Directory.CreateDirectory(this.Cameras);
            Environment.SetEnvironmentVariable("VIDEO_DEVICES_DIR", this.Cameras);
            // Blocks the constructor until the form has loaded, so form and control are assigned
            // before any Call uses them.
            ManualResetEvent ready = new ManualResetEvent(false);
            this.thread = new Thread(() =>
            {
                this.form = new Form();
                this.control = new Control();
                // When withEvent is false, no handler is attached and Result can only time out.
                if (withEvent)
                {
                    this.control.DetectEndedEvent = json => this.results.Add(json);
                }
                this.form.Controls.Add(this.control);
                // Load fires once the message loop is running, so an Invoke from the test thread
                // can be serviced as soon as ready is set.
                this.form.Load += (sender, e) => ready.Set();
                Application.Run(this.form);
            });
            // Must be set before Start, because Windows Forms needs a single-threaded apartment.
            this.thread.SetApartmentState(ApartmentState.STA);
            this.thread.Start();
            ready.WaitOne();
        }

        public string Cameras
        {
            get { return Path.Combine(this.Dir, "cameras"); }
        }

        public T Call<T>(Func<Control, T> call)
        {
            // Invoke blocks until the delegate has run on the UI thread and returns its boxed
            // result, which is cast back to T.
            return (T)this.form.Invoke(new Func<T>(() => call(this.control)));
        }

        public string Label
        {
            // Reads the text of the child named LabelState on the UI thread.
            get { return this.Call(c => c.Controls["LabelState"].Text); }
        }

        // 一个摄像头: 每张图片是 640×360 的棋盘格, 两种灰度交替
        public string AddCamera(string name, params int[][] pictures)
        {
            string folder = Path.Combine(this.Cameras, name);
            Directory.CreateDirectory(folder);
            for (int i = 0; i < pictures.Length; i++)
            {
                using (Bitmap picture = new Bitmap(640, 360))
                using (Graphics g = Graphics.FromImage(picture))
                {
                    for (int x = 0; x < 640; x += 8)
                    {
                        for (int y = 0; y < 360; y += 8)
                        {
                            // The index (x + y) / 8 % 2 picks one of the two greys. At x = 8, y =
                            // 0 it is 1 and takes the second grey, and at x = 8, y = 8 it is 0, so
                            // each array needs at least two entries.
                            int grey = pictures[i][(x + y) / 8 % 2];
                            g.FillRectangle(new SolidBrush(Color.FromArgb(grey, grey, grey)), x, y, 8, 8);
                        }
                    }
                    // Frames are named 0.png, 1.png and so on, in the order the arrays were
                    // passed.
                    picture.Save(Path.Combine(folder, i + ".png"));
                }
            }
            // The path is returned so callers can add or overwrite frames in it.
            return folder;
        }

        // 随包的配置文件, 改动其中的设置后写在 DLL 旁边; 返回其文件名
        public string Config(Action<JObject> change)
        {
            // The packaged config is read from the folder of the assembly that contains Control,
            // and the changed copy is written there too.
            string beside = Path.GetDirectoryName(typeof(Control).Assembly.Location);
            JObject config = JObject.Parse(File.ReadAllText(Path.Combine(beside, "MegLiveConfig.json")));
            change(config);
            // Named after the temp folder so each Host writes its own file. Only the bare name is
            // returned, and callers pass it as MegLiveConfigPath.
            this.configFile = Path.Combine(beside, Path.GetFileName(this.Dir) + ".json");
            File.WriteAllText(this.configFile, config.ToString());
            return Path.GetFileName(this.configFile);
        }

        public static string Params(object changes = null)
        {
            // Every parameter is a string, including the sizes and the 1/0 flags.
            JObject param = JObject.FromObject(new
            {
                Width = "800",
                Height = "600",
                CameraDeviceName = "",
                MegLiveConfigPath = "MegLiveConfig.json",
                IsLiveDetect = "1",
                IsDelta = "0",
                ImageScalePercent = "100",
                VideoSavePath = "",
            });
            if (changes != null)
            {
                // Merge replaces same-named properties. For example, new { IsLiveDetect = "0" }
                // changes only that flag and keeps the other defaults.
                param.Merge(JObject.FromObject(changes));
            }
            return param.ToString(Formatting.None);
        }

        public int InitAndStart(string json)
        {
            // Start runs only when Init returned 0; a non-zero Init code is returned as is.
            int ret = this.Call(c => c.Init(json, null, null));
            return ret != 0 ? ret : this.Call(c => c.Start());
        }

        public JObject Result(int seconds = 20)
        {
            string json;
            // Returns null when nothing arrives within the timeout, which lets callers assert that
            // no result was raised.
            return this.results.TryTake(out json, seconds * 1000) ? JObject.Parse(json) : null;
        }

        public void Dispose()
        {
            // Closing the form on its own thread ends Application.Run, so the thread can then be
            // joined.
            this.Call(c =>
            {
                c.Close();
                this.form.Close();
                return 0;
            });
            this.thread.Join();
            // The recursive delete also removes every camera folder.
            Directory.Delete(this.Dir, true);
            if (this.configFile != null)
            {
                File.Delete(this.configFile);
            }
        }
    }
}
