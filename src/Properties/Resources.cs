using System.Drawing;

namespace PackageProcessor.Unispim.Properties
{
    /// <summary>
    /// 插件自带的资源
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// 获取插件图标（空白占位图）
        /// </summary>
        internal static Image unispim
        {
            get
            {
                // GDI+ needs the stream for the image's whole life, so it is not disposed here.
                return Image.FromStream(typeof(Resources).Assembly.GetManifestResourceStream("PackageProcessor.Unispim.Properties.unispim.png"));
            }
        }
    }
}
