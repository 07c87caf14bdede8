/*
 * Loads an Intel hex firmware image and sends it in 256-byte pages over a serial port to a device
 * bootloader, driven by the Download button or by a "Download" registry value polled in the
 * background. _Start calls Open_filehex, which uses _HexRead to fill Ex_Flash and _cnt. It then
 * picks a port, either by Ping on each port in auto search or from the combo box, and
 * OpenComPortAndDownload pulses DTR before running _Download's handshake state machine and page
 * transfer. onFinish closes the port and resets the shared fields. A ".hex-c" input is instead
 * rewritten as an XOR-masked ".pbothex" copy, and nothing is downloaded.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using Utility.ModifyRegistry;
using HexInIt;
using System.Management;
using System.Collections.Generic;
using System.Linq;

namespace TelvaVio
{
    public partial class PelrebexForm : Form
    {
        /// <summary>
        /// Port used for both auto search and download. Each new attempt closes and replaces it,
        /// and onFinish closes it and sets it to null.
        /// </summary>
        public SerialPort SD_Com;
        private IntelHex _Hex = new IntelHex();
        private StreamReader _PSR = null;
        private StreamWriter _PSW = null;
        private IntelHexStructure _record;
        private ModifyRegistry _registry = new ModifyRegistry();
        /// <summary>
        /// Scratch bytes for sending. Indices 0 and 1 carry handshake bytes and the page count, 2
        /// and 3 the page number, 4 the byte sent after each page, and 9 the end marker.
        /// </summary>
        private byte[] _data = new byte[10];
        private byte[] _pageBuffer = new byte[256];
        /// <summary>
        /// Holds only the data bytes of type-0 records, appended in file order. Record addresses
        /// are not used, so two 16-byte records at 0x0000 and 0x1000 become image bytes 0 to 31.
        /// </summary>
        private List<byte> Ex_Flash = new List<byte>();
        private string[] _com = new string[10];
        private bool _status;
        private bool _pelrebexFound;
        /// <summary>
        /// Set on a successful download and at the end of a ".hex-c" conversion. onFinish reads it
        /// and clears it.
        /// </summary>
        bool finish = false;
        private bool Incomplete = false;
        private bool _handshakeFailed = false;
        /// <summary>
        /// Number of open-and-ping attempts made on each port during auto search.
        /// </summary>
        private byte Try_Num = 2;
        private byte _numOfRetries = 0;
        /// <summary>
        /// Counts zero bytes received in a row during the handshake. The third one in a row sends
        /// the state machine back to state 0.
        /// </summary>
        private byte _numOfZeros = 0;
        private byte _inp = 0;
        /// <summary>
        /// Number of bytes in Ex_Flash, where zero means no image is loaded. Open_filehex reads the
        /// file only while this is zero, and _Start downloads only while it is not. onFinish sets
        /// it back to zero, so each start after a finished run rereads the file.
        /// </summary>
        private int _cnt = 0;
        /// <summary>
        /// State of _Download: 0 waits for the device, 1 follows sending 0x53 0xF5, 2 has seen
        /// 0x55, 3 waits for the reply to 0x55, 4 sends the page count, 5 waits for 0x3F, and 6
        /// sends pages.
        /// </summary>
        private byte state = 0x00;
        private int _padStart = 0;
        private int _page = 0;
        /// <summary>
        /// Index of the last page, equal to _cnt / 256. It also serves as the progress bar maximum.
        /// </summary>
        private int _lastPage = 0;
        /// <summary>
        /// Last SelectedIndex of cmb_com. It starts at 0, so a port name restored from the registry
        /// passes _Start's -1 check before any item has been picked.
        /// </summary>
        private int _portIndex = 0;
        /// <summary>
        /// True while a ".hex-c" file is converted. _HexRead then writes a masked copy, and _Start
        /// skips the download.
        /// </summary>
        private bool encryptorMode = false;
        /// <summary>
        /// False only for a ".hex" file. It decides whether the last-page padding is XOR-masked and
        /// whether bit 7 of the sent page count is set.
        /// </summary>
        private bool encryptLastPage = false;

        public PelrebexForm()
        {
            InitializeComponent();

            // _Download later writes "5" to this value, and onFinish writes "20" on failure or
            // "10" on success.
            _registry.Write("Status", "0");
            Lb_Address.Text = _registry.Read("User_address");
            if (string.IsNullOrEmpty(Lb_Address.Text))
            {
                try
                {
                    // Uses the process working directory, which is not necessarily the folder of
                    // the executable.
                    Lb_Address.Text = Directory.GetCurrentDirectory() + @"\";
                }
                catch
                {
                    Lb_Address.Text = @"C:\";
                }
            }

            // Clear COM set up.
            cmb_com.Items.Clear();

            // Restore the last user COM set up.
            cmb_com.Text = _registry.Read("User_Com");
            // The combo's list was just emptied, so it holds only this text until a click runs
            // cmb_com_AddValidPorts.
            if (string.IsNullOrEmpty(cmb_com.Text))
            {
                // This exact text, without trailing dots, is what _Start and cmb_com_AddValidPorts
                // compare against to choose auto search.
                cmb_com.Text = "Auto Search";
            }
            // Works because the designer lists "115200". _Start and _Download read the baud rate
            // from this combo's text.
            cmb_baudrate.SelectedItem = "115200";
        }

        private void PelrebexForm_Load(object sender, EventArgs e)
        {
            // Set the window title to the Pelrebex Downloader program name and version.
            try
            {
                System.Reflection.AssemblyName assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                // The title comes from the executing assembly's name and version.
                this.Text = $"{assemblyName.Name} {assemblyName.Version}";
            }
            catch
            {
                // Use default title.
                this.Text = "Pelrebex Downloader";
            }

            // Allow selection by .pbothex extension
            lfd.Filter = "Pelrebex Hex files (*.Pbothex)|*.Pbothex|Hex files (*.hex)|*.hex|All files (*.*)|*.*";

            // Start background task
            new Action(() =>
            {
                // Runs on a thread-pool thread through the delegate's BeginInvoke and checks every
                // 100 ms for a "Download" registry value of "1". Invoke runs the check and _Start
                // on the UI thread, where the controls may be touched. The value is reset to "0"
                // before _Start, so one request starts one run.
                while (true)
                {
                    try
                    {
                        this.Invoke(new Action(() =>
                        {
                            if (_registry.Read("Download") == "1")
                            {
                                _registry.Write("Download", "0");
                                _Start();
                            }
                        }));
                    }
                    catch
                    { }

                    // The loop has no exit. Exceptions from Invoke, such as after the form is
                    // closed, are swallowed and polling goes on.
                    System.Threading.Thread.Sleep(100);
                }
            }).BeginInvoke(null, null);
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            
            // Starting values, replaced below when Lb_Address or the saved "User_address" holds a
            // path.
            lfd.FileName = "*.pbothex";
            lfd.InitialDirectory = Directory.GetCurrentDirectory() + @"\";

            string sfd;
            try
            {
                // Set initial directory to the last used directory, if there is one.
                sfd = Lb_Address.Text;
                if (string.IsNullOrEmpty(sfd))
                {
                    sfd = _registry.Read("User_address");
                }
                if (string.IsNullOrEmpty(sfd))
                {
                    // Default is same directory as the executable.
                    lfd.InitialDirectory = Directory.GetCurrentDirectory();
                }

                // A file path exists. Set the selected file and folder.
                lfd.FileName = Path.GetFileName(sfd);
                // Path methods throw on characters that are invalid in a path. That lands in the
                // catch, which keeps the starting values.
                lfd.InitialDirectory = Path.GetDirectoryName(sfd);
            }
            catch
            {
                //Default Path
                sfd = @"C:\*.pbothex";
            }

            // The dialog result is not checked here. An accepted file is handled by lfd_FileOk.
            lfd.ShowDialog();
        }

        // Returns a map of port names to port descriptions for all COM ports present.
        private Dictionary<string, string> GetComPortDescriptions()
        {
            Dictionary<string, string> portDescriptions = new Dictionary<string, string>();
            // The WQL LIKE pattern keeps only Plug and Play devices whose name contains "(COM".
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    string fullName = queryObj["Name"]?.ToString();
                    if (!string.IsNullOrEmpty(fullName) && fullName.Contains("COM"))
                    {
                        // For a name such as "USB Serial Device (COM3)", startIdx points at the
                        // "C" after the last "(" and endIdx at the final ")", which gives "COM3".
                        int startIdx = fullName.LastIndexOf("(COM") + 1;
                        int endIdx = fullName.LastIndexOf(")");

                        string portName = fullName.Substring(startIdx, endIdx - startIdx);
                        // A later device with the same port name overwrites the earlier
                        // description.
                        portDescriptions[portName] = fullName;
                    }
                }
            }
            return portDescriptions;
        }

        // Returns a sorted list of all valid ports present that we can use, naively filtering out Bluetooth serial ports.
        private List<string> GetValidPortNames()
        {
            var allPorts = new List<string>();
            // The port list comes from SerialPort.GetPortNames, and the HashSet drops duplicate
            // names. WMI descriptions only serve to filter it.
            var openPorts = new HashSet<string>(SerialPort.GetPortNames());
            var portDescriptions = GetComPortDescriptions();

            foreach (var portName in openPorts)
            {
                if (portDescriptions.ContainsKey(portName))
                {
                    // Lowercasing makes the "bluetooth" match case-insensitive.
                    if (!portDescriptions[portName].ToLower().Contains("bluetooth"))
                    {
                        // Port description present and does not contain "bluetooth".
                        allPorts.Add(portName);
                    }
                }
                else
                {
                    // No port description present, add the port anyway.
                    allPorts.Add(portName);
                }
            }

            // Sort the port names.
            allPorts.Sort();

            // The list is sorted by default string comparison, so "COM10" comes before "COM2".
            // _Start's auto search walks it from the end.
            return allPorts;
        }

        // Finds all valid ports present that we can use, naively filtering out Bluetooth serial ports, and populate
        // the connection combo box with them.
        private void cmb_com_AddValidPorts()
        {
            // Get all valid ports.
            var allPorts = new List<string>(GetValidPortNames());

            // Get port name items currently in the dropdown.
            List<string> dropdownItemPorts = new List<string>();
            // The current items minus "Auto Search" are compared in order with the new list. The
            // list is rebuilt only when content or order differ, so a click with nothing changed
            // keeps the selection.
            foreach (var item in cmb_com.Items)
            {
                string portName = item.ToString();
                if (portName != "Auto Search")
                {
                    dropdownItemPorts.Add(portName);
                }
            }

            // Update the dropdown if there is a difference.
            if (!allPorts.SequenceEqual(dropdownItemPorts))
            {
                cmb_com.Items.Clear();
                // "Auto Search" is always the first item, ahead of the sorted ports.
                cmb_com.Items.Add("Auto Search");
                cmb_com.Items.AddRange(allPorts.ToArray());

                // If previously selected port is still valid, keep it in use.
                if (cmb_com.Text != "" && cmb_com.Items.Contains(cmb_com.Text))
                {
                    // Setting SelectedItem raises SelectedIndexChanged when the index changes,
                    // which updates _portIndex.
                    cmb_com.SelectedItem = cmb_com.Text;
                }
                else
                {   // Otherwise use "Auto Search" mode.
                    cmb_com.SelectedItem = "Auto Search";
                }
            }
        }

        /// <summary>
        /// Refreshes the port list each time the combo box is clicked.
        /// </summary>
        private void cmb_com_Click(object sender, EventArgs e)
        {
            cmb_com_AddValidPorts();
        }

        private void btn_Download_Click(object sender, EventArgs e)
        {
            // Same entry point as the registry-triggered start in PelrebexForm_Load.
            _Start();
        }

        private void lfd_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Lb_Address.Text = lfd.FileName;
            // Saved right away, so the constructor restores this path on the next run.
            _registry.Write("User_address", Lb_Address.Text);
        }

        private void cmb_com_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Typed text leaves the index at -1, which _Start rejects.
            _portIndex = cmb_com.SelectedIndex;
        }

        private void Open_filehex()
        {
            // An image already loaded stays in place until onFinish or the connection-failure path
            // in _Start clears _cnt. Until then, a changed path is not reread.
            if (_cnt == 0)
            {
                try
                {
                    string text = Lb_Address.Text;
                    if (string.IsNullOrEmpty(text))
                    {
                        text = lfd.FileName;
                    }
                    _PSR = new StreamReader(text);
                    string ext = Path.GetExtension(text).ToLower();
                    // The extension is lowercased first, so ".HEX-C" also counts. The output goes
                    // beside the input with the extension replaced, for example "fw.hex-c" becomes
                    // "fw.pbothex".
                    if (ext == ".hex-c")
                    {
                        encryptorMode = true;
                        text = Path.ChangeExtension(text, "pbothex");
                        _PSW = new StreamWriter(text);
                    }
                    else
                    {
                        encryptorMode = false;
                        // Every extension other than ".hex", including ".pbothex" and any file
                        // picked with the all-files filter, sets encryptLastPage.
                        if (ext == ".hex")
                        {
                            encryptLastPage = false;
                        }
                        else
                        {
                            encryptLastPage = true;
                        }
                    }

                    try
                    {
                        _registry.Write("User_address", Lb_Address.Text);
                        Ex_Flash.Clear();
                        // Reads one record per pass until _HexRead leaves _record null.
                        while (true)
                        {
                            _HexRead();
                            if (_record != null)
                            {
                                lfd.Dispose();
                            }
                            else
                            {
                                // Got end of file
                                if (encryptorMode)
                                {
                                    // Closing the writer completes the ".pbothex" copy. onFinish
                                    // then reports success and resets _cnt to zero, so _lastPage
                                    // below becomes 0, and _Start, seeing encryptorMode, sends
                                    // nothing.
                                    if (_PSW != null)
                                    {
                                        _PSW.Close();
                                        _PSW = null;
                                    }
                                    finish = true;
                                    onFinish();
                                }
                                break;
                            }
                        }

                        // Integer division rounds down, so _lastPage is the index of the last page,
                        // not the number of pages.
                        _lastPage = _cnt / 256;
                        if (_PSR != null)
                        {
                            _PSR.Close();
                            _PSR = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        // Drops the part that was read, so no partial image is downloaded.
                        _cnt = 0;
                        Ex_Flash.Clear();
                        if (_PSR != null)
                        {
                            _PSR.Close();
                            _PSR = null;
                        }
                        if (_PSW != null)
                        {
                            _PSW.Close();
                            _PSW = null;
                        }
                    }
                }
                catch (Exception ex2)
                {
                    // Reached when opening the input or output fails, for example a missing file
                    // or the folder path set by "Default Folder". _cnt stays zero, so _Start
                    // reports that no hex file is selected.
                    MessageBox.Show(ex2.Message);
                    if (_PSR != null)
                    {
                        _PSR.Close();
                        _PSR = null;
                    }
                    if (_PSW != null)
                    {
                        _PSW.Close();
                        _PSW = null;
                    }
                }
            }
        }

        private void _decryptFile()
        {
        }

        private void _HexRead()
        {
            // _Hex.Read returns one parsed record, or null. _cnt tells an empty or unparsable file
            // apart from one fully read.
            _record = _Hex.Read(_PSR);
            if (_record == null && _cnt == 0)
            {
                tb_status.BackColor = Color.DarkTurquoise;
                tb_status.Text = "Incorrect Hex file";
            }
            else
            {
                if (_record == null && _cnt != 0)
                {
                    tb_status.BackColor = Color.DeepSkyBlue;
                    tb_status.Text = "File Loaded";
                }
                else
                {
                    if (_record.type == 0)
                    {
                        for (byte b = 0; b < _record.dataLen; b += 1)
                        {
                            // The byte goes into Ex_Flash before masking, so the download image
                            // holds the file's bytes as read.
                            Ex_Flash.Add(_record.data[b]);
                            if (encryptorMode)
                            {
                                // The mask is the byte's offset in the whole image modulo 256. For
                                // _cnt = 300 and b = 5 the byte is XORed with 305 % 256 = 49.
                                _record.data[b] ^= (byte)((_cnt + b) % 256);
                            }
                        }
                        _cnt += _record.dataLen;
                    }
                    if (encryptorMode)
                    {
                        if (_record.type == 0)
                        {
                            // Only data records are rebuilt with the masked bytes. Every record,
                            // data or not, then goes through _Hex.Write to the output.
                            _Hex.NewRecord(_record.type, _record.address, _record.data, _record.dataLen);
                        }
                        _Hex.Write(_PSW);
                    }
                }
            }
        }

        private void OpenComPortAndDownload()
        {
            try
            {
                // Shows the chosen port, including one found by auto search.
                cmb_com.Text = SD_Com.PortName;

                // Reads in the handshake wait at most 100 ms before throwing, which _Download
                // counts as a retry.
                SD_Com.ReadTimeout = 100;
                SD_Com.Open();

                // Open and close Com-port to reset the Pelrebex
                SD_Com.DtrEnable = true;

                tb_status.BackColor = Color.DeepSkyBlue;
                tb_status.Text = "Port Opened";
                // While the button reads "Close Port", _Start stops at its "Download" text check,
                // so another trigger cannot start a second run. onFinish restores the text.
                btn_Download.Text = "Close Port";

                // DTR is held low for 100 ms, and the handshake starts 100 ms after it goes high
                // again.
                SD_Com.DtrEnable = false;
                System.Threading.Thread.Sleep(100);
                SD_Com.DtrEnable = true;
                System.Threading.Thread.Sleep(100);

                _Download();
            }
            catch (Exception ex)
            {
                // A failure after the port opened ends the download as failed and closes the port.
                if (SD_Com.IsOpen)
                {
                    Incomplete = true;
                    // onFinish reports the failure and closes the port. The lines below then point
                    // the next start at auto search.
                    onFinish();
                }
                tb_status.BackColor = Color.DarkTurquoise;
                tb_status.Text = ex.Message;
                cmb_com.Text = "Auto Search";
                _registry.Write("User_Com", "");
                Console.Beep();
            }
        }


        /// <summary>
        /// Runs the bootloader handshake and page transfer on the UI thread, so the form does not
        /// repaint until it returns. Needs SD_Com opened and Ex_Flash, _cnt and _lastPage filled by
        /// Open_filehex; if the port is not open it only re-enables the button.
        /// </summary>
        private void _Download()
        {
            // Retry and zero counters start fresh for each run. The state machine relies on
            // onFinish having left state at 0.
            progressBarDownload.Value = 0;
            _numOfRetries = 0;
            _numOfZeros = 0;
            
            if (SD_Com.IsOpen)
            {
                // Free the buffer
                SD_Com.ReadExisting();
                SD_Com.DiscardOutBuffer();

                // The combo's rate is only the starting rate. The handshake may lower it, and the
                // page transfer always runs at 115200.
                SD_Com.BaudRate = Convert.ToInt32(cmb_baudrate.Text);
                _registry.Write("Status", "5");

                // Saves the port for the next session. onFinish also puts this text back into the
                // combo box.
                _registry.Write("User_Com", cmb_com.Text);
                btn_Download.Enabled = false;

                progressBarDownload.Step = 1;
                // Progress runs from 0 to _lastPage, which matches the index of the last page.
                progressBarDownload.Maximum = _lastPage;

                // Repeats the states until finish is set. A handshake failure or an incomplete
                // page transfer leaves through break instead.
                do
                {
                    #region FSM1

                    // FSM to Enter boot mode - modified here to lower speed if unable
                    if (state == 0x00)
                    {
                        try
                        {
                            // Incomplete is cleared at each new attempt and set again on a
                            // timeout, so only the latest attempt's outcome counts.
                            Incomplete = false;
                            _inp = (byte)SD_Com.ReadByte();
                            if (_inp == 0x55)
                            {
                                state = 0x02;
                            }
                        }
                        catch (Exception)
                        {
                            state = 0x00;
                            Incomplete = true;
                            tb_status.BackColor = Color.DarkCyan;
                            tb_status.Text = "Trying to download (" + _numOfRetries + ")";
                            _numOfRetries++;
                        }

                        #region FSM2
                        // Until 0x55 arrives, each received byte gets an answer. 0x39 in state 0
                        // gets 0x53 0xF5, moves to state 1 and pauses 500 ms, while any other byte
                        // is echoed. A third zero byte in a row, or a read timeout, counts a retry
                        // and returns to state 0.
                        while (_inp != 0x55)    // Wait for 0x55 - Start download
                        {
                            if (state == 0x00 && _inp == 0x39)
                            {
                                _data[0] = 0x53;
                                _data[1] = 0xF5;
                                SD_Com.Write(_data, 0, 2);
                                state = 0x01;
                                System.Threading.Thread.Sleep(500);
                            }
                            else
                            {
                                if (_inp == 0x00)
                                {
                                    _numOfZeros++;
                                }
                                else
                                {
                                    _numOfZeros = 0;
                                }

                                // For example, the inputs 0x00, 0x00, 0x00 count 1, 2 and 3. The
                                // third one passes the test, so that zero is not echoed.
                                if (_numOfZeros > 2)
                                {
                                    state = 0x00;
                                    _numOfZeros = 0;
                                    _numOfRetries++;
                                    break;
                                }
                                // Echo the received byte back
                                _data[0] = _inp;
                                SD_Com.Write(_data, 0, 1);
                            }
                            try
                            {
                                _inp = (byte)SD_Com.ReadByte();
                                if (_inp == 0x55)
                                {
                                    state = 0x02;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                                state = 0x00;
                                _numOfRetries++;
                                break;  // No entry to the boot mode
                            }
                        }
                        #endregion FSM2

                        // Checked after each state-0 pass. With two or three retries counted, a
                        // port at 115200 drops to 57600 for the next tries. At four retries the do
                        // loop ends and onFinish reports the failure.
                        if (_numOfRetries >= 4)
                        {
                            _numOfRetries = 0;
                            _handshakeFailed = true; // Download failed. Stop.
                            Incomplete = true;
                            break;
                        }
                        else if (_numOfRetries >= 2)
                        {
                            if (SD_Com.BaudRate == 115200)
                            {
                                SD_Com.BaudRate = 57600;
                            }
                        }
                    }
                    #endregion FSM1

                    #region FSM3
                    if (state == 0x02)
                    {
                        state = 0x03;
                        _data[0] = 0x55;  // Now in Boot Mode 
                        SD_Com.Write(_data, 0, 1);
                    }

                    // A timeout leaves the state at 3, so the next pass of the outer loop reads
                    // again.
                    if (state == 0x03)
                    {
                        try
                        {
                            _inp = (byte)SD_Com.ReadByte();
                            state = 0x04;
                        }
                        catch
                        {
                            state = 0x03;
                        }
                    }

                    // A 0x00 reply is accepted here as well as 0x5E. The test uses the last byte
                    // read, so it can also match a byte left over from an earlier state. Any other
                    // reply counts as a retry and goes back to state 0x00.
                    if (_inp == 0x5E || _inp == 0x00)       // Wait for 0x5E - Entered Boot Mode
                    {
                        if (state == 0x04)
                        {
                            // The page count goes out low byte first. Bit 7 of the high byte marks
                            // a plain .hex file whose last-page padding is not XOR-masked, so
                            // _lastPage must stay below 0x8000. For example, _lastPage = 0x0123 is sent
                            // as 0x23, 0x01, or as 0x23, 0x81 for a .hex file.
                            _data[1] = (byte)(_lastPage >> 8);
                            _data[0] = (byte)_lastPage;

                            if (!encryptLastPage)
                            {
                                _data[1] |= 0x80;
                            }

                            SD_Com.Write(_data, 0, 2);

                            state = 0x05;
                        }
                    }
                    else if (state == 0x04)
                    {
                        // Any other reply in state 4 counts as a retry and starts over at state 0.
                        state = 0x00;
                        _numOfRetries++;
                    }

                    if (state == 0x05)
                    {
                        // This 1-second timeout stays in force for the rest of the run, including
                        // later state-0 reads.
                        SD_Com.ReadTimeout = 1000;
                        // Reads exactly seven bytes. A 0x3F among them selects state 6 and 115200
                        // baud, but a timeout on any of the seven, even after 0x3F, returns to
                        // state 0. Seven bytes with no 0x3F leave the state at 5 for another
                        // round.
                        for (int i = 0; i < 7; i++)
                        {
                            try
                            {
                                _inp = (byte)SD_Com.ReadByte();
                                if (_inp == 0x3F)
                                {
                                    state = 0x06;       // Start to Write Flash
                                    // Switches back to 115200 for the page transfer, even if the
                                    // handshake fell back to 57600.
                                    SD_Com.BaudRate = 115200;
                                }
                            }
                            catch
                            {
                                state = 0x00;
                                break;
                            }
                        }

                    }
                    #endregion FSM3

                    #region FSM4
                    if (state == 0x06)
                    {
                        tb_status.BackColor = Color.DeepSkyBlue;
                        tb_status.Text = "Downloading...";
                        Console.Beep();
                        try
                        {
                            _page = 0;
                            // Sends _lastPage + 1 pages because _lastPage is _cnt / 256, which rounds
                            // down. For example, _cnt = 600 gives _lastPage = 2, so pages 0, 1 and 2
                            // are sent, and page 2 carries 88 data bytes and 168 bytes of padding.
                            // When _cnt is an exact multiple of 256, the last page is all padding.
                            while (_page < _lastPage + 1)
                            {
                                for (Int32 k = 0; k < 0x100; k += 1)
                                {
                                    Int32 getFlashIndex = _page * 256 + k;
                                    // Stops at the end of the data. The bytes of _pageBuffer after this
                                    // point still hold the previous page until the padding below
                                    // overwrites them.
                                    if (getFlashIndex >= _cnt) { break; }
                                    _pageBuffer[k] = Ex_Flash[getFlashIndex];
                                }
                                // Pad the rest of the last page
                                if (_page == _lastPage)
                                {
                                    // _padStart is the page offset where the data ends. It is 0
                                    // when _cnt is a multiple of 256, so that whole page is
                                    // padding.
                                    _padStart = _cnt % 256;
                                    for (int k = _padStart; k < 0x100; k++)
                                    {
                                        _pageBuffer[k] = 0xFF;
                                        if (encryptLastPage)
                                        {
                                            // The XOR with the page offset k matches the mask
                                            // encryptor mode puts on data bytes, since image
                                            // offset n sits at page offset n % 256. For k = 200,
                                            // 0xFF becomes 0x37.
                                            _pageBuffer[k] ^= (byte)k;
                                        }
                                    }
                                }

                                try
                                {
                                    // Each page goes out as the page number's high byte, its low
                                    // byte, 256 bytes of page, and then _data[4]. Nothing in this
                                    // class assigns _data[4], so that byte is 0 from the array's
                                    // creation.
                                    _data[2] = (byte)(_page >> 8);
                                    _data[3] = (byte)_page;
                                    SD_Com.Write(_data, 2, 1);
                                    SD_Com.Write(_data, 3, 1);
                                }
                                catch
                                {
                                    tb_status.BackColor = Color.DarkTurquoise;
                                    tb_status.Text = "Incomplete download (2)";
                                    Console.Beep();
                                    Incomplete = true;
                                    break;
                                }
                                try
                                {
                                    SD_Com.Write(_pageBuffer, 0, 0x100);
                                }
                                catch
                                {
                                    tb_status.BackColor = Color.DarkTurquoise;
                                    tb_status.Text = "Incomplete download (3)";
                                    Console.Beep();
                                    Incomplete = true;
                                    break;
                                }
                                try
                                {
                                    SD_Com.Write(_data, 4, 1);
                                }
                                catch
                                {
                                    tb_status.BackColor = Color.DarkTurquoise;
                                    tb_status.Text = "Incomplete download (4)";
                                    Console.Beep();
                                    Incomplete = true;
                                    break;
                                }
                                try
                                {
                                    // Every page waits for one reply byte, and a timeout ends the
                                    // run as incomplete. The reply's value is checked only on the
                                    // last page.
                                    _inp = (byte)SD_Com.ReadByte();
                                    progressBarDownload.Value = _page;
                                }
                                catch
                                {
                                    tb_status.BackColor = Color.DarkTurquoise;
                                    tb_status.Text = "Incomplete download (5)";
                                    Console.Beep();
                                    Incomplete = true;
                                    break;
                                }
                                if (_inp == 0x7E && _page == _lastPage)		// Wait for 0x7E - End of Flash Download
                                {
                                    // Two 0xFF bytes close the transfer after 0x7E arrives for the
                                    // last page.
                                    _data[9] = 0xFF;
                                    SD_Com.Write(_data, 9, 1);
                                    SD_Com.Write(_data, 9, 1);
                                    _page = 0;
                                    finish = true;
                                    break;
                                }
                                // If the last page's reply is not 0x7E, _page passes _lastPage and
                                // the while loop ends without finish. The outer do loop, still in
                                // state 6, then sends every page again from page 0.
                                _page++;
                            }
                            if (Incomplete)
                            {
                                break;
                            }
                        }
                        catch
                        {
                            tb_status.BackColor = Color.DarkTurquoise;
                            tb_status.Text = "Incomplete download (6)";
                            Console.Beep();
                            Incomplete = true;
                            break;
                        }
                        if (finish)
                        {
                            break;
                        }
                    }
                    #endregion FSM4
                }
                while (!finish);

                // Reached on every exit from the do loop. onFinish reports the result, closes the
                // port and resets the shared fields.
                onFinish();

            }
            // Also re-enables the button when the port was not open and nothing was sent.
            btn_Download.Enabled = true;
        }

        private bool Ping() //波特率无关
        {
            // Reads one byte using the 100 ms timeout set by _Start. 0x39 or 0x00 counts as the
            // device being found. A timeout only updates the status text and returns the current
            // _status.
            SD_Com.DtrEnable = true;
            try
            {
                _inp = (byte)SD_Com.ReadByte();
                if (_inp == 0x39 || _inp == 0x00)
                {
                    _status = true;
                }
            }
            catch
            {
                tb_status.Text = "Searching for Pelrebex...";
            }
            return _status;
        }

        private void _Start()
        {
            // Shared entry for the Download button and the registry trigger. The file is read
            // first, and the download starts only with a loaded image, a non-encryptor file and
            // the button showing "Download".
            if (Lb_Address.Text != "")
            {
                Open_filehex();
            }

            if (!encryptorMode)
            {
                if (_cnt != 0)
                {
                    if (btn_Download.Text == "Download")
                    {
                        if (cmb_com.Text == "Auto Search")
                        {
                            tb_status.BackColor = Color.DarkSlateBlue;
                            tb_status.Text = "Searching for Pelrebex...";

                            _com = GetValidPortNames().ToArray();
                            if (_com.Count() == 0)
                            {
                                tb_status.BackColor = Color.DarkSalmon;
                                tb_status.Text = "Connect Pelrebex to PC";
                            }
                            else
                            {
                                try
                                {
                                    int num = _com.Length;
                                    // Walks the sorted list from its last entry. With COM1, COM3
                                    // and COM4 present, COM4 is tried first, and the search stops
                                    // at the first port whose Ping succeeds.
                                    while (num > 0)
                                    {
                                        num--;
                                        if (SD_Com != null)
                                        {
                                            SD_Com.Close();
                                            SD_Com = null;
                                        }
                                        SD_Com = new SerialPort(_com[num], Convert.ToInt32(cmb_baudrate.Text));
                                        if (SD_Com != null)
                                        {
                                            System.Threading.Thread.Sleep(1);
                                            if (!SD_Com.IsOpen)
                                            {
                                                byte i;
                                                // Each attempt opens, pings and closes the port.
                                                // OpenComPortAndDownload later reopens this same
                                                // SerialPort object.
                                                for (i = 0; i < Try_Num; i++)
                                                {
                                                    System.Threading.Thread.Sleep(100);
                                                    try
                                                    {
                                                        SD_Com.ReadTimeout = 100;
                                                        SD_Com.Open();
                                                        _pelrebexFound = Ping();
                                                        System.Threading.Thread.Sleep(1);
                                                        if (_pelrebexFound)
                                                        {
                                                            cmb_com.Text = SD_Com.PortName;

                                                        }
                                                        SD_Com.DtrEnable = false;
                                                        SD_Com.Close();
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        tb_status.BackColor = Color.DarkTurquoise;
                                                        tb_status.Text = ex.Message;
                                                        Console.Beep();
                                                        // An open failure skips the remaining attempts on
                                                        // this port and moves on to the next one.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        System.Threading.Thread.Sleep(1);
                                        if (_pelrebexFound)
                                        {
                                            break;
                                        }
                                    }
                                    if (_pelrebexFound)
                                    {
                                        OpenComPortAndDownload();
                                    }
                                    else
                                    {
                                        tb_status.BackColor = Color.DarkOrchid;
                                        tb_status.Text = "No Pbots found!";
                                    }
                                }
                                catch
                                {
                                    // Undoes everything loaded for this run, including _cnt, so
                                    // the next start rereads the file.
                                    tb_status.BackColor = Color.DarkTurquoise;
                                    tb_status.Text = "Check Connection!";
                                    cmb_com.Text = "Auto Search";
                                    state = 0x00;
                                    _padStart = 0;
                                    _cnt = 0;
                                    _lastPage = 0;
                                    finish = false;
                                    Console.Beep();
                                    _status = false;
                                    _pelrebexFound = false;
                                    Incomplete = false;

                                    SD_Com.Close();
                                    SD_Com = null;
                                    btn_Download.Text = "Download";
                                }
                            }
                        }
                        else
                        {
                            if (cmb_com.Text != "")
                            {
                                // _portIndex is the last SelectedIndex. A value of -1 means the text was
                                // typed and not picked from the list.
                                if (_portIndex == -1)
                                {
                                    tb_status.BackColor = Color.DarkTurquoise;
                                    tb_status.Text = "Select a COM Port";
                                }
                                else
                                {
                                    if (SD_Com != null)
                                    {
                                        SD_Com.Close();
                                        SD_Com = null;
                                    }
                                    SD_Com = new SerialPort(cmb_com.Text, Convert.ToInt32(cmb_baudrate.Text));
                                    // A newly built SerialPort is closed, so this always goes on
                                    // to open the port and download.
                                    if (!SD_Com.IsOpen)
                                    {
                                        OpenComPortAndDownload();
                                    }
                                }
                            }
                            else
                            {
                                tb_status.BackColor = Color.DarkTurquoise;
                                tb_status.Text = "Select a Port Name";
                                Console.Beep();
                            }
                        }
                    }
                }
                else
                {
                    tb_status.BackColor = Color.DarkTurquoise;
                    tb_status.Text = "Select a Hex file";
                    Console.Beep();
                }
            }
        }

        private string GetPelrebexFirmwareFolder()
        {
            // Based on the process working directory, like the other default paths in this form.
            return Directory.GetCurrentDirectory() + @"\firmwares\";

        }

        private void buttonReset_Click(object sender, EventArgs e)
        {
            try
            {
                // This sets a folder, not a file. A download started before a file is picked fails
                // to open it in Open_filehex.
                Lb_Address.Text = GetPelrebexFirmwareFolder();
                _registry.Write("User_address", Lb_Address.Text);
            }
            catch
            {
                Lb_Address.Text = @"C:\";
            }
        }

        //  Selects a pbothex file version by combobox index
        private void comboBox_SelectedPelrebexVersionChanged(object sender, EventArgs e)
        {
            try
            {

                string sfd = GetPelrebexFirmwareFolder();
                // The case numbers follow the item order of comboBoxPelrebexVer in the designer,
                // so reordering one needs the other changed too. With no selection (index -1) the
                // text is just the folder.
                switch (comboBoxPelrebexVer.SelectedIndex)
                {
                    case 0:
                        sfd += @"pelrebex-firmware-ver-1.1.64-tt-motor+speaker.pbothex";
                        break;
                    case 1:
                        sfd += @"pelrebex-firmware-ver-1.1.62-tt-motor+speaker.pbothex";
                        break;
                    case 2:
                        sfd += @"pelrebex-firmware-ver-1.1.46-tt-motor+speaker.pbothex";
                        break;
                    case 3:
                        sfd += @"pelrebex-firmware-ver-1.1.46-yellow-motor+speaker.pbothex";
                        break;
                    case 4:
                        sfd += @"pelrebex-firmware-ver-1.1.46-yellow-motor+buzzer.pbothex";
                        break;
                    case 5:
                        sfd += @"pelrebex-firmware-ver-1.1.46-black-motor+speaker.pbothex";
                        break;
                    case 6:
                        sfd += @"pelrebex-firmware-ver-1.1.46-black-motor+buzzer.pbothex";
                        break;
                    default:
                        break;
                }
                Lb_Address.Text = sfd;
                _registry.Write("User_address", Lb_Address.Text);
            }
            catch
            {
                Lb_Address.Text = @"C:\";
            }
        }

        private void onFinish()
        {
            // Clear the uploaded file data
            Ex_Flash.Clear();

            // Runs after every download, after a failed port open and at the end of a ".hex-c"
            // conversion. Any outcome flag resets the shared fields and closes the port.
            if (_handshakeFailed || Incomplete || finish)
            {
                // Puts back the port that _Download saved, so the combo shows the last port used.
                cmb_com.Text = _registry.Read("User_Com");
                state = 0x00;
                _padStart = 0;
                // A zero _cnt makes the next start reread the file.
                _cnt = 0;
                _lastPage = 0;
                _handshakeFailed = false;
                _status = false;
                _pelrebexFound = false;
                if (SD_Com != null)
                {
                    SD_Com.Close();
                    SD_Com = null;
                }
                btn_Download.Text = "Download";
            }
            if (Incomplete)
            {
                Incomplete = false;
                tb_status.BackColor = Color.DarkOrchid;
                tb_status.Text = "Download Failed!";
                Console.Beep();
                _registry.Write("Status", "20");
            }
            if (finish)
            {
                finish = false;
                tb_status.BackColor = Color.MediumSlateBlue;
                tb_status.Text = "Downloaded Successfully";
                Console.Beep();
                _registry.Write("Status", "10");
            }

            // Always reset, so the next _Download begins in state 0 with no retries counted.
            _numOfRetries = 0;
            _numOfZeros = 0;
            state = 0x00;
            btn_Download.Enabled = true;
        }
    }
}
