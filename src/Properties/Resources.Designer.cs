namespace MgLive_COM.Properties
{
    // 强类型资源类: 13 段提示音与界面的 2 张图片 (Resources.resx)
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.Runtime.CompilerServices.CompilerGenerated()]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new System.Resources.ResourceManager("MgLive_COM.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap touxiang
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("touxiang"); }
        }

        internal static System.Drawing.Bitmap door
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("door"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请眨眼
        {
            get { return ResourceManager.GetStream("请眨眼"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请张嘴
        {
            get { return ResourceManager.GetStream("请张嘴"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请点头
        {
            get { return ResourceManager.GetStream("请点头"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请抬头
        {
            get { return ResourceManager.GetStream("请抬头"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请摇头
        {
            get { return ResourceManager.GetStream("请摇头"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请您平视前方
        {
            get { return ResourceManager.GetStream("请您平视前方"); }
        }

        internal static System.IO.UnmanagedMemoryStream 很好
        {
            get { return ResourceManager.GetStream("很好"); }
        }

        internal static System.IO.UnmanagedMemoryStream 下一步
        {
            get { return ResourceManager.GetStream("下一步"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请让我看到您的正脸
        {
            get { return ResourceManager.GetStream("请让我看到您的正脸"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请调亮现场光线
        {
            get { return ResourceManager.GetStream("请调亮现场光线"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请调暗现场光线
        {
            get { return ResourceManager.GetStream("请调暗现场光线"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请您靠近一些
        {
            get { return ResourceManager.GetStream("请您靠近一些"); }
        }

        internal static System.IO.UnmanagedMemoryStream 请避免测光或背光
        {
            get { return ResourceManager.GetStream("请避免测光或背光"); }
        }
    }
}
