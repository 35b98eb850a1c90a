// Example host: does the part of the host program that loads the plug-in, which is not on these
// machines. It describes the plug-in, checks a skin file and unpacks it into a folder.
using System;
using System.Drawing;
using PackageProcessor.Unispim;
using UniversalPackageBuilder.Lib;

namespace Example
{
    class Program
    {
        static int Main(string[] args)
        {
            var plugin = new FileHandler();
            IFileHandler handler = plugin;
            plugin.ActionChanged += (sender, text) => Console.WriteLine("[操作] " + text);
            plugin.ProgressChanged += (sender, text) => Console.WriteLine("[进度] " + plugin.CurrentIndex + "/" + plugin.FileCount + " " + text);

            Image icon = handler.Icon;
            Console.WriteLine(handler.Name + " " + handler.Version + " (*." + handler.DefaultFileExt + ", 图标 " + icon.Width + "x" + icon.Height + ")");
            Console.WriteLine(handler.Description);
            if (args.Length != 2)
            {
                Console.WriteLine("用法: mono example.exe <皮肤文件.utm> <目标文件夹>");
                return 2;
            }

            HeaderVerifyResult result = handler.VerifyFile(args[0]);
            Console.WriteLine("文件识别结果: " + result);
            if (result != HeaderVerifyResult.Recognized)
                return 1;

            try
            {
                handler.Extract(args[0], args[1]);
            }
            catch (Exception ex)
            {
                Console.WriteLine("错误: " + ex.Message);
                return 1;
            }
            return 0;
        }
    }
}
