/*
 * Holds a title with a width and a height; the constructor only copies its three arguments.
 */
namespace WellaRex {
    /// <summary>
    /// リサイズ情報
    /// </summary>
    internal class ResizeInfo {
        internal string Title;
        internal int Width;
        internal int Height;

        internal ResizeInfo(string sTitle, int nWidth, int nHeight) {
            Title = sTitle;
            Width = nWidth;
            Height = nHeight;
        }
    }
}
