/*
 * Unpacks skin package files without offering packing: VerifyFile checks the leading 4-byte
 * signature against the two FileHeader constants, and Extract has FileHeader parse the index
 * before writing files under the target folder. Extract then reads each non-blank entry's bytes in
 * order from the stream position just after that index. Progress and status text go through the
 * base class callbacks, with CurrentIndex, FileLength and FileCount set before the loop starts.
 * PackageFolder always throws, matching SupportsPack returning false.
 */
using System;
using System.IO;
using System.Diagnostics;
using UniversalPackageBuilder.Lib;
using System.Reflection;
using System.Drawing;

namespace PackageProcessor.Unispim
{
    public class FileHandler : FileHandlerBase, IFileHandler
    {
        //文件头中紫光输入法皮肤的标识
        const int m_Unispim_Flag_v2 = FileHeader.StandardHeader1;
        const int m_Unispim_Flag_v3 = FileHeader.StandardHeader2;

        public HeaderVerifyResult VerifyFile(string path)
        {
            using (FileStream fs = File.OpenRead(path))
            {
                // A file shorter than 512 bytes is reported as Unknown rather than Unrecognized,
                // before any byte is read.
                if (fs.Length < 512)
                {
                    return HeaderVerifyResult.Unknown;
                }

                using (BinaryReader br = new BinaryReader(fs))
                {
                    // ReadInt32 decodes the first 4 bytes little-endian, the same value FileHeader
                    // gets from BitConverter.ToInt32 on common platforms.
                    int file_flag = br.ReadInt32();
                    if (file_flag != m_Unispim_Flag_v2 && file_flag != m_Unispim_Flag_v3)
                    {
                        return HeaderVerifyResult.Unrecognized;
                    }

                    return HeaderVerifyResult.Recognized;
                }
            }
        }

        public void Extract(string filePath, string saveTo)
        {
            using (FileStream fs = FSLib.StringExtract.AsFileInfo(filePath).OpenRead())
            {
                OnActionChanged("正在读取文件索引...");

                FileHeader header = new FileHeader();
                // A successful Read leaves the stream right after the last parsed index entry,
                // which is where the first file's data begins.
                if (!header.Read(fs))
                    throw new InvalidOperationException("错误的文件类型");

                this.CurrentIndex = 0;
                this.FileLength = fs.Length;
                this.FileCount = header.Items.Count;

                OnProgressChanged("正在释放文件");
                // The version code shown is the raw header integer, so it equals one of the two
                // FileHeader constants.
                OnActionChanged("【信息】 皮肤名：" + header.SkinName + " (版本特征码：" + BitConverter.ToInt32(header.Header, 0) + ")");
                for (int i = 0; i < header.Items.Count; i++)
                {
                    var item = header.Items[i];

                    this.CurrentIndex++;

                    OnProgressChanged(item.FileName);


                    // A blank entry consumes no data bytes, so the next non-blank entry's data is
                    // read from the current position.
                    if (item.IsBlank)
                        continue;

                    // Data blocks follow one another in index order, and reading them in this loop
                    // order is what keeps each file's bytes paired with its entry.
                    var buffer = new byte[item.FileSize];

                    if (fs.Read(buffer, 0, buffer.Length) != buffer.Length)
                        throw new InvalidOperationException("文件错误：意外的文件末尾");

                    string path = GetTargetPath(saveTo, item.FileName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllBytes(path, buffer);
                }
            }
        }

        /// <summary>
        /// Resolves fileName under baseFolder, or under the current directory when baseFolder is
        /// empty, and throws when the result lies outside it. With root C:\out, the name ..\a.bmp
        /// resolves to C:\a.bmp, which lacks the C:\out\ prefix and is rejected. The appended
        /// separator stops C:\out2\a.bmp from matching C:\out, and case is ignored in the
        /// comparison.
        /// </summary>
        private static string GetTargetPath(string baseFolder, string fileName)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            string full = Path.GetFullPath(Path.Combine(root, fileName));
            string prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("文件错误：无效的文件名 " + fileName);
            return full;
        }

        public void PackageFolder(string sourceFolder, string saveTo)
        {
            throw new NotSupportedException("不提供打包支持");
        }

        public string Name
        {
            get { return "紫光拼音输入法皮肤格式"; }
        }

        public string Description
        {
            get { return "由于官方自带制作工具，因此不提供打包支持"; }
        }

        public override Image Icon
        {
            get { return Properties.Resources.unispim; }
        }

        public bool SupportsPack
        {
            get { return false; }
        }

        public bool SupportsUnPack
        {
            get { return true; }
        }

        public string DefaultFileExt
        {
            get { return "utm"; }
        }

        public override string Version
        {
            get
            {
                return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            }
        }
    }
}
