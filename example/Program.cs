/*
 * Hosts the control in a plain form and calls it the way a page would: once the form is shown it
 * prints the version and device lists, then calls Init with the first command-line argument, a
 * PageWindow and the callback name "onResult". It then fits the form to the control and calls
 * Start only if Init returned 0. The program ends when the form closes or when
 * PageWindow.execScript runs.
 */
using System;
using System.Windows.Forms;

namespace Example
{
    // 网页窗口的替身: 打印控件交回的脚本, 然后结束程序
    internal class PageWindow : mshtml.IHTMLWindow2
    {
        public void execScript(string code, string language)
        {
            Console.WriteLine(code);
            Application.Exit();
        }
    }

    // 示例宿主: 做浏览器的那一份, 把控件放进窗体, 像网页一样调用它
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Form form = new Form();
            form.Text = "MgLive_COM";
            MgLive_COM.Control control = new MgLive_COM.Control();
            form.Controls.Add(control);
            form.Shown += (sender, e) =>
            {
                Console.WriteLine(control.GetVersionInfo());
                Console.WriteLine(control.GetVideoInputDevices());
                int ret = control.Init(args[0], new PageWindow(), "onResult");
                Console.WriteLine("Init: " + ret);
                form.ClientSize = control.Size;
                if (ret == 0)
                {
                    ret = control.Start();
                    Console.WriteLine("Start: " + ret);
                }
                // ret holds Start's code when Init succeeded and Init's code otherwise, so a
                // failure in either step closes the form, which ends Application.Run.
                if (ret != 0)
                {
                    form.Close();
                }
            };
            Application.Run(form);
        }
    }
}
