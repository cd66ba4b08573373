/*
 * Holds the default size, 800 wide and 600 high; being const, these values are compiled into every
 * caller.
 */
namespace MgLive_COM
{
    // 控件的默认大小, Init 的布局以此为基准缩放
    public static class DefaultOptions
    {
        public const int Width = 800;
        public const int Height = 600;
    }
}
