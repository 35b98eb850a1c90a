/*
 * Parses the index at the start of a skin package: a 4-byte signature, a fixed-width skin name,
 * then up to ten fixed-width entries, each a file name plus a 32-bit size. The signature decides
 * Version, and Version in turn sets both the text encoding and the width of every name field. That
 * is why FileHeader.Read passes both values to each FileItem.ReadNextEntry call. Read leaves the
 * stream after the last entry it parsed, and FileHandler.Extract reads file data from there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PackageProcessor.Unispim
{
    /// <summary>
    /// 用于描述文件 FileItem 条目的结构
    /// </summary>
    class FileItem
    {
        /// <summary>
        /// 读取下一个文件条目
        /// </summary>
        /// <param name="stream">文件流</param>
        /// <param name="version">当前皮肤文件的版本</param>
        /// <param name="encoding">编码</param>
        /// <returns></returns>
        public bool ReadNextEntry(Stream stream, int version, Encoding encoding)
        {
            // Version 1 names take 512 bytes of UTF-16 text, while any other version uses 256
            // bytes in the system default code page.
            byte[] buffer = new byte[256 * (version == 1 ? 2 : 1)]; //文件名，大小 256
            if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
                return false;
            // NUL padding is trimmed from both ends, so an all-zero name field becomes empty and
            // the entry is marked blank.
            this.FileName = encoding.GetString(buffer).Trim(new char[] { '\0' });
            this.IsBlank = FSLib.StringExtract.IsNullOrEmpty(this.FileName); //第一个文件居然是空的。。。

            buffer = new byte[4]; //文件大小明文
            if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
                return false;
            // BitConverter decodes the size in the machine's byte order.
            this.FileSize = BitConverter.ToInt32(buffer, 0);

            return true;
        }

        /// <summary>
        /// 获取文件名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 获取文件大小
        /// </summary>
        public int FileSize { get; set; }

        /// <summary>
        /// 获取当前条目是否为空
        /// </summary>
        public bool IsBlank { get; set; }
    }

    /// <summary>
    /// 用于描述文件 FileHeader 结构
    /// </summary>
    class FileHeader
    {
        /// <summary>
        /// 验证文件的类型。如果符合，返回 true
        /// </summary>
        public bool IsVerifyed
        {
            get
            {
                // Header is null until Read runs, and the length check guarantees ToInt32 has 4
                // bytes to read.
                return this.Header != null && this.Header.Length == 4 &&
                    (BitConverter.ToInt32(this.Header, 0) == FileHeader.StandardHeader1 || BitConverter.ToInt32(this.Header, 0) == FileHeader.StandardHeader2);
            }
        }

        /// <summary>
        /// 将第一版本的文件验证头 336075156 (紫光v2)
        /// </summary>
        public const int StandardHeader1 = 336075156;
        /// <summary>
        /// 将第二版本的文件验证头 336009620 (紫光v3)
        /// </summary>
        public const int StandardHeader2 = 336009620;
        /// <summary>
        /// 获取原始文件头
        /// 验证时用到
        /// </summary>
        public byte[] Header { get; set; }

        /// <summary>
        /// 获取索引列表
        /// </summary>
        public List<FileItem> Items { get; set; }

        /// <summary>
        /// 获取皮肤名
        /// </summary>
        public string SkinName { get; set; }
        /// <summary>
        /// 版本: 1 (v2) 或 2 (v3)
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// 读取索引表
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool Read(Stream stream)
        {
            //文件头
            this.Header = new byte[4];
            if (stream.Read(this.Header, 0, this.Header.Length) != this.Header.Length)
                return false;

            if (!this.IsVerifyed)
                return false;

            int verify = BitConverter.ToInt32(this.Header, 0);
            // IsVerifyed has already ensured one of these two branches matches, so Version is
            // never left at 0 here.
            if (verify == StandardHeader2)
                this.Version = 2;
            else if (verify == StandardHeader1)
                this.Version = 1;

            //第一版本是 Unicode 制作的，但是在第二版本改变了编码
            Encoding encoding = (this.Version == 1 ? Encoding.Unicode : Encoding.Default);

            //皮肤名/作者名
            byte[] buffer = new byte[256 * (this.Version == 1 ? 2 : 1)];
            if (stream.Read(buffer, 0, buffer.Length) != buffer.Length)
                return false;
            this.SkinName = encoding.GetString(buffer).Trim(new char[] { '\0' });

            //上面的都是废话，下面的才是重点
            this.Items = new List<FileItem>(10);
            FileItem item = new FileItem();
            // Parsing stops after ten entries or at the first short read, and Read still returns
            // true with fewer items. A full version 1 index spans 4 + 512 + 10 × (512 + 4) = 5676
            // bytes, and a version 2 index 4 + 256 + 10 × 260 = 2860 bytes.
            while (this.Items.Count < 10 && item.ReadNextEntry(stream, this.Version, encoding))
            {
                this.Items.Add(item);
                // Each entry gets a fresh FileItem so the list holds distinct objects, and the
                // last unused instance is discarded.
                item = new FileItem();
            }

            return true;
        }

    }
}
