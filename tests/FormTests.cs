/*
 * Checks the form's behaviour short of a full download: restoring and saving settings in the
 * registry, choosing a firmware file by version, default folder or file dialog, listing serial
 * ports, converting a .hex-c file, and the checks that Download makes before it uses a port. Each
 * test opens its own form and reads the outcome from its controls and through ModifyRegistry.
 * Several tests write registry values first, because the form reads them when it opens.
 */
using System.Collections;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Utility.ModifyRegistry;
using Xunit;

namespace PelrebexDownloader.Tests
{
    public class FormTests
    {
        static readonly ModifyRegistry registry = new ModifyRegistry();
        /// <summary>
        /// The tests compare against this exact string, backslash separators included.
        /// </summary>
        static readonly string firmwares = Directory.GetCurrentDirectory() + @"\firmwares\";

        [Fact]
        public void StartRestoresPathAndPortAndSetsStatusIdle()
        {
            registry.Write("User_address", "/tmp/saved.pbothex");
            registry.Write("User_Com", "/dev/ttyUSB5");
            // Status is set to 10 first, so reading 0 later shows that the form reset it when it
            // opened.
            registry.Write("Status", "10");
            using (Form form = Forms.Open())
            {
                Assert.Equal("/tmp/saved.pbothex", Forms.Find<TextBox>(form, "Lb_Address").Text);
                Assert.Equal("/dev/ttyUSB5", Forms.Find<ComboBox>(form, "cmb_com").Text);
                Assert.Equal("0", registry.Read("Status"));
            }

            // Empty saved values make the form fall back to the working folder plus a backslash,
            // and to Auto Search.
            registry.Write("User_address", "");
            registry.Write("User_Com", "");
            using (Form form = Forms.Open())
            {
                Assert.Equal(Directory.GetCurrentDirectory() + @"\", Forms.Find<TextBox>(form, "Lb_Address").Text);
                Assert.Equal("Auto Search", Forms.Find<ComboBox>(form, "cmb_com").Text);
            }
        }

        [Fact]
        public void SelectByVersionSetsAndSavesThatVersionsFile()
        {
            string[] files =
            {
                "pelrebex-firmware-ver-1.1.64-tt-motor+speaker.pbothex",
                "pelrebex-firmware-ver-1.1.62-tt-motor+speaker.pbothex",
                "pelrebex-firmware-ver-1.1.46-tt-motor+speaker.pbothex",
                "pelrebex-firmware-ver-1.1.46-yellow-motor+speaker.pbothex",
                "pelrebex-firmware-ver-1.1.46-yellow-motor+buzzer.pbothex",
                "pelrebex-firmware-ver-1.1.46-black-motor+speaker.pbothex",
                "pelrebex-firmware-ver-1.1.46-black-motor+buzzer.pbothex",
            };
            using (Form form = Forms.Open())
            {
                ComboBox versions = Forms.Find<ComboBox>(form, "comboBoxPelrebexVer");
                // Each index of comboBoxPelrebexVer must map to files[i] in this order; setting
                // SelectedIndex without a click already updates both the text box and
                // User_address.
                for (int i = 0; i < files.Length; i++)
                {
                    versions.SelectedIndex = i;
                    Assert.Equal(firmwares + files[i], Forms.Find<TextBox>(form, "Lb_Address").Text);
                    Assert.Equal(firmwares + files[i], registry.Read("User_address"));
                }
            }
        }

        [Fact]
        public void DefaultFolderSetsAndSavesTheFirmwareFolder()
        {
            using (Form form = Forms.Open())
            {
                // The path becomes the firmwares folder itself, not a file in it.
                Forms.Find<Button>(form, "buttonReset").PerformClick();
                Assert.Equal(firmwares, Forms.Find<TextBox>(form, "Lb_Address").Text);
                Assert.Equal(firmwares, registry.Read("User_address"));
            }
        }

        [Fact]
        public void BrowseOpensTheFileDialogAndSavesTheFileChosen()
        {
            string chosen = Path.Combine(Path.GetTempPath(), "chosen.pbothex");
            // The file is created so that the dialog chooses one that exists.
            File.WriteAllText(chosen, ":00000001FF\n");
            using (Form form = Forms.Open())
            {
                // The dialog's name box starts with this path's file name, which the timer uses to
                // find that box.
                Forms.Find<TextBox>(form, "Lb_Address").Text = "/tmp/start.pbothex";
                string[] filters = null;
                // The dialog is modal: answer it from a timer, as a user would.
                Timer timer = new Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    // Any open form other than the main one is taken to be the dialog; until one
                    // appears, the tick returns and the timer keeps running.
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                    if (dialog == null)
                    {
                        return;
                    }
                    timer.Stop();
                    ComboBox[] boxes = dialog.Controls.OfType<ComboBox>().ToArray();
                    // The items of every combo box on the dialog are gathered, which takes in the
                    // file type filters.
                    filters = boxes.SelectMany(box => box.Items.Cast<object>()).Select(item => item.ToString()).ToArray();
                    // Typing the full path and clicking Open closes the dialog with that file.
                    boxes.First(box => box.Text == "start.pbothex").Text = chosen;
                    dialog.Controls.OfType<Button>().First(button => button.Text == "Open").PerformClick();
                };
                timer.Start();
                Forms.Find<Button>(form, "button1").PerformClick();
                // If the dialog never opened, filters stays null and the asserts below fail.
                timer.Dispose();

                Assert.Contains("Pelrebex Hex files (*.Pbothex)", filters);
                Assert.Contains("Hex files (*.hex)", filters);
                Assert.Contains("All files (*.*)", filters);
                Assert.Equal(chosen, Forms.Find<TextBox>(form, "Lb_Address").Text);
                Assert.Equal(chosen, registry.Read("User_address"));
            }
        }

        [Fact]
        public void PortListShowsAutoSearchThenTheSerialPorts()
        {
            // Port 3 has no robot; only its name in the list matters.
            using (VirtualLine line = new VirtualLine(3, false))
            using (Form form = Forms.Open())
            {
                ComboBox ports = Forms.ClickPortList(form);
                // Auto Search comes first, then GetPortNames sorted by name, so the form's list
                // must be in the same order.
                string[] expected = new[] { "Auto Search" }.Concat(SerialPort.GetPortNames().OrderBy(name => name)).ToArray();
                Assert.Equal(expected, ports.Items.Cast<string>());
                Assert.Contains(line.Port, expected);
            }
        }

        [Fact]
        public void HexCIsTurnedIntoPbothexAndNotDownloaded()
        {
            // The output goes beside the source, with the same base name and a .pbothex extension.
            string folder = Path.Combine(Path.GetTempPath(), "pelrebex-hexc");
            Directory.CreateDirectory(folder);
            string source = Path.Combine(folder, "firmware.hex-c");
            File.WriteAllText(source,
                ":020000040000FA\n" +
                ":10000000101112131415161718191A1B1C1D1E1F78\n" +
                ":04001000AA5500FFEE\n" +
                ":00000001FF\n");
            registry.Write("Status", "0");
            using (Form form = Forms.Open())
            {
                Forms.Find<TextBox>(form, "Lb_Address").Text = source;
                // No port is picked: for a .hex-c file Download only converts, yet it reports
                // success.
                Forms.Download(form);
                Assert.Equal("Downloaded Successfully", Forms.Status(form));
            }
            // The extended address and end records come out unchanged, while the data records keep
            // their lengths and addresses but get new data bytes and checksums.
            Assert.Equal(new[]
            {
                ":020000040000FA",
                ":1000000010101010101010101010101010101010F0",
                ":04001000BA4412ECF0",
                ":00000001FF",
            }, File.ReadAllLines(Path.Combine(folder, "firmware.pbothex")));
        }

        [Fact]
        public void DownloadChecksFileAndPortFirst()
        {
            // A record, then a line that is not one.
            string broken = Path.Combine(Path.GetTempPath(), "broken.hex");
            // The first line is a valid record, so the file check has to read past it to find the
            // bad line.
            File.WriteAllText(broken, ":04001000AA5500FFEE\nfirmware\n:00000001FF\n");
            string hex = Path.Combine(Path.GetTempPath(), "checks.hex");
            // A valid file lets the later checks get as far as the port.
            File.WriteAllText(hex, ":04001000AA5500FFEE\n:00000001FF\n");
            using (Form form = Forms.Open())
            {
                TextBox address = Forms.Find<TextBox>(form, "Lb_Address");
                // The checks run in order: file path, file content, empty port, unknown port name;
                // each step fixes the previous fault so that the next check is reached.
                address.Text = "";
                Forms.Download(form);
                Assert.Equal("Select a Hex file", Forms.Status(form));

                address.Text = broken;
                // A bad file opens a message box, which DownloadPastMessageBox closes, and leaves
                // the same status as an empty path.
                Forms.DownloadPastMessageBox(form);
                Assert.Equal("Select a Hex file", Forms.Status(form));

                address.Text = hex;
                ComboBox ports = Forms.ClickPortList(form);
                ports.Text = "";
                Forms.Download(form);
                Assert.Equal("Select a Port Name", Forms.Status(form));

                // Windows clears the list's selection when a name is typed; Mono's ComboBox does not.
                ports.SelectedIndex = -1;
                // No virtual line uses port 42, so this name is not in the list.
                ports.Text = "/dev/ttyUSB42";
                Forms.Download(form);
                Assert.Equal("Select a COM Port", Forms.Status(form));
            }
        }
    }
}
