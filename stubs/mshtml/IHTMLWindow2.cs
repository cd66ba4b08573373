// 替身: 浏览器的 mshtml 窗口接口 (IHTMLWindow2), 这里没有浏览器。
// 只有控件调用的一个成员 execScript: 由宿主 (网页的替身) 实现, 执行控件交回的脚本。
namespace mshtml
{
    public interface IHTMLWindow2
    {
        void execScript(string code, string language);
    }
}
