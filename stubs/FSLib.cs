// Stand-in for the helper library FSLib, which no package registry serves; it holds only the
// members that the plug-in calls.
using System.IO;

namespace FSLib
{
    /// <summary>
    /// 字符串的辅助方法
    /// </summary>
    public static class StringExtract
    {
        /// <summary>
        /// 判断字符串是否为 null 或空
        /// </summary>
        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// 将路径转换为 <see cref="FileInfo"/>
        /// </summary>
        public static FileInfo AsFileInfo(string path)
        {
            return new FileInfo(path);
        }
    }
}
