/*
 * Tests the skin file plug-in with xUnit. Each test builds a skin file with WriteSkin in a
 * temporary folder. It then calls VerifyFile, Extract or the describing members and checks the
 * results, the files written and the texts raised through ActionChanged and ProgressChanged. xUnit
 * creates a new instance for each test, so every test gets its own folder and its own FileHandler,
 * and Dispose deletes that folder afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using UniversalPackageBuilder.Lib;
using Xunit;

namespace PackageProcessor.Unispim.Tests
{
    public class FileHandlerTests : IDisposable
    {
        /// <summary>
        /// These are the two headers that count as recognized. Layout1 makes WriteSkin write UTF-16
        /// names in 512-byte fields; any other header gives 256-byte fields in Encoding.Default.
        /// </summary>
        const int Layout1 = 336075156;
        const int Layout2 = 336009620;

        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        readonly FileHandler plugin = new FileHandler();

        public void Dispose()
        {
            // The delete is recursive, so folders created by Extract are removed along with the
            // skin files.
            Directory.Delete(this.root, true);
        }

        /// <summary>
        /// 写出皮肤文件：文件头、皮肤名、10 个索引槽（名称, 内容 成对给出），再去掉末尾 cut 个字节
        /// </summary>
        string WriteSkin(int header, int cut, params string[] namesAndData)
        {
            Encoding encoding = header == Layout1 ? Encoding.Unicode : Encoding.Default;
            // Slot 0 holds the skin name and gets no length field. The given name/data pairs fill
            // the next slots, empty strings pad the rest up to 10 index slots, and Take(22) drops
            // any extra pairs.
            var slots = new[] { "皮肤", null }.Concat(namesAndData).Concat(Enumerable.Repeat("", 20)).Take(22).ToArray();
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(header);
            for (int i = 0; i < 22; i += 2)
            {
                // The field starts zero-filled, so a shorter name is followed by zero bytes. A
                // name too long for the field makes GetBytes throw.
                byte[] field = new byte[header == Layout1 ? 512 : 256];
                encoding.GetBytes(slots[i], 0, slots[i].Length, field, 0);
                writer.Write(field);
                if (i > 0)
                    writer.Write(slots[i + 1].Length);
            }
            // The data is written as ASCII, so each length written above, which is a char count,
            // equals its byte count.
            writer.Write(Encoding.ASCII.GetBytes(string.Concat(slots.Skip(3).Where((s, i) => i % 2 == 0))));
            string path = Path.Combine(this.root, Guid.NewGuid().ToString("N") + ".utm");
            File.WriteAllBytes(path, stream.ToArray().Take((int)stream.Length - cut).ToArray());
            return path;
        }

        [Fact]
        public void VerifyFile_RecognizesBothLayoutsOnly()
        {
            IFileHandler handler = this.plugin;
            Assert.Equal(HeaderVerifyResult.Recognized, handler.VerifyFile(this.WriteSkin(Layout1, 0)));
            Assert.Equal(HeaderVerifyResult.Recognized, handler.VerifyFile(this.WriteSkin(Layout2, 0)));
            Assert.Equal(HeaderVerifyResult.Unrecognized, handler.VerifyFile(this.WriteSkin(Layout2 + 1, 0)));
            // A Layout2 file with empty data is 4 + 11×256 + 10×4 = 2860 bytes. Cutting 2349
            // leaves 511 bytes, which must give Unknown rather than Unrecognized.
            Assert.Equal(HeaderVerifyResult.Unknown, handler.VerifyFile(this.WriteSkin(Layout2, 2860 - 511)));
        }

        [Fact]
        public void Extract_Layout2_WritesFilesAndReportsProgress()
        {
            string skin = this.WriteSkin(Layout2, 0, "", "", "sub/c.bmp", "CCCC", "d.txt", "ddd");
            string output = Path.Combine(this.root, "out");
            var actions = new List<string>();
            var progress = new List<string>();
            this.plugin.ActionChanged += (sender, text) => actions.Add(text);
            this.plugin.ProgressChanged += (sender, text) => progress.Add(this.plugin.CurrentIndex + "/" + this.plugin.FileCount + " " + text);

            ((IFileHandler)this.plugin).Extract(skin, output);

            Assert.Equal("CCCC", File.ReadAllText(Path.Combine(output, "sub", "c.bmp")));
            Assert.Equal("ddd", File.ReadAllText(Path.Combine(output, "d.txt")));
            Assert.Equal(2, Directory.GetFiles(output, "*", SearchOption.AllDirectories).Length);
            Assert.Equal(new[] { "正在读取文件索引...", "【信息】 皮肤名：皮肤 (版本特征码：336009620)" }, actions);
            // The first progress report comes at index 0, before any entry. After that there is
            // one report per slot, 1 through 10, and empty slots report empty text and write no
            // file.
            Assert.Equal(new[] { "0/10 正在释放文件", "1/10 ", "2/10 sub/c.bmp", "3/10 d.txt", "4/10 " }, progress.Take(5));
            // 1 start report plus 10 slot reports gives 11.
            Assert.Equal(11, progress.Count);
            Assert.Equal(new FileInfo(skin).Length, this.plugin.FileLength);
        }

        [Fact]
        public void Extract_Layout1_ReadsUnicodeNames()
        {
            this.plugin.Extract(this.WriteSkin(Layout1, 0, "图片/一.bmp", "one", "二.ini", "two"), this.root);

            Assert.Equal("one", File.ReadAllText(Path.Combine(this.root, "图片", "一.bmp")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(this.root, "二.ini")));
        }

        [Fact]
        public void Extract_RefusesBadFiles()
        {
            string output = Path.Combine(this.root, "out");
            Assert.Throws<InvalidOperationException>(() => this.plugin.Extract(this.WriteSkin(Layout1 + 1, 0, "x", "x"), output));
            // Cutting one byte removes the last byte of "xx", so the stored length runs past the
            // end of the file.
            Assert.Throws<InvalidOperationException>(() => this.plugin.Extract(this.WriteSkin(Layout2, 1, "x", "xx"), output));
            Assert.Throws<InvalidOperationException>(() => this.plugin.Extract(this.WriteSkin(Layout2, 0, "../x", "x"), output));
            // This lands in a sibling folder whose path begins with the same text as the output
            // path, and it must be refused just like "../x".
            Assert.Throws<InvalidOperationException>(() => this.plugin.Extract(this.WriteSkin(Layout2, 0, "../out2/x", "x"), output));
            // Only the .utm files may exist under root, so each refusal must happen before any
            // file is written.
            Assert.Equal(Directory.GetFiles(this.root, "*.utm"), Directory.GetFiles(this.root, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void DescribesItself()
        {
            IFileHandler handler = this.plugin;
            Assert.False(string.IsNullOrEmpty(handler.Name + handler.Description));
            Assert.IsAssignableFrom<Image>(handler.Icon);
            Assert.Equal("utm", handler.DefaultFileExt);
            Assert.True(handler.SupportsUnPack);
            // Version must equal the file version of the plug-in assembly.
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(FileHandler).Assembly.Location).FileVersion, handler.Version);
        }

        [Fact]
        public void RefusesPacking()
        {
            IFileHandler handler = this.plugin;
            Assert.False(handler.SupportsPack);
            Assert.Throws<NotSupportedException>(() => handler.PackageFolder(this.root, Path.Combine(this.root, "p.utm")));
        }
    }
}
