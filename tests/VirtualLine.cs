using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace PelrebexDownloader.Tests
{
    // A virtual serial line made with socat. Port is linked where SerialPort.GetPortNames looks;
    // the stand-in robot, where asked for, answers on the other end and writes the image that it
    // receives to Image. A socat address given as device takes the other end instead.
    sealed class VirtualLine : IDisposable
    {
        public readonly string Port;
        public readonly string Image;
        private readonly string robotEnd;
        private readonly Process socat;
        private readonly Process robot;

        public VirtualLine(int number, bool withRobot, string device = null)
        {
            Port = "/dev/ttyUSB" + number;
            robotEnd = Path.Combine(Path.GetTempPath(), "pelrebex-robot" + number);
            Image = robotEnd + ".bin";
            File.Delete(Image);
            socat = Start("socat", $"-t0 \"{device ?? $"PTY,link={robotEnd},raw,echo=0"}\" PTY,link={Port},raw,echo=0");
            for (int i = 0; i < 100 && !(File.Exists(Port) && (device != null || File.Exists(robotEnd))); i++)
            {
                Thread.Sleep(50);
            }
            if (withRobot)
            {
                robot = Start("mono", $"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "robot.exe")} {robotEnd} {Image}");
                robot.StandardOutput.ReadLine();
            }
        }

        static Process Start(string file, string arguments)
        {
            return Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        public byte[] WaitForImage()
        {
            for (int i = 0; i < 100 && !File.Exists(Image); i++)
            {
                Thread.Sleep(50);
            }
            Thread.Sleep(100);
            return File.ReadAllBytes(Image);
        }

        public void Dispose()
        {
            foreach (Process process in new[] { robot, socat })
            {
                if (process != null && !process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            File.Delete(Port);
            File.Delete(robotEnd);
        }
    }
}
