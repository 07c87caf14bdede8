// Stand-in robot: plays the bootloader's side of the exchange that PelrebexForm implements, on a
// virtual serial line, where no robot is attached. It is not the robot's firmware and flashes
// nothing: the image that it receives is written to a file.
// Usage: mono robot.exe <serial port> <image file>
using System;
using System.IO;
using System.IO.Ports;

namespace TelvaVio.Stubs
{
    static class Robot
    {
        static SerialPort port;

        static void Main(string[] args)
        {
            port = new SerialPort(args[0], 115200);
            port.Open();
            Console.WriteLine("Robot ready on " + args[0]);
            while (true)
            {
                try
                {
                    Download(args[1]);
                }
                catch (TimeoutException)
                {
                    // The form fell quiet in the middle: back to idle.
                }
            }
        }

        static int Read()
        {
            return port.ReadByte();
        }

        static void Send(params byte[] bytes)
        {
            port.Write(bytes, 0, bytes.Length);
        }

        static void Download(string imageFile)
        {
            // Idle: announce 0x39 about every 20 ms until 0x53 then 0xF5 arrive.
            port.ReadTimeout = 20;
            int previous = -1;
            int received;
            while (true)
            {
                try
                {
                    received = Read();
                }
                catch (TimeoutException)
                {
                    Send(0x39);
                    continue;
                }
                if (previous == 0x53 && received == 0xF5)
                {
                    break;
                }
                previous = received;
            }

            port.ReadTimeout = 2000;
            Send(0x55);
            // Pass over the bytes that the form echoes until its own 0x55.
            while (Read() != 0x55)
            {
            }
            Send(0x5E);

            // The index of the last page, low byte first; bit 7 of the high byte marks a plain file.
            int low = Read();
            int high = Read();
            bool plain = (high & 0x80) != 0;
            int lastPage = (high & 0x7F) << 8 | low;
            Send(0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x3F);

            byte[] image = new byte[(lastPage + 1) * 256];
            for (int page = 0; page <= lastPage; page++)
            {
                int number = Read() << 8;
                number |= Read();
                for (int k = 0; k < 256; k++)
                {
                    // A masked page has each byte XOR-ed with its offset in the page.
                    image[number * 256 + k] = (byte)(plain ? Read() : Read() ^ k);
                }
                Read();
                Send(page == lastPage ? (byte)0x7E : (byte)0x00);
            }

            // The form's two closing 0xFF bytes.
            Read();
            Read();
            File.WriteAllBytes(imageFile, image);
        }
    }
}
