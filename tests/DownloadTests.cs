/*
 * Runs whole downloads end to end. Each test writes a fixed 600-byte firmware as an Intel HEX
 * file, drives PelrebexForm through its controls, and compares the file that the robot program
 * wrote at the far end of a VirtualLine with the expected padded image. ModifyRegistry is used
 * both to check what the form records and, in the last test, to start a download from outside the
 * form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using HexInIt;
using Utility.ModifyRegistry;
using Xunit;

namespace PelrebexDownloader.Tests
{
    // Downloads through the stand-in robot on a virtual serial line.
    public class DownloadTests
    {
        static readonly ModifyRegistry registry = new ModifyRegistry();
        /// <summary>
        /// Byte i is i * 7 + i / 256, cut to a byte, so the pages differ even at the same offset: i
        /// = 300 gives 2100 + 1 = 2101, and 2101 mod 256 = 53.
        /// </summary>
        static readonly byte[] firmware = Enumerable.Range(0, 600).Select(i => (byte)(i * 7 + i / 256)).ToArray();
        // Three pages: the data, then 0xFF to the end of the last page.
        static readonly byte[] image = firmware.Concat(Enumerable.Repeat((byte)0xFF, 768 - 600)).ToArray();

        // Writes the firmware as Intel HEX, sixteen bytes a record.
        static string WriteHex(string extension)
        {
            // Each extension reuses one temp file name, so a later call overwrites the earlier
            // file.
            string file = Path.Combine(Path.GetTempPath(), "pelrebex-firmware" + extension);
            IntelHex hex = new IntelHex();
            using (StreamWriter writer = new StreamWriter(file))
            {
                // 600 bytes make 37 full records, up to offset 592, and a last record of 8 bytes;
                // each record's address equals its offset.
                for (int offset = 0; offset < firmware.Length; offset += 16)
                {
                    byte length = (byte)Math.Min(16, firmware.Length - offset);
                    // The rest of the firmware is passed, but NewRecord copies only the first
                    // length bytes.
                    hex.NewRecord(0, (ushort)offset, firmware.Skip(offset).ToArray(), length);
                    hex.Write(writer);
                }
                hex.NewRecord(1, 0, new byte[0], 0);
                hex.Write(writer);
            }
            return file;
        }

        static void PickPort(Form form, string port)
        {
            // The form fills the port list on a click, so the click must come first, or IndexOf
            // returns -1 and the selection is cleared.
            ComboBox ports = Forms.ClickPortList(form);
            ports.SelectedIndex = ports.Items.IndexOf(port);
        }

        [Fact]
        public void PlainHexToAPortPickedFromTheList()
        {
            using (VirtualLine line = new VirtualLine(0, true))
            using (Form form = Forms.Open())
            {
                Forms.Find<TextBox>(form, "Lb_Address").Text = WriteHex(".hex");
                PickPort(form, line.Port);
                Forms.Find<ComboBox>(form, "cmb_baudrate").SelectedItem = "57600";
                Forms.Download(form);

                Assert.Equal("Downloaded Successfully", Forms.Status(form));
                // The form stores 10 in Status alongside the success message, and saves the port
                // it used as User_Com.
                Assert.Equal("10", registry.Read("Status"));
                Assert.Equal(line.Port, registry.Read("User_Com"));
                Assert.Equal(image, line.WaitForImage());
            }
        }

        // A robot that goes before the handshake ends, one that sends only zeros, and one that
        // answers the form's 0x55 with neither 0x5E nor 0x00.
        [Theory]
        [InlineData("SYSTEM:printf 9; head -c2 >/dev/null")]
        [InlineData("OPEN:/dev/zero")]
        [InlineData("SYSTEM:printf 9; head -c2 >/dev/null; printf U; head -c1 >/dev/null; printf A; cat >/dev/null")]
        public void AFailedHandshakeIsReportedAndFreesThePort(string device)
        {
            // The socat address takes the robot's end; printf 9 writes byte 0x39, the robot
            // program's idle announcement, so the form goes on into the handshake.
            using (VirtualLine line = new VirtualLine(0, false, device))
            using (Form form = Forms.Open())
            {
                Forms.Find<TextBox>(form, "Lb_Address").Text = WriteHex(".hex");
                PickPort(form, line.Port);
                Forms.Download(form);

                Button download = Forms.Find<Button>(form, "btn_Download");
                // Status holds 20, and the button is enabled with its idle label again.
                Assert.Equal("20", registry.Read("Status"));
                Assert.True(download.Enabled);
                Assert.Equal("Download", download.Text);
            }
        }

        [Fact]
        public void PbothexFromTheHexCConversionGivesTheSameImage()
        {
            using (VirtualLine line = new VirtualLine(0, true))
            using (Form form = Forms.Open())
            {
                TextBox address = Forms.Find<TextBox>(form, "Lb_Address");
                address.Text = WriteHex(".hex-c");
                // For a .hex-c file this first click only writes a .pbothex beside it, so no port
                // is needed yet.
                Forms.Download(form);
                address.Text = Path.ChangeExtension(address.Text, "pbothex");
                PickPort(form, line.Port);
                Forms.Download(form);

                Assert.Equal("Downloaded Successfully", Forms.Status(form));
                // The converted file must give the same image as the plain .hex download.
                Assert.Equal(image, line.WaitForImage());
            }
        }

        [Fact]
        public void AutoSearchFindsTheRobotsPort()
        {
            // Only port 0 has a robot, so the search must pass over the silent port 1.
            using (VirtualLine line = new VirtualLine(0, true))
            using (VirtualLine silent = new VirtualLine(1, false))
            using (Form form = Forms.Open())
            {
                Forms.Find<TextBox>(form, "Lb_Address").Text = WriteHex(".hex");
                Forms.Find<ComboBox>(form, "cmb_com").Text = "Auto Search";
                Forms.Download(form);

                Assert.Equal("Downloaded Successfully", Forms.Status(form));
                // The port that the search found is written back into cmb_com.
                Assert.Equal(line.Port, Forms.Find<ComboBox>(form, "cmb_com").Text);
                Assert.Equal(image, line.WaitForImage());
            }
        }

        [Fact]
        public void AutoSearchWithNothingAnsweringFindsNoRobot()
        {
            using (VirtualLine silent = new VirtualLine(1, false))
            using (Form form = Forms.Open())
            {
                Forms.Find<TextBox>(form, "Lb_Address").Text = WriteHex(".hex");
                Forms.Find<ComboBox>(form, "cmb_com").Text = "Auto Search";
                Forms.Download(form);

                Assert.Equal("No Pbots found!", Forms.Status(form));
            }
        }

        [Fact]
        public void AnotherProcessStartsADownloadThroughTheRegistry()
        {
            using (VirtualLine line = new VirtualLine(0, true))
            {
                // Written before the form opens, because the form reads these values at start.
                registry.Write("User_address", WriteHex(".hex"));
                registry.Write("User_Com", line.Port);
                using (Form form = Forms.Open())
                {
                    // Let the forms of earlier tests finish closing, so that only this one polls.
                    Stopwatch watch = Stopwatch.StartNew();
                    // DoEvents pumps this thread's messages so that the form's timers run while
                    // the test waits.
                    while (watch.ElapsedMilliseconds < 500)
                    {
                        Application.DoEvents();
                    }
                    registry.Write("Download", "1");
                    watch.Restart();
                    // Gives up after 30 seconds, and the asserts below then fail.
                    while (registry.Read("Status") != "10" && watch.Elapsed.TotalSeconds < 30)
                    {
                        Application.DoEvents();
                    }
                    Assert.Equal("Downloaded Successfully", Forms.Status(form));
                    // The form sets Download back to 0 once it has handled the request.
                    Assert.Equal("0", registry.Read("Download"));
                    Assert.Equal("10", registry.Read("Status"));
                    Assert.Equal(image, line.WaitForImage());
                }
            }
        }
    }
}
