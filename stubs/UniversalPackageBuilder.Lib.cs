// Stand-in for the library of the host program that loads package processor plug-ins. The host
// is not on these machines; this holds only the members that the plug-in and its example use.
using System;
using System.Drawing;

namespace UniversalPackageBuilder.Lib
{
    /// <summary>
    /// 文件头验证结果
    /// </summary>
    public enum HeaderVerifyResult
    {
        Unknown,
        Unrecognized,
        Recognized
    }

    /// <summary>
    /// 主程序调用的文件处理器接口
    /// </summary>
    public interface IFileHandler
    {
        HeaderVerifyResult VerifyFile(string path);

        void Extract(string filePath, string saveTo);

        void PackageFolder(string sourceFolder, string saveTo);

        string Name { get; }

        string Description { get; }

        Image Icon { get; }

        bool SupportsPack { get; }

        bool SupportsUnPack { get; }

        string DefaultFileExt { get; }

        string Version { get; }
    }

    /// <summary>
    /// 文件处理器的基类，向主程序报告当前操作和进度
    /// </summary>
    public abstract class FileHandlerBase
    {
        /// <summary>
        /// 当前操作改变时发生
        /// </summary>
        public event EventHandler<string> ActionChanged;

        /// <summary>
        /// 进度改变时发生
        /// </summary>
        public event EventHandler<string> ProgressChanged;

        /// <summary>
        /// 获取或设置当前处理的条目序号
        /// </summary>
        public int CurrentIndex { get; set; }

        /// <summary>
        /// 获取或设置条目总数
        /// </summary>
        public int FileCount { get; set; }

        /// <summary>
        /// 获取或设置文件长度
        /// </summary>
        public long FileLength { get; set; }

        public abstract Image Icon { get; }

        public abstract string Version { get; }

        protected void OnActionChanged(string text)
        {
            this.ActionChanged?.Invoke(this, text);
        }

        protected void OnProgressChanged(string text)
        {
            this.ProgressChanged?.Invoke(this, text);
        }
    }
}
